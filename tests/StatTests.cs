/*
 * Tests stat and skill changes in the client UI: the AP and SP reset items used from the cash tab,
 * raising a stat with AP, equipment potentials shown beside the stats, and party members' overhead
 * HP/MP bars. Each test sets up state through base-class helpers, drives the UI with clicks and
 * pointer events, checks the packet the client sent to the test server by its command number, then
 * feeds a reply packet and waits until the character data or the UI shows it. InGame runs its
 * tests from the game scene, with the stat window opened from the short menu.
 */
using HotFix_Project;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using CharacterBean = PeltaRen.CharacterBean;

namespace Tests
{
    public class StatTests : ItemsTest
    {
        /// <summary>A press and release, as the player taps the sprite button.</summary>
        private static void Press(string path)
        {
            // Both events go straight to the object with fresh pointer data, with no raycast, so
            // the press reaches the button's pointer handlers rather than a Button onClick.
            GameObject go = Node(path);
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
        }

    
        /// <summary>The inventory with the two reset items in cash boxes 1 and 2, my stats 4/5/6/7, and the skill window with two skills.</summary>
        private void EnterWithResetItems()
        {
            var skills = new System.Text.StringBuilder(ItemsPanel);
            // Adds the paths of five skill page contents, indices 0 to 4, one per line after the
            // inventory panel paths given to Enter.
            for (int i = 0; i < 5; i++)
            {
                skills.AppendLine($"UICanvas/CharUI/SkillPanel/ScrollView_{i}/Viewport/Content");
            }
            Enter(skills.ToString());
            // The stats are set after Enter so the reset window reads 4/5/6/7.
            me.characterStatsBean.strength = 4;
            me.characterStatsBean.dexterity = 5;
            me.characterStatsBean.intelligence = 6;
            me.characterStatsBean.luck = 7;
            Transform grade1 = GameObject.Find("UICanvas/CharUI/SkillPanel/ScrollView_1/Viewport/Content").transform;
            // Two skills go on grade page 1: 1001004 at level 3 and 1001005 at level 1. The SP
            // test moves one level from the first skill to the second.
            foreach ((int id, sbyte level) in new[] { (1001004, (sbyte)3), (1001005, (sbyte)1) })
            {
                var skill = GyUtils.Instance.InstantiateGameObject("Assets/Resources/Prefabs/Skill/SkillItem.prefab", grade1).GetComponent<PeltaRen.SkillItem>();
                skill.skillId = id;
                skill.skillLevel = level;
            }
            // No equip items, and two cash items whose third value matches cash boxes 1 and 2: the
            // AP reset in box 1 and the SP reset in box 2.
            ReceiveInventory(new (string, int, short)[0], new[] { ("ap", 5050000, (short)1, (short)1), ("sp", 5050001, (short)2, (short)1) });
            EngineLoop.Run(30);
            OpenTab("Cash");
        }

        [Fact]
        public void ResetApMovesOnePointThroughTheServer()
        {
            EnterWithResetItems();
            // Icon 1 is the AP reset item.
            DoubleClick(Icon(1));
            Assert.True(RunUntil(() => GameObject.Find("UICanvas/CharUI/ResetApPanel") != null, 5));
            EngineLoop.Step();
            Assert.Equal("4", TextOf("UICanvas/CharUI/ResetApPanel/Step1Panel/Str").text);

            // Strength is lowered from 4 and dexterity raised from 5, giving the summary "3(4-1)"
            // and "6(5+1)".
            Click("UICanvas/CharUI/ResetApPanel/Step1Panel/StrDownBtn");
            EngineLoop.Step();
            // the stat just lowered cannot be the one raised
            Click("UICanvas/CharUI/ResetApPanel/Step2Panel/StrUpBtn");
            GameObject refused = Alert("AlertBlueOK");
            Assert.Equal("不能对上一步降低的属性进行操作", refused.transform.Find("Text").GetComponent<Text>().text);
            // The refusal alert is dismissed before the valid choice is made.
            refused.transform.Find("BtOk").GetComponent<Button>().onClick.Invoke();
            Click("UICanvas/CharUI/ResetApPanel/Step2Panel/DexUpBtn");
            EngineLoop.Step();
            Assert.Equal("3(4-1)", TextOf("UICanvas/CharUI/ResetApPanel/Step3Panel/Image1/Number").text);
            Assert.Equal("6(5+1)", TextOf("UICanvas/CharUI/ResetApPanel/Step3Panel/Image2/Number").text);

            Click("UICanvas/CharUI/ResetApPanel/Step3Panel/BtOK2");
            // The body of command 55 holds the item kind, an unchecked long, then the stat lowered
            // and the stat raised.
            var reset = Expect(55).Body();
            Assert.Equal("ap", reset.ReadUTF());
            reset.ReadLong();
            Assert.Equal("Str", reset.ReadUTF());
            Assert.Equal("Dex", reset.ReadUTF());
            Assert.True(RunUntil(() => GameObject.Find("UICanvas/CharUI/ResetApPanel") == null, 5));

            // ←224: the four stats after the reset
            var done = Packet(224);
            // The stats come in the order strength, dexterity, intelligence, luck. The wait is on
            // dexterity, the value that changed from 5 to 6.
            foreach (short stat in new short[] { 3, 6, 6, 7 }) done.WriteShort(stat);
            Receive(done, () => me.characterStatsBean.dexterity == 6);
            Assert.Equal(3, me.characterStatsBean.strength);
            Assert.Equal("能力值重新分配成功", Alert("AlertBlueOK").transform.Find("Text").GetComponent<Text>().text);
            AssertNoErrors();
        }

        [Fact]
        public void ResetSpMovesOneSkillLevelThroughTheServer()
        {
            EnterWithResetItems();
            DoubleClick(Icon(2));
            Assert.True(RunUntil(() => GameObject.Find("UICanvas/CharUI/ResetSpPanel") != null, 5));
            EngineLoop.Step();
            // the first reset book reaches the first job grade only
            Assert.False(Node("UICanvas/CharUI/ResetSpPanel/Step1Panel/Tab/2").activeSelf);
            Transform lower = GameObject.Find("UICanvas/CharUI/ResetSpPanel/Step1Panel/ScrollView_1/Viewport/Content").transform;
            // Both skills placed on grade page 1 are listed.
            Assert.Equal(2, lower.childCount);

            // Child 0 is skill 1001004, which drops from level 3 to 2.
            PointerDown(lower.GetChild(0).Find("Reset.Common.BtDown.normal.0").gameObject);
            EngineLoop.Step();
            Transform raise = GameObject.Find("UICanvas/CharUI/ResetSpPanel/Step2Panel/ScrollView_1/Viewport/Content").transform;
            DuringFrame(() => PointerDown(raise.GetChild(1).GetComponentInChildren<PeltaRen.ButtonEffect>().gameObject));
            EngineLoop.Step();
            // Lowering the first skill and raising the second gives 3-1 and 1+1.
            Assert.Equal("2(3-1)", TextOf("UICanvas/CharUI/ResetSpPanel/Step3Panel/SkillItem1/Level").text);
            Assert.Equal("2(1+1)", TextOf("UICanvas/CharUI/ResetSpPanel/Step3Panel/SkillItem2/Level").text);

            Click("UICanvas/CharUI/ResetSpPanel/Step3Panel/BtOK2");
            var reset = Expect(55).Body();
            Assert.Equal("sp", reset.ReadUTF());
            reset.ReadLong();
            // The skill lowered comes first, then the skill raised, each as an int id.
            Assert.Equal(1001004, reset.ReadInt());
            Assert.Equal(1001005, reset.ReadInt());
            AssertNoErrors();
        }

        /// <summary>In the game: the stat window of CharUI, opened from the short menu.</summary>
        public class InGame : InGameTest
        {
            /// <summary>
            /// Reads the bean from My on every access rather than holding it.
            /// </summary>
            private static CharacterBean Me => My.GetComponent<CharacterBean>();

            private void EnterStatPanel()
            {
                EnterGame();
                OpenFromShortMenu("BtStat.normal.0");
            }

            [Fact]
            public void ApRaisesAStatThroughTheServer()
            {
                EnterStatPanel();
                // With 3 AP the raise is allowed.
                Me.ap = 3;
                StatTests.Press("UICanvas/CharUI/CharStatPanel/Strength/Stat.BtApUp.normal.0");
                // A strength raise sends command 50.
                Expect(50);

                // ←50: the new strength and the AP left
                var reply = Packet(50);
                // The reply carries the new strength 5 and the AP left, 2. The test waits on AP
                // because it changes from 3.
                reply.WriteShort(5);
                reply.WriteShort(2);
                Receive(reply, () => Me.ap == 2);
                Assert.Equal(5, Me.characterStatsBean.strength);
                Assert.Equal("5", TextOf("UICanvas/CharUI/CharStatPanel/Strength").text);
                Assert.Equal("2", TextOf("UICanvas/CharUI/CharStatPanel/Ap").text);

                // a second press within half a second is ignored; after it, luck asks too
                EngineLoop.Run(30);
                StatTests.Press("UICanvas/CharUI/CharStatPanel/Luck/Stat.BtApUp.normal.0");
                StatTests.Press("UICanvas/CharUI/CharStatPanel/Luck/Stat.BtApUp.normal.0");
                Expect(53);
                EngineLoop.Run(5);
                Assert.Single(server.Received, r => r.Command == 53);
            }

            [Fact]
            public void WornPotentialsAddToTheShownStats()
            {
                EnterStatPanel();
                Me.ap = 1;
                // ←66: a worn sword with strength potentials on two lines
                var worn = Packet(66);
                worn.WriteBool(true);
                WriteEquip(worn, "e1", 1302000, -11, "{\"1\":{\"strength\":3},\"2\":{\"strength\":2,\"luck\":1}}");
                Receive(worn, () => Me.itemEquipList.Count == 1);
                var reply = Packet(50);
                // A 50 reply with strength 5 and 0 AP makes the panel redraw with the potentials
                // added.
                reply.WriteShort(5);
                reply.WriteShort(0);
                Receive(reply, () => Me.ap == 0);
                Assert.Equal("5 (+5)", TextOf("UICanvas/CharUI/CharStatPanel/Strength").text);
                Assert.Equal("4 (+1)", TextOf("UICanvas/CharUI/CharStatPanel/Luck").text);
            }

            [Fact]
            public void NoApNoRaise()
            {
                EnterStatPanel();
                // With 0 AP the press only shows an alert; after five frames no command 50 has
                // been sent.
                Me.ap = 0;
                StatTests.Press("UICanvas/CharUI/CharStatPanel/Strength/Stat.BtApUp.normal.0");
                Assert.Equal("能力点数不足", Alert("AlertError").transform.Find("Text").GetComponent<Text>().text);
                EngineLoop.Run(5);
                Assert.DoesNotContain(server.Received, r => r.Command == 50);
            }

            [Fact]
            public void PartyMembersShowAnHpMpBarOverhead()
            {
                EnterStatPanel();
                // A second player with uid "2" enters so that a bar can be attached to it.
                GameObject mate = Enters("2", "Mate");

                // ←144: uid, hp, max hp, mp, max mp
                var bar = Packet(144);
                bar.WriteUTF("2");
                // HP 50 of 100 and MP 25 of 100 give fills of 0.5 and 0.25.
                bar.WriteLong(50);
                bar.WriteLong(100);
                bar.WriteLong(25);
                bar.WriteLong(100);
                Receive(bar, () => mate.transform.Find("HpMpBar") != null);
                Transform hpMpBar = mate.transform.Find("HpMpBar");
                EngineLoop.Run(30);
                Assert.Equal(0.5f, hpMpBar.GetChild(0).GetComponent<Image>().fillAmount, 3);
                Assert.Equal(0.25f, hpMpBar.GetChild(1).GetComponent<Image>().fillAmount, 3);

                // a later ←144 moves the same bar
                var healed = Packet(144);
                healed.WriteUTF("2");
                // Full HP brings the first fill to 1, and the single check below shows the update
                // moved the existing bar instead of adding another.
                healed.WriteLong(100);
                healed.WriteLong(100);
                healed.WriteLong(25);
                healed.WriteLong(100);
                Receive(healed, () => hpMpBar.GetChild(0).GetComponent<Image>().fillAmount > 0.99f);
                Assert.Single(mate.GetComponentsInChildren<HpMpBar>());

                // ←145 takes it away
                var remove = Packet(145);
                // Command 145 with the same uid removes the bar.
                remove.WriteUTF("2");
                Receive(remove, () => mate.transform.Find("HpMpBar") == null);
            }
        }
    }
}
