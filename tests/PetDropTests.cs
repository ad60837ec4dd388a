using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.CombatPackets;

namespace Tests
{
    public class PetDropTests : CombatTest
    {
        private static GameObject DropNode(string unique) =>
            GameObject.FindGameObjectsWithTag("DropItem").FirstOrDefault(d => d.GetComponent<PeltaRen.DropDataBean>().unique == unique);

        private static string Icon(string unique)
        {
            Sprite sprite = DropNode(unique).GetComponent<Image>().sprite;
            return sprite == null ? null : sprite.name;
        }

        /// <summary>←35: drops falling from (x, cy), each item id with its unique id.</summary>
        private static DataOutputStream Drop(int x, int cy, params (int itemId, string unique)[] items)
        {
            var dos = Packet(35);
            dos.WriteShort((short)items.Length);
            dos.WriteInt(x);
            dos.WriteInt(cy);
            foreach (var (itemId, unique) in items)
            {
                dos.WriteInt(itemId);
                dos.WriteUTF(unique);
                dos.WriteShort(1);
            }
            return dos;
        }

        [Fact]
        public void DropsFallLandAndArePickedUpOrRemoved()
        {
            BuildMap();
            GameObject picker = GyUtils.Instance.LoadNodeNotImage(layer7.Find("otherPlayers"), "p2");
            picker.AddComponent<PeltaRen.CharacterBean>().uid = "p2";
            ((RectTransform)picker.transform).anchoredPosition = new Vector2(200, -300);
            ConnectChannel();

            // ←35: a potion and mesos spring from the mob's place, land on the foothold and report where
            Receive(Drop(400, -250, (2000000, "d1"), (9000000, "d2")), () => DropNode("d1") != null && DropNode("d2") != null);
            Assert.True(RunUntil(() => DropNode("d1").GetComponent<ItemFloat>() != null && DropNode("d2").GetComponent<ItemFloat>() != null, 200));
            var landed = Expect(39).Body();
            string first = landed.ReadUTF();
            var other = Expect(39).Body();
            Assert.Equal(new[] { "d1", "d2" }, new[] { first, other.ReadUTF() }.OrderBy(u => u));
            Assert.Equal(-300, ((RectTransform)DropNode("d1").transform).anchoredPosition.y, 0);
            Assert.True(((RectTransform)DropNode("d2").transform).anchoredPosition.x < 400);
            Assert.Equal("/Item/Consume/0200/02000000.info.iconRaw.png", Icon("d1"));
            Assert.StartsWith("/Item/Special/0900/09000000.iconRaw.", Icon("d2"));
            string mesoFrame = Icon("d2");
            Assert.True(RunUntil(() => Icon("d2") != mesoFrame, 10), "the mesos do not turn");

            // ←38: the picked drop flies to the player and goes; ←37: the other one fades away
            var pick = Packet(38);
            pick.WriteUTF("p2");
            pick.WriteUTF("d1");
            pick.WriteBool(false);
            pick.WriteShort(0);
            Receive(pick, () => DropNode("d1") == null);
            var remove = Packet(37);
            remove.WriteInt(1);
            remove.WriteUTF("d2");
            Receive(remove, () => DropNode("d2") == null);
        }
    }
}
