using HotFix_Project;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Teleport rock: a double click on the rock in the bag opens the panel of saved maps.</summary>
    public class TeleportTests : InGameTest
    {
        private const int Rock = 5040000;
        private const short Slot = 3;

        private Transform OpenPanel()
        {
            // the rock in cash box 3 of the item window, opened from the short menu
            EnterGame();
            // Five slot counts of 4; the wait is on the cash count, because the rock goes to cash
            // slot 3.
            Receive(Packet(125, (short)4, (short)4, (short)4, (short)4, (short)4), () => ItemMaxSlotBean.cashMaxSlot == 4);
            Receive(Packet(65, (short)0, (short)1, "rock-1", Rock, Slot, (short)5, 0L), () => HotFix_Project.GyUtils.GetInventoryItem(Rock) != null);
            ItemsTest.OpenFromShortMenu("BtItem.normal.0");
            InMapTest.Press(GameObject.Find("UICanvas/CharUI/CharItemsPanel/Tab/Cash"));
            EngineLoop.Run(30);
            // Grid children are zero-based, so slot 3 is child 2, and the icon inside is named by
            // the slot number.
            GameObject icon = ItemsTest.Grid.GetChild(Slot - 1).Find(Slot.ToString()).gameObject;
            // Two presses in a row make the double click.
            InMapTest.Press(icon);
            InMapTest.Press(icon);
            Assert.True(RunUntil(() => GameObject.Find("CharUI/TeleportPanel") != null, 10), "no teleport panel");
            Assert.Equal(Rock, Expect(241).Body().ReadInt());

            // ←241: the saved maps
            Receive(Packet(241, (short)2, "saved-1", 100000000, "saved-2", 101000000),
                () => GameObject.Find("TeleportPanel/ScrollView").GetComponent<ScrollRect>().content.childCount == 2);
            EngineLoop.Step();
            return GameObject.Find("TeleportPanel/ScrollView").GetComponent<ScrollRect>().content;
        }

        [Fact]
        public void RockRegistersAndMovesToASavedMap()
        {
            Transform maps = OpenPanel();

            // register this map: →242 with the rock
            InMapTest.Click("TeleportPanel/BtRegister");
            Assert.Equal(Rock, Expect(242).Body().ReadInt());

            // pick the second map and move: →245 rock, slot, saved uid; the panel closes
            InMapTest.Press(maps.GetChild(1).gameObject);
            // The selected row turns white and the others go clear.
            Assert.Equal(Color.white, maps.GetChild(1).GetComponent<Image>().color);
            InMapTest.Click("TeleportPanel/BtMove");
            DataInputStream move = Expect(245).Body();
            Assert.Equal((Rock, Slot, "saved-2"), (move.ReadInt(), move.ReadShort(), move.ReadUTF()));
            Assert.True(RunUntil(() => GameObject.Find("CharUI/TeleportPanel") == null, 5));
        }

        [Fact]
        public void RockMovesToAPlayerOrDeletesAMap()
        {
            Transform maps = OpenPanel();
            // The selection is static, so it is cleared for the first two alerts, which expect
            // nothing selected.
            TeleportItem.selected = null;

            InMapTest.Click("TeleportPanel/BtDelete");
            Assert.Equal("请选择要删除的地图", InMapTest.Alert("AlertBlueOK", "BtOk"));
            InMapTest.Click("TeleportPanel/BtMove");
            Assert.Equal("请输入玩家名称或选择要传送的地图", InMapTest.Alert("AlertBlueOK", "BtOk"));

            // delete the selected map after a yes: →243 rock, map id
            InMapTest.Press(maps.GetChild(0).gameObject);
            InMapTest.Press(maps.GetChild(1).gameObject);
            Assert.Equal(Color.clear, maps.GetChild(0).GetComponent<Image>().color);
            InMapTest.Click("TeleportPanel/BtDelete");
            InMapTest.Alert("AlertBlueConfirm", "BtYes");
            DataInputStream delete = Expect(243).Body();
            // The last pressed row, the second, is the one deleted, so its map id 101000000 is
            // sent.
            Assert.Equal((Rock, 101000000), (delete.ReadInt(), delete.ReadInt()));

            // a typed name wins over the selected map: →244 rock, slot, name
            GameObject.Find("TeleportPanel/InputPlayerName").GetComponent<InputField>().text = " Friend ";
            InMapTest.Click("TeleportPanel/BtMove");
            DataInputStream move = Expect(244).Body();
            Assert.Equal((Rock, Slot, "Friend"), (move.ReadInt(), move.ReadShort(), move.ReadUTF()));
            // Only →244 goes out, not →245 as well.
            Assert.DoesNotContain(server.Received, r => r.Command == 245);
        }
    }
}
