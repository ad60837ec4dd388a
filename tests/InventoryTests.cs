/*
 * Exercises the item window end to end through simulated pointer events and fake server packets.
 * Most tests build the scene from layout lines, feed the inventory with ←125 and ←65, then drive
 * clicks, drags and tab switches. They check both the grid nodes and the packets the client sends,
 * read back with Expect(command).Body() in the order the fields were written. Frame timing
 * matters: EngineLoop.Run and Step advance frames so single presses are not taken as double clicks
 * and alerts have time to appear. Most tests end with AssertNoErrors, which fails if any error or
 * exception was logged while they ran.
 */
using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using GlobalCache = PeltaRen.GlobalCache;

namespace Tests
{
    /// <summary>
    /// Inherits the layout, packet writers and pointer helpers from ItemsTest; the nested InGame
    /// class runs in the full game through InGameTest instead.
    /// </summary>
    public class InventoryTests : ItemsTest
    {
        [Fact]
        public void TabsShowTheInventoryTheServerSends()
        {
            // Enter loads no inventory, so ReceiveInventory follows: it sets 4 slots per tab,
            // sends both lists and waits until all 4 entries are in my lists.
            Enter(ItemsPanel);
            // e2 has the negative position -5, so it is worn and never drawn in the bag; c1 holds
            // 5 in consume box 1, and t1 does not show on the consume tab.
            ReceiveInventory(new[] { ("e1", 1302000, (short)2), ("e2", 1040002, (short)-5) },
                new[] { ("c1", 2000000, (short)1, (short)5), ("t1", 4000000, (short)3, (short)1) });

            // the equip tab is open: 4 boxes, the sword in box 2 (worn equips are not in the bag)
            Assert.True(RunUntil(() => GridNames().SequenceEqual(new[] { "0", "1302000", "0", "0" })), string.Join(",", GridNames()));
            // Grid box 2 (child index 1) holds an icon node named after its 1-based box number,
            // "2", carrying the equip click handler; Icon(box) finds icons the same way.
            Assert.NotNull(Grid.GetChild(1).Find("2").GetComponent<EquipDressClick>());

            // the consume tab: the potions in box 1 with their count
            PointerDown(GameObject.Find("UICanvas/CharUI/CharItemsPanel/Tab/Consume"));
            // The Selected children switch inside the pointer-down handler, but the grid is only
            // redrawn a frame later, hence the Step before reading it.
            Assert.True(Node("UICanvas/CharUI/CharItemsPanel/Tab/Consume/Selected").activeSelf);
            Assert.False(Node("UICanvas/CharUI/CharItemsPanel/Tab/Equip/Selected").activeSelf);
            EngineLoop.Step();
            Assert.Equal(new[] { "2000000", "0", "0", "0" }, GridNames());
            Transform potions = Grid.GetChild(0).Find("1");
            Assert.NotNull(potions.GetComponent<ItemClick>());
            // Inactive Text children are searched too (the true argument), so the check holds
            // whether or not the count label is shown.
            Assert.Contains(potions.GetComponentsInChildren<Text>(true), t => t.text == "5");

            // ←66 adds an item: the open tab is redrawn
            var add = Packet(66);
            // False marks a non-equip entry written with WriteItem; EquipsTheRulesRefuse writes
            // true before WriteEquip.
            add.WriteBool(false);
            // Position 4 with quantity 2 puts c2 into the last of the four boxes, so the expected
            // grid ends with 2000001.
            WriteItem(add, "c2", 2000001, 4, 2);
            Receive(add, () => GridNames().SequenceEqual(new[] { "2000000", "0", "0", "2000001" }));

            // ←47 deletes one
            var delete = Packet(47);
            // Deletion goes by uid alone: box 1 empties while box 4 keeps c2.
            delete.WriteUTF("c1");
            Receive(delete, () => GridNames().SequenceEqual(new[] { "0", "0", "0", "2000001" }));
            AssertNoErrors();
        }
    
        [Fact]
        public void DoubleClickUsesAPotionAndWearsAnEquip()
        {
            // EnterWithInventory ends with Run(30), so the first press below cannot pair with any
            // earlier one.
            EnterWithInventory();
            // Two presses in the same frame make a double click on the sword e1 in equip box 2,
            // which sends →69 with its uid.
            DoubleClick(Icon(2));
            Assert.Equal("e1", Expect(69).Body().ReadUTF());

            OpenTab("Consume");
            DoubleClick(Icon(1));
            // The same double click on the potions in consume box 1 sends →55 with c1.
            Assert.Equal("c1", Expect(55).Body().ReadUTF());
            // a slower double click (0.3 s between the presses) only uses it too: nothing is lifted first
            EngineLoop.Run(30);
            // Run(30) first clears the double-click window; these two presses are 15 frames apart
            // and still pair, and 30 frames later no DraggingItem exists.
            PointerDown(Icon(1));
            EngineLoop.Run(15);
            PointerDown(Icon(1));
            Assert.Equal("c1", Expect(55).Body().ReadUTF());
            EngineLoop.Run(30);
            Assert.Null(GameObject.FindWithTag("DraggingItem"));

            // a pet is called out, and remembered for the next start
            OpenTab("Cash");
            // Cash box 1 holds the pet p1; its double click sends →133 and stores p1 where IniFile
            // reads it back under "Pet" and "uid_1".
            DoubleClick(Icon(1));
            Assert.Equal("p1", Expect(133).Body().ReadUTF());
            string pet = null;
            PeltaRen.IniFile.ReadOrWrite(ini => pet = ini.ReadValue("Pet", "uid_" + MyUid, ""));
            Assert.Equal("p1", pet);
            AssertNoErrors();
        }

        [Fact]
        public void HoveringAnItemShowsItsDetailAndAPetsSkills()
        {
            EnterWithInventory();
            OpenTab("Consume");
            // Looked up afresh on each call, since the panel appears on pointer enter and goes on
            // exit; the null-conditional yields null while no panel exists.
            Text Detail() => GameObject.Find("UICanvas/ItemDetailPanel/Middle/Right/Text")?.GetComponent<Text>();
            ExecuteEvents.Execute(Icon(1), new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            Assert.True(RunUntil(() => Detail()?.text == "红色药水"));
            ExecuteEvents.Execute(Icon(1), new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            // Exiting the icon must remove the whole detail panel, not just clear its text.
            Assert.True(RunUntil(() => Detail() == null));

            // a pet: the panel asks for its skills (→254) and ←254 adds them
            OpenTab("Cash");
            ExecuteEvents.Execute(Icon(1), new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            // Entering a pet's icon sends →254 with its uid at once, before any skill is shown.
            Assert.Equal("p1", Expect(254).Body().ReadUTF());
            var skills = Packet(254);
            skills.WriteUTF("p1");
            // The reply carries the uid, a count of 1 and one skill id; the detail then gains the
            // skill text while still starting with the pet's name.
            skills.WriteShort(1);
            skills.WriteInt(5190000);
            Receive(skills, () => Detail() != null && Detail().text.Contains("捡取道具技能"));
            Assert.StartsWith("棕色小猫", Detail().text);
            AssertNoErrors();
        }

        [Fact]
        public void DraggedItemsMoveDropScrollAndUnequip()
        {
            EnterWithInventory();
            OpenTab("Consume");

            // potions to box 3
            PutOn(Lift(Icon(1)), Grid.GetChild(2));
            // Dropping over grid box 3 (child index 2) sends →68 with the uid and the 1-based
            // target box, 3.
            var move = Expect(68).Body();
            Assert.Equal("c1", move.ReadUTF());
            Assert.Equal(3, move.ReadShort());

            // the scroll onto the worn sword
            EngineLoop.Step();
            // Icon(2) here is the scroll s1; put on the worn slot -11, it sends →221 with the
            // scroll id, its box 2 and the target position -11.
            PutOn(Lift(Icon(2)), GameObject.Find("UICanvas/CharUI/CharEquippedPanel/-11/Icon").transform);
            var scroll = Expect(221).Body();
            Assert.Equal(2040000, scroll.ReadInt());
            Assert.Equal(2, scroll.ReadShort());
            Assert.Equal(-11, scroll.ReadShort());

            // potions onto the ground, as many as typed
            EngineLoop.Step();
            // Pressing the lifted potions at 5000,5000, over no box, drops them on the ground and
            // opens an amount prompt prefilled with the full quantity 5.
            PointerDown(Lift(Icon(1)), 5000, 5000);
            GameObject input = Alert("AlertBlueInput");
            Assert.Equal("5", input.transform.Find("InputField").GetComponent<InputField>().text);
            input.transform.Find("InputField").GetComponent<InputField>().text = "2";
            input.transform.Find("BtOk").GetComponent<Button>().onClick.Invoke();
            // Typing 2 and confirming sends →35 with the uid and that amount.
            var drop = Expect(35).Body();
            Assert.Equal("c1", drop.ReadUTF());
            Assert.Equal(2, drop.ReadShort());

            // the worn sword back to the empty equip box 1
            OpenTab("Equip");
            // The worn sword e2 is pressed straight on its equipped slot, and the DraggingItem it
            // makes is waited for up to 30 frames.
            PointerDown(GameObject.Find("UICanvas/CharUI/CharEquippedPanel/-11/Icon"), 5000, 5000);
            GameObject dragging = null;
            Assert.True(RunUntil(() => (dragging = GameObject.FindWithTag("DraggingItem")) != null, 30));
            EngineLoop.Step();
            // Empty equip box 1 takes the sword with the same →68 move as the potions, here e2 and
            // box 1.
            PutOn(dragging, Grid.GetChild(0));
            var undress = Expect(68).Body();
            Assert.Equal("e2", undress.ReadUTF());
            Assert.Equal(1, undress.ReadShort());
            AssertNoErrors();
        }

        [Fact]
        public void APotionOnThePetsHpSlotBecomesItsAutoPotion()
        {
            EnterWithInventory();
            OpenTab("Consume");
            // The pet's HP slot is its own drop target: potions put there ask for a number, here
            // 30, and confirm in a blue OK alert.
            Transform slot = GameObject.Find("UICanvas/CharUI/CharEquippedPanel/PetEquippedPanel/PetEquippedHp").transform;
            PutOn(Lift(Icon(1)), slot);
            GameObject input = Alert("AlertBlueInput");
            input.transform.Find("InputField").GetComponent<InputField>().text = "30";
            input.transform.Find("BtOk").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("设置成功, 重新放出宠物后生效", Alert("AlertBlueOK").transform.Find("Text").GetComponent<Text>().text);
            // the slot shows the potion's icon at its Wz size
            Assert.Equal(new Vector2(27, 27), ((RectTransform)slot.GetChild(0)).sizeDelta);
            AssertNoErrors();
        }

        [Fact]
        public void DropsTheRulesRefuse()
        {
            EnterWithInventory();
            OpenTab("Consume");

            // more than owned
            PointerDown(Lift(Icon(1)), 5000, 5000);
            GameObject input = Alert("AlertBlueInput");
            input.transform.Find("InputField").GetComponent<InputField>().text = "9";
            input.transform.Find("BtOk").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("不能超过选中物品的数量", Alert("AlertBlueOK").transform.Find("Text").GetComponent<Text>().text);

            // cash shop items stay
            OpenTab("Cash");
            PointerDown(Lift(Icon(1)), 5000, 5000);
            EngineLoop.Step();
            // Cash items are refused with no alert: the message is looked for among every Text in
            // the scene one frame later.
            Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text == "无法丢弃商城道具");

            // an equip onto the equip window is worn by double click instead
            OpenTab("Equip");
            PutOn(Lift(Icon(2)), GameObject.Find("UICanvas/CharUI/CharEquippedPanel").transform);
            EngineLoop.Step();
            Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text == "请双击穿戴装备");
            EngineLoop.Run(5);
            // None of the three refusals may have sent a drop (35) or a move (68).
            Assert.DoesNotContain(server.Received, r => r.Command == 35 || r.Command == 68);
            AssertNoErrors();
        }

        [Fact]
        public void EquipsTheRulesRefuse()
        {
            EnterWithInventory();
            var add = Packet(66);
            // True marks an equip entry in WriteEquip's layout; position 3 puts the coat into
            // equip box 3.
            add.WriteBool(true);
            WriteEquip(add, "e3", 1041002, 3); // a woman's coat
            Receive(add, () => Grid.GetChild(2).childCount > 0);
            EngineLoop.Step();
            // The double click on box 3 is answered with an alert instead of →69.
            DoubleClick(Icon(3));
            Assert.Equal("性别不符", Alert("AlertBlueOK").transform.Find("Text").GetComponent<Text>().text);

            // while trading a click offers the item instead
            Receive(Packet(149, "2", MyUid), () => Node("UICanvas/CharUI/TradingRoomPanel") != null);
            PointerDown(Icon(2), 5000, 5000);
            Assert.Equal("e1", Expect(150).Body().ReadUTF());
            EngineLoop.Run(5);
            // Five frames later, still no →69 has been sent for the pressed sword.
            Assert.DoesNotContain(server.Received, r => r.Command == 69);
            AssertNoErrors();
        }
    
        // the key config window and the bottom quick slots: a few keys each, 40 slots for the unused system keys
        private static string QuickKeys()
        {
            // Starts from ItemsPanel so the inventory window exists too; each key gets a
            // same-named node in both the key config panel and the quick slot bar.
            var lines = new System.Text.StringBuilder(ItemsPanel);
            foreach (string key in new[] { "A", "S", "Delete" })
            {
                lines.AppendLine("UICanvas/CharUI/KeyConfigPanel/KeyIconPanel/" + key + " | RectTransform sizeDelta=32,32 | Image");
                lines.AppendLine("UICanvas/CharUI/BottomStat/QuickSlot/QuickIconPanel/" + key + " | RectTransform sizeDelta=32,32 | Image");
            }
            // Forty empty nodes under UnusedKeyPanel take the system keys the server leaves
            // unbound; the test later reads the first one's name.
            for (int i = 0; i < 40; i++)
            {
                lines.AppendLine("UICanvas/CharUI/KeyConfigPanel/UnusedKeyPanel/" + i + " | Image");
            }
            // A touch-control button tagged QuickKeyMobile, a further drop target for items.
            lines.AppendLine("TCK/_TCKCanvas/Panel/RightBottomPanel/Skill_1 tag=QuickKeyMobile | RectTransform sizeDelta=64,64 | Image | TouchControlsKit.TCKButton");
            return lines.ToString();
        }

        [Fact]
        public void QuickKeysComeFromTheServerAndTakePotions()
        {
            Enter(QuickKeys());
            // No equips: 5 potions c1 in consume box 1, and t1, which shows as box 1 of the Etc
            // tab below.
            ReceiveInventory(new (string, int, short)[0], new[] { ("c1", 2000000, (short)1, (short)5), ("t1", 4000000, (short)1, (short)1) });
            EngineLoop.Run(30); // past the double-click interval since the start

            // ←108: a skill on A, potions on Delete, the equip window on S
            var keys = Packet(108);
            // Count 3, then per entry a signed-byte kind and the key name; kinds 2 and 1 carry one
            // id string, kind 0 an icon name and a system key name.
            keys.WriteShort(3);
            keys.WriteSByte(2); keys.WriteUTF("A"); keys.WriteUTF("1001004");
            keys.WriteSByte(1); keys.WriteUTF("Delete"); keys.WriteUTF("2000000");
            keys.WriteSByte(0); keys.WriteUTF("S"); keys.WriteUTF("KeyConfig.icon.0"); keys.WriteUTF("Equip");
            Receive(keys, () => GlobalCache.KeyBoardCache.ContainsKey("A"));
            EngineLoop.Step();
            Transform slots = GameObject.Find("UICanvas/CharUI/BottomStat/QuickSlot/QuickIconPanel").transform;
            Assert.Equal("/Skill/100/skill.1001004.icon.png", slots.Find("A").GetComponent<Image>().sprite.name);
            Assert.Equal("/UI/UIWindow/KeyConfig.icon.0.png", slots.Find("S").GetComponent<Image>().sprite.name);
            // The potions key gets the consume-item component with their id and shows the owned
            // count 5.
            Assert.Equal(2000000, slots.Find("Delete").GetComponent<ShowConsumeItemIconAndAmount>().itemId);
            Assert.Contains(slots.Find("Delete").GetComponentsInChildren<Text>(true), t => t.text == "5");
            // the equip key is in use; the other system keys wait in the unused panel
            Assert.False(GlobalCache.KeyBoardCache.ContainsKey("Equip"));
            // S holds the equip window, so the unused panel's first node is another system key,
            // Item.
            Assert.Equal("Item", GameObject.Find("UICanvas/CharUI/KeyConfigPanel/UnusedKeyPanel").transform.GetChild(0).name);

            // potions dragged onto the empty quick slot A of the key config window replace the skill there
            OpenTab("Consume");
            PutOn(Lift(Icon(1)), GameObject.Find("UICanvas/CharUI/KeyConfigPanel/KeyIconPanel/A").transform);
            // Dropping onto A first sends →110 with A, then →111 with the key twice, the id as a
            // string and kind 1.
            Assert.Equal("A", Expect(110).Body().ReadUTF());
            var set = Expect(111).Body();
            Assert.Equal("A", set.ReadUTF());
            Assert.Equal("A", set.ReadUTF());
            Assert.Equal("2000000", set.ReadUTF());
            Assert.Equal(1, set.ReadSByte());

            // onto a touch key: shown there and kept on this device
            EngineLoop.Step();
            // A touch key keeps its binding on the device: 30 frames later the cache
            // "mobileKeyboard1" maps the button name to a KeyboardBean JSON.
            PutOn(Lift(Icon(1)), GameObject.Find("TCK/_TCKCanvas/Panel/RightBottomPanel/Skill_1").transform);
            Assert.Equal(2000000, GameObject.Find("TCK/_TCKCanvas/Panel/RightBottomPanel/Skill_1").GetComponent<ShowConsumeItemIconAndAmount>().itemId);
            EngineLoop.Run(30);
            var saved = (System.Collections.Generic.Dictionary<string, string>)GyUtils.LoadCacheDataFromLocal("mobileKeyboard" + MyUid);
            Assert.Equal(2000000.ToString(), JsonUtility.FromJson<PeltaRen.KeyboardBean>(saved["Skill_1"]).keyContent);

            // only consumables go on quick keys
            OpenTab("Etc");
            // Etc box 1 is t1; dropping it on S is refused, and the single →111 stays the one sent
            // earlier.
            PutOn(Lift(Icon(1)), GameObject.Find("UICanvas/CharUI/KeyConfigPanel/KeyIconPanel/S").transform);
            Assert.Equal("只支持消耗物品.", Alert("AlertBlueOK").transform.Find("Text").GetComponent<Text>().text);
            Assert.Single(server.Received, r => r.Command == 111);
            AssertNoErrors();
        }

        /// <summary>In the game: the item window of CharUI, opened from the short menu.</summary>
        public class InGame : InGameTest
        {
            [Fact]
            public void MesoDropAndSortAskTheServer()
            {
                // EnterGame starts the full game instead of layout lines, so the window is opened
                // through the short menu.
                EnterGame();
                // ←65: five red potions in consume box 1
                Receive(Packet(65, (short)0, (short)1, "c1", 2000000, (short)1, (short)5, 0L), () => HotFix_Project.GyUtils.GetInventoryItem(2000000) != null);
                OpenFromShortMenu("BtItem.normal.0");

                Click("UICanvas/CharUI/CharItemsPanel/BtCoin");
                GameObject input = Alert("AlertBlueInput");
                input.transform.Find("InputField").GetComponent<InputField>().text = "1000";
                input.transform.Find("BtOk").GetComponent<Button>().onClick.Invoke();
                // BtCoin asks for an amount; confirming 1000 sends →159 with it as an int.
                Assert.Equal(1000, Expect(159).Body().ReadInt());

                // sorting empties the bag until the server sends it back, and holds the button for 5 s
                Click("UICanvas/CharUI/CharItemsPanel/SortOutInventoryItemBtn");
                // Only the sort request is awaited; no reply comes in this test, so the list stays
                // empty and the button stays disabled.
                Expect(279);
                Assert.Empty(My.GetComponent<PeltaRen.CharacterBean>().itemConsumeList);
                Assert.False(GameObject.Find("UICanvas/CharUI/CharItemsPanel/SortOutInventoryItemBtn").GetComponent<Button>().interactable);
            }
        }
    }
}
