/*
 * Tests for drops and pets in the map. Each test enters the game, feeds server packets through
 * Receive, and checks two things: the scene objects the client builds and the requests it sends
 * back, read with Expect. Packets are built with Packet followed by Write calls, in the same field
 * order the client reads them. Drops are looked up by their DropItem tag and unique id, and pets
 * by index through GyUtils.FindPet. Waits use RunUntil or EngineLoop steps, so every check runs
 * only after enough frames have passed.
 */
using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PetDropTests : InGameTest
    {
        /// <summary>
        /// Returns null once no tagged drop carries that unique, which the removal checks below
        /// rely on.
        /// </summary>
        private static GameObject DropNode(string unique) =>
            GameObject.FindGameObjectsWithTag("DropItem").FirstOrDefault(d => d.GetComponent<PeltaRen.DropDataBean>().unique == unique);

        private static string Icon(string unique)
        {
            Sprite sprite = DropNode(unique).GetComponent<Image>().sprite;
            // Null while the image has no sprite yet, so RunUntil conditions can poll before the
            // icon loads.
            return sprite == null ? null : sprite.name;
        }

        /// <summary>←35: drops falling from (x, cy), each item id with its unique id.</summary>
        private static DataOutputStream Drop(int x, int cy, params (int itemId, string unique)[] items)
        {
            var dos = Packet(35);
            // The item count goes first and must match the number of item entries written in the
            // loop below it.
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
            EnterGame();
            // ←78: p2 enters the map
            Enters("p2", "Other", 200);

            // ←35: a potion and mesos spring from the mob's place, land on the foothold and report where
            Receive(Drop(400, -350, (2000000, "d1"), (9000000, "d2")), () => DropNode("d1") != null && DropNode("d2") != null);
            // Both drops count as landed only once each has an ItemFloat; landing happens over up
            // to 200 steps.
            Assert.True(RunUntil(() => DropNode("d1").GetComponent<ItemFloat>() != null && DropNode("d2").GetComponent<ItemFloat>() != null, 200));
            var landed = Expect(39).Body();
            string first = landed.ReadUTF();
            var other = Expect(39).Body();
            // The two →39 reports may arrive in either order, so the uniques are sorted before
            // comparing.
            Assert.Equal(new[] { "d1", "d2" }, new[] { first, other.ReadUTF() }.OrderBy(u => u));
            // The potion, dropped from cy -350, rests on the foothold at y -400, compared to 0
            // decimal places.
            Assert.Equal(-400, ((RectTransform)DropNode("d1").transform).anchoredPosition.y, 0);
            Assert.True(((RectTransform)DropNode("d2").transform).anchoredPosition.x < 400);
            Assert.Equal("/Item/Consume/0200/02000000.info.iconRaw.png", Icon("d1"));
            Assert.StartsWith("/Item/Special/0900/09000000.iconRaw.", Icon("d2"));
            string mesoFrame = Icon("d2");
            // The mesos animate: their sprite name must change from the first frame within 10
            // steps.
            Assert.True(RunUntil(() => Icon("d2") != mesoFrame, 10), "the mesos do not turn");
            Assert.NotNull(DropNode("d2").GetComponent<MesoAnimate>());

            // ←38: the picked drop flies to the player and goes; ←37: the other one fades away
            var pick = Packet(38);
            pick.WriteUTF("p2");
            pick.WriteUTF("d1");
            pick.WriteBool(false);
            pick.WriteShort(0);
            Receive(pick, () => DropNode("d1") == null);
            var remove = Packet(37);
            // ←37 carries a count before the uniques; here it is one drop, d2.
            remove.WriteInt(1);
            remove.WriteUTF("d2");
            Receive(remove, () => DropNode("d2") == null);
        }
    }
}

namespace Tests
{
    /// <summary>
    /// Covers two pets: my own, which reports its movement to the server, and another player's,
    /// which only follows ←246/247/248.
    /// </summary>
    public class PetTests : InGameTest
    {
        /// <summary>
        /// Pets are addressed by their index, not by their owner's uid.
        /// </summary>
        private static GameObject PetNode(short index) => GyUtils.FindPet(index);

        private static string PetFrame(short index)
        {
            Image image = PetNode(index).transform.Find("PetImageNode").GetComponentInChildren<Image>();
            // Null when there is no Image child or no sprite yet, so spawn checks wait for the
            // first frame.
            return image == null || image.sprite == null ? null : image.sprite.name;
        }

        private static DataOutputStream Spawn(string uid, short index)
        {
            var dos = Packet(133);
            dos.WriteUTF(uid);
            // Every spawn uses pet 5000000, which is why frame paths sit under /Item/Pet/5000000/.
            dos.WriteInt(5000000);
            dos.WriteShort(index);
            dos.WriteUTF("stand");
            return dos;
        }

        [Fact]
        public void MyPetFollowsMePicksUpMesosAndGoesAway()
        {
            EnterGame();
            // ←66: the pet's pick-up item (5251004) in my inventory
            var tag = Packet(66);
            tag.WriteBool(false);
            tag.WriteUTF("item-1");
            tag.WriteInt(5251004);
            tag.WriteShort(1);
            tag.WriteShort(1);
            tag.WriteLong(0);
            Receive(tag, () => GyUtils.GetInventoryItem(GyUtils.Instance.FindMyPlayerData(), 5251004) != null);

            // ←133: my pet appears by me in its stand frames and asks for its skills
            Receive(Spawn(MyUid, 1), () => PetNode(1) != null && PetFrame(1) != null);
            Assert.Equal("/Item/Pet/5000000/stand0.0.png", PetFrame(1));
            Assert.Equal(GamePanel.Find("layer_7/pet"), PetNode(1).transform.parent);
            // Only my own pet asks for its skills; the other player's test checks that →253 is
            // absent.
            Expect(253);

            // mesos dropped at its feet are picked up by it (→38 unique, by pet, pet index)
            var pos = ((RectTransform)PetNode(1).transform).anchoredPosition;
            var drop = Packet(35);
            drop.WriteShort(1);
            drop.WriteInt((int)pos.x);
            // The drop starts 30 above the pet's anchored y, so the mesos land where the pet
            // stands.
            drop.WriteInt((int)pos.y + 30);
            drop.WriteInt(9000000);
            drop.WriteUTF("m1");
            drop.WriteShort(1);
            Receive(drop, () => server.Received.Exists(r => r.Command == 38));
            var pick = Expect(38).Body();
            Assert.Equal("m1", pick.ReadUTF());
            Assert.True(pick.ReadBool());
            Assert.Equal(1, pick.ReadShort());

            // I walk away: it walks after me, telling its motion (→247) and where it is (→246)
            Input.SetAxis("Horizontal", 1);
            // Holds right for 60 frames, then releases the axis so later frames stand still.
            EngineLoop.Run(60);
            Input.SetAxis("Horizontal", 0);
            // The pet has caught up once its x is within 100 of mine.
            Assert.True(RunUntil(() => PetNode(1).transform.position.x > My.transform.position.x - 100, 100));
            var motion = Expect(247).Body();
            Assert.Equal(1, motion.ReadShort());
            Assert.Equal("move", motion.ReadUTF());
            // →246 is sent repeatedly while the pet walks; the last one is expected to show it
            // past x 200.
            var moved = server.Received.FindLast(r => r.Command == 246).Body();
            Assert.Equal(1, moved.ReadShort());
            Assert.True(moved.ReadInt() > 200);

            // ←134: it goes
            var unspawn = Packet(134);
            unspawn.WriteShort(1);
            unspawn.WriteUTF(MyUid);
            Receive(unspawn, () => PetNode(1) == null);
        }

        [Fact]
        public void OtherPlayersPetMovesWhereTheServerSays()
        {
            EnterGame();
            Enters("20002", "Other", 300);

            // another player's pet shows here and sends nothing
            Receive(Spawn("20002", 2), () => PetNode(2) != null && PetFrame(2) != null);
            EngineLoop.Run(10);
            // After 10 frames the client must not have reported anything for a pet owned by
            // another uid.
            Assert.DoesNotContain(server.Received, r => r.Command == 253 || r.Command == 246 || r.Command == 247);

            // ←246 moves it smoothly toward the place; ←248 puts it there; ←247 changes its motion
            var move = Packet(246);
            move.WriteShort(2);
            move.WriteInt(350);
            move.WriteInt(-400);
            // True here means the pet faces right, as the assertion on the next check shows; ←248
            // below sends false.
            move.WriteBool(true);
            // A smooth move is checked by passing x 340 rather than by reaching exactly 350.
            Receive(move, () => ((RectTransform)PetNode(2).transform).anchoredPosition.x > 340);
            Assert.True(PetNode(2).GetComponent<PetMoveController>().IsFacingRight());
            var place = Packet(248);
            place.WriteShort(2);
            place.WriteInt(100);
            place.WriteInt(-400);
            place.WriteBool(false);
            // ←248 sets the position directly, so x equals 100 exactly.
            Receive(place, () => ((RectTransform)PetNode(2).transform).anchoredPosition.x == 100);
            var motion = Packet(247);
            motion.WriteShort(2);
            motion.WriteUTF("move");
            Receive(motion, () => PetFrame(2).StartsWith("/Item/Pet/5000000/move."));

            // a second spawn with the same index is refused
            Receive(Spawn("20002", 2), () => true);
            // The condition passes at once, so two frames let the handler run before the Pet
            // objects are counted.
            EngineLoop.Run(2);
            Assert.Single(Object.FindObjectsOfType<Pet>());
        }
    }
}
