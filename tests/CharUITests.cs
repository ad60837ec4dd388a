/*
 * Drives the in-game character UI by pointer events and server packets, then checks what it shows
 * and what it sends. Each test calls EnterGame first. It finds nodes by path under UICanvas/CharUI
 * and presses them with Click or a bare pointer-down. Receive pushes a packet and runs frames
 * until a condition holds. Expect waits for the next request of a command that no earlier Expect
 * took, so two Expect calls for one command need two separate sends.
 */
using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The in-game UI as MapLoader builds it from CharUI.prefab: the parts no other test reaches through it.</summary>
    public class CharUITests : InGameTest
    {
        /// <summary>
        /// Looked up again on each use, so every test reads the CharUI of its own game;
        /// GameObject.Find sees only active objects.
        /// </summary>
        private static Transform CharUI => GameObject.Find("UICanvas/CharUI").transform;

        /// <summary>
        /// GetComponentsInChildren without an argument skips inactive items, so hidden rows are not
        /// counted; names come in hierarchy order.
        /// </summary>
        private static string[] Names(string scrollView) =>
            CharUI.Find(scrollView).GetComponent<ScrollRect>().content.GetComponentsInChildren<FriendItem>().Select(i => i.characterName).ToArray();

        /// <summary>Unity's click: pointer down, up, then click.</summary>
        private static void Click(string button)
        {
            // Transform.Find follows the slash path through inactive nodes too, so an entry inside
            // a hidden menu panel is still found.
            GameObject go = CharUI.Find(button).gameObject;
            // The same event object goes through all three phases.
            var e = new PointerEventData(EventSystem.current);
            // A Button's onClick fires on the click phase, while controls that react to pointer
            // down react to the first call.
            ExecuteEvents.Execute(go, e, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, e, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(go, e, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>The BtShort menu opened, and its entry for a window pressed.</summary>
        private static void Open(string entry)
        {
            // The menu button must be clicked first to show its Panel, which holds the entry.
            Click("BottomStat/Right/BtShort.normal.0");
            Click("BottomStat/Right/BtShort.normal.0/Panel/Menus/" + entry + ".normal.0");
        }

        [Fact]
        public void AMenuEntryOpensItsWindowAndClosesTheMenu()
        {
            EnterGame();
            Click("BottomStat/Right/BtShort.normal.0");
            // Kept from before the entry click, so the last assertion reads this same node after
            // the click has hidden it.
            Transform menu = CharUI.Find("BottomStat/Right/BtShort.normal.0/Panel");
            Assert.True(menu.gameObject.activeSelf);
            Click("BottomStat/Right/BtShort.normal.0/Panel/Menus/BtStat.normal.0");
            Assert.True(CharUI.Find("CharStatPanel").gameObject.activeSelf);
            Assert.False(menu.gameObject.activeSelf);
        }

        [Fact]
        public void TheItemWindowShowsTheInventorySentWhileItWasClosed()
        {
            EnterGame();
            // before the window was ever opened: ←125 four boxes a tab, ←65 a sword in equip box 2 and potions in consume box 3
            Receive(Packet(125, (short)4, (short)4, (short)4, (short)4, (short)4), () => ItemMaxSlotBean.cashMaxSlot == 4);
            var all = Packet(65, (short)1);
            ItemsTest.WriteEquip(all, "e1", 1302000, 2);
            all.WriteShort(1);
            ItemsTest.WriteItem(all, "c1", 2000000, 3, 5);
            // The wait ends once the consume list holds the stack, so the whole packet has been
            // applied before the window is ever opened.
            Receive(all, () => Me.itemConsumeList.Count == 1);
            Open("BtItem");
            // An empty box reads "0", so the sword sits in box 2 of the equip tab. RunUntil keeps
            // stepping for 30 frames or 10 s, whichever lasts longer, because the grid is drawn
            // after the window opens.
            Assert.True(RunUntil(() => ItemsTest.GridNames().SequenceEqual(new[] { "0", "1302000", "0", "0" }), 30));
            // No frame runs between the click and the check, so the tab switch must redraw the
            // grid within the click itself.
            Click("CharItemsPanel/Tab/Consume");
            Assert.Equal(new[] { "0", "0", "2000000", "0" }, ItemsTest.GridNames());

            // closed on that tab, ←66 adds a potion in box 1: the hidden grid is drawn, and shows so when the window opens again
            Click("CharItemsPanel/Close");
            var add = Packet(66, false);
            ItemsTest.WriteItem(add, "c2", 2000001, 1);
            // Box 1 gets the new potion and box 3 keeps the earlier stack; one array serves both
            // the wait and the check after reopening.
            string[] drawn = { "2000001", "0", "2000000", "0" };
            // The window is closed during this wait, so it passes only if the hidden grid is
            // redrawn when the packet arrives.
            Receive(add, () => ItemsTest.GridNames().SequenceEqual(drawn));
            Open("BtItem");
            // Fifteen frames give the reopened window time for any redraw of its own; one that
            // lost the added potion would fail the check.
            EngineLoop.Run(15);
            Assert.Equal(drawn, ItemsTest.GridNames());
        }

        [Fact]
        public void TheUserListAsksForFriendsWhenOpenedAndItsTabsSwitchLists()
        {
            EnterGame();
            // ←108: the friends and guild functions on the B and G keys; B opens the list at the friends
            Receive(Packet(108, (short)2, (sbyte)0, "B", "KeyConfig.icon.4", "Buddy", (sbyte)0, "G", "KeyConfig.icon.17", "Guild"),
                () => PeltaRen.GlobalCache.KeyBoardCache.ContainsKey("G"));
            Press(KeyCode.B);
            Assert.Equal("MenuUp", PlayedSound);
            // Opening the list must send request 163; Expect takes it, so a later Expect(163)
            // would need another send.
            Expect(163);

            // ←163: one friend online on channel 2, one offline
            var friends = new DataOutputStream();
            friends.WriteShort(163);
            // The count of entries, 2, matching the array below.
            friends.WriteShort(2);
            // Each entry is uid, name, online flag, then the channel as an sbyte: 2 for Leaf and 0
            // for the offline Stone.
            foreach (var (uid, name, online) in new[] { ("2001", "Leaf", true), ("2002", "Stone", false) })
            {
                friends.WriteUTF(uid);
                friends.WriteUTF(name);
                friends.WriteBool(online);
                friends.WriteSByte((sbyte)(online ? 2 : 0));
            }
            // Waits only for the offline list; the online list is read afterwards without running
            // more frames.
            Receive(friends, () => Names("UserListPanel/FriendList/OfflineScrollView").Length == 1);
            Assert.Equal(new[] { "Leaf" }, Names("UserListPanel/FriendList/OnlineScrollView"));
            Assert.Equal(new[] { "Stone" }, Names("UserListPanel/FriendList/OfflineScrollView"));

            // G turns to the guild tab: it asks for the guild again (→288, as when the list opened) and shows its list in place of the friends
            Expect(288);
            Press(KeyCode.G);
            Expect(288);
            Transform guildTab = CharUI.Find("UserListPanel/Tab/Guild");
            // Exactly one tab marker and one list are active after the switch.
            Assert.True(guildTab.Find("Selected").gameObject.activeSelf);
            Assert.False(CharUI.Find("UserListPanel/Tab/Friend/Selected").gameObject.activeSelf);
            Assert.True(CharUI.Find("UserListPanel/GuildList").gameObject.activeSelf);
            Assert.False(CharUI.Find("UserListPanel/FriendList").gameObject.activeSelf);
        }

        /// <summary>
        /// Read again on every use, so assertions see the bean's current fields.
        /// </summary>
        private static PeltaRen.CharacterBean Me => My.GetComponent<PeltaRen.CharacterBean>();

        /// <summary>The stat window opened, and its level-up button pressed.</summary>
        private static void PressLevelUp()
        {
            Open("BtStat");
            // Only pointer down is sent. Execute returns true when a handler on the button took
            // the event, so the press itself is checked.
            Assert.True(ExecuteEvents.Execute(CharUI.Find("CharStatPanel/Level/LevelUp").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler));
        }

        [Fact]
        public void TheLevelUpButtonAsksAndTheReplyFillsTheGauges()
        {
            EnterGame();
            PressLevelUp();
            // No earlier packet has set a level here, and the request goes out directly without a
            // confirmation.
            Expect(49);

            // ←49: uid, level, ap, sp, max hp, max mp, exp, exp to the next level
            Receive(Packet(49, MyUid, (short)11, (short)5, (short)3, 200L, 150L, 40L, 100L), () => Me.level == 11);
            Assert.Equal(5, Me.ap);
            Assert.Equal(200, Me.characterStatsBean.hp);
            Assert.Equal("11", CharUI.Find("CharStatPanel/Level").GetComponent<Text>().text);
            Assert.Equal("200 / 200", CharUI.Find("CharStatPanel/Hp").GetComponent<Text>().text);
            // Exp over exp-to-next from the packet: 40 and 100.
            Assert.Equal("[40/100]", CharUI.Find("BottomStat/Gauge/ExpText").GetComponent<Text>().text);
            // 40 / 100 gives a fill of 0.4, compared to three decimal places.
            Assert.Equal(0.4f, CharUI.Find("BottomStat/Gauge/ExpBar").GetComponent<Image>().fillAmount, 3);
            // the level-up effect plays its frames over my player, then waits as "Idle"
            Assert.NotNull(My.transform.Find("AnimationEffect/LevelUpAnimation"));
            // Waits at least 50 frames for a node named Idle under AnimationEffect.
            Assert.True(RunUntil(() => My.transform.Find("AnimationEffect/Idle") != null, 50));
        }

        [Theory]
        [InlineData(200, "20000000")]
        [InlineData(248, "1940344675")]
        [InlineData(249, "1940344675")]
        public void FromLevel200TheMesoCostIsConfirmedFirst(short level, string cost)
        {
            EnterGame();
            // The level comes from packet 49 before the button is pressed, so the press sees it.
            Receive(Packet(49, MyUid, level, (short)5, (short)3, 200L, 150L, 40L, 100L), () => Me.level == level);
            PressLevelUp();
            GameObject confirm = null;
            // The assignment inside the condition keeps the found dialog for the checks after the
            // wait.
            Assert.True(RunUntil(() => (confirm = GameObject.Find("UICanvas/AlertBlueConfirm")) != null, 30));
            Assert.Contains("<color=green>" + cost + "</color>", confirm.transform.Find("Text").GetComponent<Text>().text);
            // Five more frames pass to show that no request 49 leaves while the dialog is up.
            EngineLoop.Run(5);
            Assert.DoesNotContain(server.Received, r => r.Command == 49);
            // Invoking onClick directly skips pointer events and the button's interactable check.
            confirm.transform.Find("BtYes").GetComponent<Button>().onClick.Invoke();
            Expect(49);
        }

        [Fact]
        public void TheQuestLogTabsSwitchLists()
        {
            EnterGame();
            Open("BtQuest");
            // Pointer down alone switches the tab; the views are read in CanStart, Starting, Ended
            // order, and only Starting must be shown.
            ExecuteEvents.Execute(CharUI.Find("QuestPanel/Tab/Starting").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            Assert.Equal(new[] { false, true, false }, new[] { "CanStart", "Starting", "Ended" }.Select(t => CharUI.Find("QuestPanel/" + t + "ScrollView").gameObject.activeSelf));
        }

        [Fact]
        public void ALineTypedIntoTheChatInputGoesToTheServer()
        {
            EnterGame();
            InputField input = CharUI.Find("BottomStat/Left/CharTarget/ChatInput").GetComponent<InputField>();
            input.ActivateInputField();
            input.text = "hello maple";
            // Clearing the selection deselects the field, which ends the edit; that sends the line
            // and empties the field.
            EventSystem.current.SetSelectedGameObject(null);

            Assert.Equal("hello maple", Expect(71).Body().ReadUTF());
            Assert.Equal("", input.text);
        }

        [Fact]
        public void ThePingLabelShowsATime()
        {
            EnterGame();
            Text label = CharUI.Find("MiniMapPanel/NetWorkInfo").GetComponent<Text>();
            // The pattern needs digits followed by MS; the failure message includes whatever the
            // label showed.
            Assert.True(RunUntil(() => System.Text.RegularExpressions.Regex.IsMatch(label.text, @"^\d+MS$"), 300), "no ping time shown: " + label.text);
        }

        [Fact]
        public void TheChannelPanelMarksMyChannelAndChangesToThePickedOne()
        {
            // Channel 0 is set before entering, so row 0 is the one marked as mine.
            HotFix_Project.WebSocketChannelClient.channelId = 0;
            EnterGame();
            Click("BottomStat/Right/BtMenu.normal.0");
            Click("BottomStat/Right/BtMenu.normal.0/Panel/Menus/GameMenu.BtChannel.normal.0");
            // One frame lets the panel fill its rows before their colours are read.
            EngineLoop.Step();
            Transform rows = CharUI.Find("ChannelChangePanel/bg/c");
            Assert.Equal(Color.white, rows.Find("0/bg2").GetComponent<Image>().color);
            Assert.Equal(Color.clear, rows.Find("1/bg2").GetComponent<Image>().color);

            // Pointer down on row 1 picks it; BtChange then sends request 256, whose body starts
            // with the picked channel as a short.
            ExecuteEvents.Execute(rows.Find("1").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            CharUI.Find("ChannelChangePanel/bg/s/BtChange").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(1, Expect(256).Body().ReadShort());
        }
    }
}
