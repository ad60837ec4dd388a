using System.Collections.Generic;
using System.IO;
using HotFix_Project;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class InputTests : InGameTest
    {
        /// <summary>
        /// GameObject.Find returns only active objects, so CharUI must be shown.
        /// </summary>
        private static Transform CharUI => GameObject.Find("UICanvas/CharUI").transform;

        /// <summary>A left-button press and release with the pointer at this point, one frame each.</summary>
        private static void Press(Vector3 at)
        {
            Input.mousePosition = at;
            EngineLoop.Step(); // the pointer moves there first
            // The button goes down in its own frame after the move and up in the next, so both are
            // seen at that point.
            Input.SetMouseButton(0, true);
            EngineLoop.Step();
            Input.SetMouseButton(0, false);
            EngineLoop.Step();
        }

        private static void PointerDown(GameObject go) =>
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);

        [Fact]
        public void APointerPressDragsASkillIconToAQuickKey()
        {
            EnterGame();
            Transform panel = CharUI.Find("SkillPanel");
            // Passing true includes inactive components, since the skill window is still closed.
            Receive(Packet(99, (short)1, 1000, (sbyte)1), () => null != panel.GetComponentInChildren<PeltaRen.SkillItem>(true));
            // ←108: the skill window on the K key
            Receive(Packet(108, (short)1, (sbyte)0, "K", "KeyConfig.icon.3", "Skill"), () => PeltaRen.GlobalCache.KeyBoardCache.ContainsKey("K"));
            Press(KeyCode.K);
            EngineLoop.Run(2);
            Transform icon = panel.GetComponentInChildren<PeltaRen.SkillItem>().skillIcon.transform;
            Transform quickKey = CharUI.Find("BottomStat/QuickSlot/QuickIconPanel/Insert");
            // The icon and the quick key are put at fixed screen points 200 px apart, so each
            // Press lands on one of them.
            icon.position = new Vector3(900, 900, 0);
            quickKey.position = new Vector3(1100, 900, 0);
            EngineLoop.Run(20); // past the double-click interval since the start

            // a press on the icon lifts it; a press on the quick key, after a pause, puts it there: →111
            Press(icon.position);
            Assert.NotNull(GameObject.FindWithTag("DraggingItem"));
            // The pause keeps the two presses from counting as a double click.
            EngineLoop.Run(20);
            Press(quickKey.position);
            // →111 carries the target key, the icon name, the skill id as text, 2, then the key
            // again.
            var set = Expect(111).Body();
            Assert.Equal("Insert", set.ReadUTF());
            Assert.Equal(icon.name, set.ReadUTF());
            Assert.Equal("1000", set.ReadUTF());
            Assert.Equal(2, set.ReadSByte());
            Assert.Equal("Insert", set.ReadUTF());
            // The drop ends the drag, so no node keeps the DraggingItem tag.
            Assert.Null(GameObject.FindWithTag("DraggingItem"));
        }

        [Fact]
        public void ThePickUpKeyPicksUpTheNearestDropInReach()
        {
            EnterGame();
            Receive(Packet(108, (short)1, (sbyte)0, "Z", "KeyConfig.icon.50", "PickUp"), () => PeltaRen.GlobalCache.KeyBoardCache.ContainsKey("Z"));
            // ←35: mesos a step away and at my feet; they land
            Vector2 at = MyRt.anchoredPosition;
            // m2 lies 20 to my right and m1 at my x, both 30 above. Only the second wait checks
            // that both have dropped.
            Receive(Packet(35, (short)1, (int)at.x + 20, (int)at.y + 30, 9000000, "m2", (short)1), () => true);
            Receive(Packet(35, (short)1, (int)at.x, (int)at.y + 30, 9000000, "m1", (short)1), () => GameObject.FindGameObjectsWithTag("DropItem").Length == 2);
            // 50 frames let both drops land before Z is pressed.
            EngineLoop.Run(50);

            Press(KeyCode.Z);
            var pick = Expect(38).Body();
            // m1, at my x, is nearer than m2, 20 away, so m1 is picked.
            Assert.Equal("m1", pick.ReadUTF());
            Assert.False(pick.ReadBool());
        }

        /// <summary>The program on a phone: the shipped data, with a copy of its settings that says so.</summary>
        private void OnPhone()
        {
            string data = Path.Combine(persistent, "Data");
            Directory.CreateDirectory(Path.Combine(data, "Settings"));
            foreach (string entry in Directory.GetDirectories(EngineLoop.DataRoot))
            {
                // Every folder but Settings is linked rather than copied; only Settings is written
                // anew.
                if (Path.GetFileName(entry) != "Settings") Directory.CreateSymbolicLink(Path.Combine(data, Path.GetFileName(entry)), entry);
            }
            foreach (string file in Directory.GetFiles(Path.Combine(EngineLoop.DataRoot, "Settings")))
            {
                // A file without the exact text isMobilePlatform=false is copied unchanged.
                File.WriteAllText(Path.Combine(data, "Settings", Path.GetFileName(file)), File.ReadAllText(file).Replace("isMobilePlatform=false", "isMobilePlatform=true"));
            }
            // The engine starts again on the copy, which sits in the persistent folder that
            // Dispose deletes.
            EngineLoop.Init(data);
        }

        [Fact]
        public void OnAPhoneTheStickMovesMeAndATouchKeyUsesItsPotion()
        {
            OnPhone();
            var errors = new List<string>();
            // Only logged exceptions are gathered; errors and warnings pass.
            System.Action<string, string, LogType> onLog = (message, stack, type) => { if (type == LogType.Exception) errors.Add(message); };
            Application.logMessageReceived += onLog;
            // the first touch key holds red potions on this phone, for the character picked
            PeltaRen.GlobalCache.SelectedCharacterUid = MyUid;
            // The uid is part of the saved key, so it is set first, and the save comes before
            // EnterGame.
            GyUtils.SaveCacheDataToLocal("mobileKeyboard" + MyUid, new Dictionary<string, string> { { "Skill_1", new PeltaRen.KeyboardBean { keyName = "Skill_1", keyContent = "2000000", keyType = 1 }.ToString() } });
            EnterGame();
            Receive(Packet(65, (short)0, (short)1, "c1", 2000000, (short)1, (short)5, 0L), () => GyUtils.GetInventoryItem(2000000) != null);

            // the stick pushed right walks me right
            GameObject stick = GameObject.Find("TCK/_TCKCanvas/Panel/Joystick");
            float x = MyRt.anchoredPosition.x;
            // The stick is pressed 80 px right of its centre, held 20 frames, then released; the
            // move must exceed 20.
            ExecuteEvents.Execute(stick, new PointerEventData(EventSystem.current) { position = (Vector2)stick.transform.position + new Vector2(80, 0) }, ExecuteEvents.pointerDownHandler);
            EngineLoop.Run(20);
            ExecuteEvents.Execute(stick, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
            Assert.True(MyRt.anchoredPosition.x > x + 20);

            // the touch key uses a potion (→55)
            ExecuteEvents.Execute(GameObject.Find("TCK/_TCKCanvas/Panel/RightBottomPanel/Skill_1"), new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            // The potion goes out by its uid, c1.
            Assert.Equal("c1", Expect(55).Body().ReadUTF());
            Application.logMessageReceived -= onLog;
            Assert.Empty(errors);
        }

        [Fact]
        public void APointerDragTakesAWornEquipOffIntoAnEmptyBagBox()
        {
            EnterGame();
            // ←108: the equip and item windows on the E and I keys, both opened
            Receive(Packet(108, (short)2, (sbyte)0, "E", "KeyConfig.icon.0", "Equip", (sbyte)0, "I", "KeyConfig.icon.1", "Item"), () => PeltaRen.GlobalCache.KeyBoardCache.ContainsKey("I"));
            Press(KeyCode.E);
            Press(KeyCode.I);
            Receive(Packet(125, (short)4, (short)4, (short)4, (short)4, (short)4), () => ItemMaxSlotBean.cashMaxSlot == 4);
            var inventory = Packet(65, (short)1);
            ItemsTest.WriteEquip(inventory, "e2", 1302000, -11);
            inventory.WriteShort(0);
            Transform sword = null;
            Transform grid = CharUI.Find("CharItemsPanel/ItemsPanel/InventoryScrollView/Viewport/Content");
            // Waits for both the worn icon under node -11 and the four boxes that ←125 set.
            Receive(inventory, () => (sword = CharUI.Find("CharEquippedPanel/-11/Icon")) != null && grid.childCount == 4);
            EngineLoop.Run(20); // the window's own redraw of the grid is done before its nodes are placed
            // Grid child 0 is box 1, which →68 names as a short after the uid.
            Transform box = grid.GetChild(0);
            sword.position = new Vector3(900, 900, 0);
            box.position = new Vector3(1100, 900, 0);

            // pressed on the worn sword, released over the empty box 1: →68 puts it there
            Input.mousePosition = sword.position;
            EngineLoop.Step();
            // The button goes down for one frame at the sword, then the pointer moves to the box
            // while held. Expect runs the frames that carry the release.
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
            // ←108: the jump function on the left Alt key, the item window on I; ←125, ←65: a teleport rock in cash box 1
            Receive(Packet(108, (short)2, (sbyte)0, "LeftAlt", "KeyConfig.icon.53", "Jump", (sbyte)0, "I", "KeyConfig.icon.1", "Item"), () => PeltaRen.GlobalCache.KeyBoardCache.ContainsKey("I"));
            Receive(Packet(125, (short)4, (short)4, (short)4, (short)4, (short)4), () => ItemMaxSlotBean.cashMaxSlot == 4);
            Receive(Packet(65, (short)0, (short)1, "r1", 5040000, (short)1, (short)1, 0L), () => GyUtils.GetInventoryItem(5040000) != null);
            // The ground height is taken before any key is pressed.
            float ground = MyRt.anchoredPosition.y;

            // the rock double-clicked opens its panel, which takes typing and so locks the keyboard: the key does nothing
            Press(KeyCode.I);
            PointerDown(CharUI.Find("CharItemsPanel/Tab/Cash").gameObject);
            EngineLoop.Run(20);
            GameObject rock = CharUI.Find("CharItemsPanel/ItemsPanel/InventoryScrollView/Viewport/Content").GetChild(0).Find("1").gameObject;
            // Two pointer downs with no frame between them count as a double click.
            PointerDown(rock);
            PointerDown(rock);
            // TeleportPanel is found under CharUI whether hidden or not, so the wait is on the
            // node existing.
            Assert.True(RunUntil(() => CharUI.Find("TeleportPanel") != null, 10));
            Input.SetKey(KeyCode.LeftAlt, true);
            EngineLoop.Run(10);
            // Alt is held for ten frames while the panel is open, and my height is unchanged.
            Assert.Equal(ground, MyRt.anchoredPosition.y);

            // closed, the key jumps
            PointerDown(CharUI.Find("TeleportPanel/BtClose").gameObject);
            EngineLoop.Run(10);
            // Alt is still held when the panel closes and the frames run, and is released only
            // after. That held key makes the jump.
            Input.SetKey(KeyCode.LeftAlt, false);
            Assert.Equal("jump", My.GetComponent<PeltaRen.CharacterLoader>().characterMotion);
            Assert.True(MyRt.anchoredPosition.y > ground);
        }
    }
}
