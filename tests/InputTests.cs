using HotFix_Project;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class InputTests : InGameTest
    {
        private static Transform CharUI => GameObject.Find("UICanvas/CharUI").transform;

        /// <summary>A left-button press and release with the pointer at this point, one frame each.</summary>
        private static void Press(Vector3 at)
        {
            Input.mousePosition = at;
            EngineLoop.Step(); // the pointer moves there first
            Input.SetMouseButton(0, true);
            EngineLoop.Step();
            Input.SetMouseButton(0, false);
            EngineLoop.Step();
        }

        [Fact]
        public void APointerPressDragsASkillIconToAQuickKey()
        {
            EnterGame();
            Transform panel = CharUI.Find("SkillPanel");
            Receive(Packet(99, (short)1, 1000, (sbyte)1), () => null != panel.GetComponentInChildren<PeltaRen.SkillItem>(true));
            panel.gameObject.SetActive(true);
            EngineLoop.Run(2);
            Transform icon = panel.GetComponentInChildren<PeltaRen.SkillItem>().skillIcon.transform;
            Transform quickKey = CharUI.Find("BottomStat/QuickSlot/QuickIconPanel/Insert");
            icon.position = new Vector3(900, 900, 0);
            quickKey.position = new Vector3(1100, 900, 0);
            EngineLoop.Run(20); // past the double-click interval since the start

            // a press on the icon lifts it; a press on the quick key, after a pause, puts it there: →111
            Press(icon.position);
            Assert.NotNull(GameObject.FindWithTag("DraggingItem"));
            EngineLoop.Run(20);
            Press(quickKey.position);
            var set = Expect(111).Body();
            Assert.Equal("Insert", set.ReadUTF());
            Assert.Equal(icon.name, set.ReadUTF());
            Assert.Equal("1000", set.ReadUTF());
            Assert.Equal(2, set.ReadSByte());
            Assert.Equal("Insert", set.ReadUTF());
            Assert.Null(GameObject.FindWithTag("DraggingItem"));
        }

        [Fact]
        public void APointerDragTakesAWornEquipOffIntoAnEmptyBagBox()
        {
            EnterGame();
            GyUtils.Instance.ShowOrHidePanel("CharEquippedPanel");
            GyUtils.Instance.ShowOrHidePanel("CharItemsPanel");
            Receive(Packet(125, (short)4, (short)4, (short)4, (short)4, (short)4), () => ItemMaxSlotBean.cashMaxSlot == 4);
            var inventory = Packet(65, (short)1);
            ItemsTest.WriteEquip(inventory, "e2", 1302000, -11);
            inventory.WriteShort(0);
            Transform sword = null;
            Transform grid = CharUI.Find("CharItemsPanel/ItemsPanel/InventoryScrollView/Viewport/Content");
            Receive(inventory, () => (sword = CharUI.Find("CharEquippedPanel/-11/Icon")) != null && grid.childCount == 4);
            Transform box = grid.GetChild(0);
            sword.position = new Vector3(900, 900, 0);
            box.position = new Vector3(1100, 900, 0);
            EngineLoop.Run(20);

            // pressed on the worn sword, released over the empty box 1: →68 puts it there
            Input.mousePosition = sword.position;
            EngineLoop.Step();
            Input.SetMouseButton(0, true);
            EngineLoop.Step();
            Input.mousePosition = box.position;
            EngineLoop.Step();
            Input.SetMouseButton(0, false);
            var undress = Expect(68).Body();
            Assert.Equal("e2", undress.ReadUTF());
            Assert.Equal(1, undress.ReadShort());
        }

        [Fact]
        public void TheJumpKeyMakesMyPlayerJumpUnlessTheKeyboardIsLocked()
        {
            EnterGame();
            // ←108: the jump function on the left Alt key
            Receive(Packet(108, (short)1, (sbyte)0, "LeftAlt", "KeyConfig.icon.53", "Jump"), () => PeltaRen.GlobalCache.KeyBoardCache.ContainsKey("LeftAlt"));
            float ground = MyRt.anchoredPosition.y;

            // a panel that takes typing locks the keyboard: the key does nothing
            var teleport = new GameObject("TeleportPanel");
            teleport.AddComponent<KeyboardLock>();
            Input.SetKey(KeyCode.LeftAlt, true);
            EngineLoop.Run(10);
            Assert.Equal(ground, MyRt.anchoredPosition.y);

            // closed, the key jumps
            Object.Destroy(teleport);
            EngineLoop.Run(10);
            Input.SetKey(KeyCode.LeftAlt, false);
            Assert.Equal("jump", My.GetComponent<PeltaRen.CharacterLoader>().characterMotion);
            Assert.True(MyRt.anchoredPosition.y > ground);
        }
    }
}
