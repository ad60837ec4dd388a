/*
 * Exercises the in-game social features (player info panel, trade room, guild, mark editor, party
 * and friend list) by acting on the UI and checking the requests the test server received, then
 * feeding server packets back and checking the UI and data they change. SocialTest holds the
 * shared helpers: finders for nodes, rows and alerts, and actions that click, point or answer an
 * alert and then run a couple of engine frames so the UI can react before the next assertion. Each
 * test starts in the game, through EnterGame directly or through a helper that calls it, and the
 * user list only opens after PressBound. Requests are identified by command number, and Expect or
 * Count read them from the server's received list, which keeps every request of the test. Some
 * state is static and shared across the UI, such as ChatType and TradingRoomPanel.isOpen, and the
 * tests read it directly.
 */
using System;
using System.Linq;
using HotFix_Project;
using PeltaRen;
using GyUtils = HotFix_Project.GyUtils;
using CharacterBean = PeltaRen.CharacterBean;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The game entered (my player "Maple"), with the user list on its keys: B friends, P party, G guild.</summary>
    public abstract class SocialTest : InGameTest
    {
        /// <summary>
        /// Me is the base class's own uid, so packets addressed to or sent by the local player can
        /// be compared with it; Other is the uid given to the second player that enters.
        /// </summary>
        protected const string Me = MyUid, Other = "1002";
        protected const string CharUIPath = "UICanvas/CharUI";
        /// <summary>
        /// Every list path in SocialTests is built on this prefix, so renaming the panel means
        /// changing only this line.
        /// </summary>
        protected const string UserList = CharUIPath + "/UserListPanel";

        /// <summary>←108 binds B, P and G to the user list's tabs and I to the item window, then this key is pressed.</summary>
        protected void PressBound(KeyCode key)
        {
            // The count 4 matches four bindings, each written as a sbyte, a key name, an icon name
            // and a function name; only G is checked in the key cache before the press.
            Receive(Packet(108, (short)4, (sbyte)0, "B", "KeyConfig.icon.4", "Buddy", (sbyte)0, "P", "KeyConfig.icon.19", "Party",
                    (sbyte)0, "G", "KeyConfig.icon.17", "Guild", (sbyte)0, "I", "KeyConfig.icon.1", "Item"),
                () => GlobalCache.KeyBoardCache.ContainsKey("G"));
            // This passes a KeyCode, so it calls the base's key press, not the Press(alertName,
            // button) overload declared below.
            Press(key);
            // Two frames run after the key so the window it opens exists before callers look up
            // its nodes.
            EngineLoop.Run(2);
        }

        /// <summary>The node at this path from a scene root, active or not.</summary>
        protected static GameObject Find(string path)
        {
            Transform node = FindNode(path);
            // Failing here with the path in the message is clearer than a NullReferenceException
            // in the caller's next call.
            Assert.True(node != null, path + " is missing");
            return node.gameObject;
        }

        /// <summary>
        /// Invokes onClick directly, skipping pointer events, so it only works for nodes with a
        /// Button component; nodes that react to pointer-down, such as players, rows and tabs, use
        /// PointerDown instead.
        /// </summary>
        protected static void Click(string path)
        {
            Find(path).GetComponent<Button>().onClick.Invoke();
            EngineLoop.Run(2);
        }

        protected static void PointerDown(GameObject go)
        {
            // A fresh PointerEventData goes to the object's pointer-down handler only, with no
            // pointer-up.
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            EngineLoop.Run(2);
        }

        /// <summary>
        /// Transform.Find returns null for an unknown path, and GetComponent on that null reference
        /// throws, so a wrong path fails the test here.
        /// </summary>
        protected static string TextOf(Transform node, string path) => node.Find(path).GetComponent<Text>().text;

        /// <summary>The texts of the rows under a scroll view's content, each row's child "PlayerName".</summary>
        protected static string[] Rows(string scrollView)
        {
            // The rows are the content's direct children, read in hierarchy order; each must have
            // a PlayerName child with a Text.
            RectTransform content = Find(scrollView).GetComponent<ScrollRect>().content;
            // For example, after the guild list packet with Bob online, Rows(GuildOnline) returns
            // { "Bob" }.
            return Enumerable.Range(0, content.childCount).Select(i => TextOf(content.GetChild(i), "PlayerName")).ToArray();
        }

        protected static GameObject Row(string scrollView, string playerName)
        {
            RectTransform content = Find(scrollView).GetComponent<ScrollRect>().content;
            // First throws InvalidOperationException when no row carries the name, so an absent
            // player fails the test at this lookup.
            return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i)).First(t => TextOf(t, "PlayerName") == playerName).gameObject;
        }

        /// <summary>The alert on screen with this name (AlertBlueOK, AlertBlueConfirm, AlertBlueInput), or null.</summary>
        protected static GameObject Alert(string name)
        {
            // No UI canvas means no alert, and null is returned instead of throwing.
            GameObject uiCanvas = GameObject.Find("UICanvas");
            Transform alert = uiCanvas == null ? null : uiCanvas.transform.Find(name);
            // Only the alert's own activeSelf flag is checked, so an alert that is still in the
            // scene but deactivated counts as closed.
            return alert == null || !alert.gameObject.activeSelf ? null : alert.gameObject;
        }

        /// <summary>
        /// The null-conditional makes the text null when no alert is shown, so Assert.Equal with
        /// the expected text fails instead of throwing.
        /// </summary>
        protected static string AlertText(string name) => Alert(name)?.transform.Find("Text").GetComponent<Text>().text;

        /// <summary>Types into the input alert and presses its OK.</summary>
        protected static void AnswerInput(string text)
        {
            GameObject alert = Alert("AlertBlueInput");
            Assert.True(alert != null, "no input alert");
            // Setting InputField.text directly puts the answer in without any typing events.
            alert.transform.Find("InputField").GetComponent<InputField>().text = text;
            // The answer is taken only when OK is pressed, so setting the text alone sends
            // nothing.
            alert.transform.Find("BtOk").GetComponent<Button>().onClick.Invoke();
            EngineLoop.Run(2);
        }

        /// <summary>Presses a button of an alert (BtYes of AlertBlueConfirm, BtOk of AlertBlueOK).</summary>
        protected static void Press(string alertName, string button)
        {
            // Same name as the base's key press, told apart only by the string parameters.
            GameObject alert = Alert(alertName);
            Assert.True(alert != null, "no " + alertName);
            alert.transform.Find(button).GetComponent<Button>().onClick.Invoke();
            // Two frames let the alert close and any request it triggers be sent.
            EngineLoop.Run(2);
        }

        /// <summary>Runs frames long enough for anything sent to reach the server.</summary>
        protected static void Settle() => RunUntil(() => false, 30);

        /// <summary>How many requests with this command the server has received.</summary>
        protected int Count(short command) => server.Received.Count(r => r.Command == command);
    }

    public class SocialTests : SocialTest
    {
        private const string FriendOnline = UserList + "/FriendList/OnlineScrollView";
        private const string FriendOffline = UserList + "/FriendList/OfflineScrollView";
        private const string GuildOnline = UserList + "/GuildList/OnlineScrollView";
        private const string GuildOffline = UserList + "/GuildList/OfflineScrollView";
        /// <summary>
        /// Tests check online or offline by which of these views holds a name, not by a flag on the
        /// row.
        /// </summary>
        private const string PartyOnline = UserList + "/PartyList/OnlineScrollView";

        // ---- 11. player info panel ----

        [Fact]
        public void ClickingAPlayerShowsHisInfoAndItsButtonsAskTheServer()
        {
            EnterGame();
            // Alice's bean is edited in place after she enters, so the info panel built on the
            // click reads these values.
            CharacterBean alice = Enters(Other, "Alice").GetComponent<CharacterBean>();
            alice.level = 35;
            alice.jobId = 210;
            alice.fame = 7;
            // The two items differ in position: only the one at -11 is expected in the equipped
            // list further down, so the one at 3 stays out.
            alice.itemEquipList.Add(new ItemEquipBean { uid = "sword", equipId = 1302000, position = -11 });
            alice.itemEquipList.Add(new ItemEquipBean { uid = "in-bag", equipId = 1302001, position = 3 });

            PointerDown(alice.gameObject);
            Transform panel = Find(CharUIPath + "/UserInfoPanel").transform;
            Assert.Equal("35", TextOf(panel, "Level"));
            Assert.Equal("火毒法师", TextOf(panel, "Job"));
            Assert.Equal("7", TextOf(panel, "Fame"));
            Assert.NotNull(panel.Find("Player/UserInfoPlayer/CharacterName"));

            Click(CharUIPath + "/UserInfoPanel/BtFameUp");
            // Fame up and fame down send Alice's uid, while the party invite below sends her name;
            // the trade invite again uses the uid.
            Assert.Equal(Other, Expect(146).Body().ReadUTF());
            Click(CharUIPath + "/UserInfoPanel/BtFameDown");
            Assert.Equal(Other, Expect(147).Body().ReadUTF());
            Click(CharUIPath + "/UserInfoPanel/BtPartyInvite");
            Assert.Equal("Alice", Expect(138).Body().ReadUTF());
            Click(CharUIPath + "/UserInfoPanel/BtTradeInvite");
            Assert.Equal(Other, Expect(148).Body().ReadUTF());

            // the server's answer shows in the open panel
            Receive(Packet(146, Other, "Maple", (short)8), () => TextOf(panel, "Fame") == "8");
            // The fame reply updates both the open panel's text and the bean behind it.
            Assert.Equal(8, alice.fame);

            // only what she wears is listed, shown when the item button is pressed
            RectTransform equipped = panel.Find("EquippedScrollView").GetComponent<ScrollRect>().content;
            // One child proves the item at position 3 was left out of the equipped list.
            Assert.Equal(1, equipped.childCount);
            Assert.Equal("sword", equipped.GetChild(0).Find("Icon").GetComponent<PeltaRen.ShowEquipDetail>().itemEquipBean.uid);
            Click(CharUIPath + "/UserInfoPanel/BtItem");
            Assert.True(panel.Find("EquippedScrollView").gameObject.activeSelf);
            Assert.True(panel.Find("BackgroundEx").gameObject.activeSelf);
        }

        [Fact]
        public void MyOwnInfoHasNoInviteOrFameButtonsAndInvitesAreThrottled()
        {
            EnterGame();
            CharacterBean alice = Enters(Other, "Alice").GetComponent<CharacterBean>();

            // My own player is opened the same way as any other player.
            PointerDown(My);
            Transform panel = Find(CharUIPath + "/UserInfoPanel").transform;
            foreach (string button in new[] { "BtPartyInvite", "BtTradeInvite", "BtFameUp", "BtFameDown" })
            {
                // The buttons are not just disabled: the BaseButton component is absent too.
                Assert.False(panel.Find(button).GetComponent<Button>().interactable);
                Assert.Null(panel.Find(button).GetComponent<BaseButton>());
            }

            // one panel at a time: a click on another player while it is open does nothing
            PointerDown(alice.gameObject);
            // The uid is still mine after clicking Alice, so the open panel is not replaced.
            Assert.Equal(Me, Find(CharUIPath + "/UserInfoPanel").GetComponent<UserInfoPanel>().uid);
            // The close control reacts to pointer-down, not to a Button click.
            PointerDown(panel.Find("KeyConfig.BtClose.normal.0").gameObject);
            EngineLoop.Run(2);
            PointerDown(alice.gameObject);
            Assert.Equal(Other, Find(CharUIPath + "/UserInfoPanel").GetComponent<UserInfoPanel>().uid);

            // a second trade invite within 3 s is refused
            Click(CharUIPath + "/UserInfoPanel/BtTradeInvite");
            // Click runs only two frames between the two presses, well inside the throttle window.
            Click(CharUIPath + "/UserInfoPanel/BtTradeInvite");
            Assert.Equal("请不要操作过快", AlertText("AlertBlueOK"));
            // Expect takes the first invite; Settle and the count then show no second 148
            // followed.
            Expect(148);
            Settle();
            Assert.Equal(1, Count(148));
        }

        // ---- 23. trade room ----

        private const string Trade = CharUIPath + "/TradingRoomPanel";

        /// <summary>Alice invites me, I agree, and the server opens the room (←149: starter, receiver).</summary>
        private Transform OpenTradingRoom()
        {
            // Alice must be in the map before her invite packet arrives; callers run EnterGame
            // first.
            Enters(Other, "Alice");
            Receive(Packet(148, Other, "Alice"), () => AlertText("AlertBlueConfirm") == "[Alice] 邀请您交易");
            Press("AlertBlueConfirm", "BtYes");
            // Agreeing sends the inviter's uid.
            Assert.Equal(Other, Expect(149).Body().ReadUTF());
            // The room opens only on the server's 149, given with starter then receiver.
            Receive(Packet(149, Other, Me), () => GameObject.Find(Trade) != null);
            EngineLoop.Run(2);
            return Find(Trade).transform;
        }

        [Fact]
        public void TradeRoomExchangesItemsMesoAndChatThroughTheServer()
        {
            EnterGame();
            // ←125 four boxes a tab, ←65 potions in consume box 1: shown in my item window
            Receive(Packet(125, (short)4, (short)4, (short)4, (short)4, (short)4), () => ItemMaxSlotBean.cashMaxSlot == 4);
            var items = Packet(65, (short)0, (short)1);
            ItemsTest.WriteItem(items, "potion-1", 2000000, 1, 5);
            Receive(items, () => GyUtils.Instance.FindMyPlayerData().itemConsumeList.Count == 1);
            // Opening the item window on the consume tab makes the potion the ItemClick found
            // below.
            PressBound(KeyCode.I);
            PointerDown(Find(CharUIPath + "/CharItemsPanel/Tab/Consume"));
            Transform room = OpenTradingRoom();
            Assert.True(TradingRoomPanel.isOpen);
            Assert.Equal("Maple", TextOf(room, "Left/PlayerName"));
            Assert.Equal("Alice", TextOf(room, "Right/PlayerName"));
            // The other player's side gets one child under Right/Player.
            Assert.Equal(1, room.Find("Right/Player").childCount);

            // a potion clicked in my item window goes on the table
            PointerDown(Find(CharUIPath + "/CharItemsPanel").GetComponentInChildren<ItemClick>().gameObject);
            Assert.Equal("potion-1", Expect(150).Body().ReadUTF());
            // ←152 shows it on my side; a click on it takes it back
            Receive(Packet(152, Me, (short)1, false, "potion-1", 2000000, (short)1, (short)5, 0L), () => room.Find("Left/Items").childCount == 1);
            PointerDown(room.Find("Left/Items").GetChild(0).gameObject);
            Assert.Equal("potion-1", Expect(151).Body().ReadUTF());

            // The meso amount is asked for through the input alert.
            Click(Trade + "/Left/BtCoin");
            AnswerInput("1500");
            Assert.Equal(1500, Expect(153).Body().ReadInt());
            // The expected text uses the current culture's N0 format, for example 20000 as
            // "20,000" with comma grouping.
            Receive(Packet(154, Other, 20000), () => TextOf(room, "Right/Meso") == 20000.ToString("N0"));

            InputField chat = room.Find("ChatInputField").GetComponent<InputField>();
            chat.ActivateInputField();
            // The text is set while the field has focus; clearing the selection then ends editing
            // and sends it.
            chat.text = " hello ";
            EventSystem.current.SetSelectedGameObject(null);
            // The sent text is trimmed, so " hello " arrives as "hello", and the field is cleared
            // afterwards.
            Assert.Equal("hello", Expect(158).Body().ReadUTF());
            Assert.Equal("", chat.text);
            Receive(Packet(158, "Alice", "hi"), () => room.Find("ChatScrollView").GetComponent<ScrollRect>().content.childCount == 1);
            // A received line is shown as sender, " : ", message.
            Assert.Equal("Alice : hi", room.Find("ChatScrollView").GetComponent<ScrollRect>().content.GetComponentInChildren<Text>().text);

            // both press trade: the button locks, the other side shows its lock, the server closes the room
            Click(Trade + "/BtTrade");
            Expect(156);
            // After my trade press the button cannot be used again.
            Assert.False(room.Find("BtTrade").GetComponent<Button>().interactable);
            Receive(Packet(157, Other), () => room.Find("Right/Lock").gameObject.activeSelf);
            // The room closes only when the server sends 156, and the static isOpen flag follows.
            Receive(Packet(156), () => GameObject.Find(Trade) == null);
            Assert.False(TradingRoomPanel.isOpen);
            Assert.Equal("交易成功", AlertText("AlertBlueOK"));
        }

        [Fact]
        public void TradeCancelClosesTheRoomOnEitherSideAndMesoMustBeANumber()
        {
            EnterGame();
            OpenTradingRoom();
            Click(Trade + "/Left/BtCoin");
            // A non-numeric answer shows an alert and sends nothing.
            AnswerInput("lots");
            Assert.Equal("只能是数字", AlertText("AlertBlueOK"));
            Press("AlertBlueOK", "BtOk");
            Assert.Equal(0, Count(153));

            Click(Trade + "/BtReset");
            Expect(155);
            // Cancelling closes my room without waiting for a server packet.
            Assert.True(RunUntil(() => GameObject.Find(Trade) == null, 5));

            // the other player cancels
            Receive(Packet(149, Other, Me), () => GameObject.Find(Trade) != null);
            Receive(Packet(155), () => GameObject.Find(Trade) == null);
            Assert.Equal("交易已取消", AlertText("AlertBlueOK"));
        }

        // ---- 25. guild ----

        /// <summary>Opens the user list (its tabs ask for the friend and guild lists) and answers the guild list.</summary>
        private void OpenGuildList()
        {
            // This helper enters the game itself, so tests that call it do not call EnterGame.
            EnterGame();
            PressBound(KeyCode.G);
            // Opening the guild tab requests the guild list, and Expect takes that request.
            Expect(288);
            // The 30 and 2 show later as the member count "2/30"; Bob's record has true where
            // Carl's has false, and Bob is the one expected online.
            Receive(Packet(288, "Heroes", "Welcome", 30, 2,
                    "2001", "Bob", (short)50, 110, true, 1, (sbyte)1,
                    "2002", "Carl", (short)20, 0, false, 0, (sbyte)0),
                () => Find(GuildOnline).GetComponent<ScrollRect>().content.childCount == 1);
        }

        [Fact]
        public void GuildListShowsTheMembersAndItsButtonsActOnTheSelectedOne()
        {
            OpenGuildList();
            Assert.True(Find(UserList + "/GuildList").activeSelf);
            // GameObject.Find returns only active objects, so null here means the friend list is
            // hidden.
            Assert.Null(GameObject.Find(UserList + "/FriendList"));
            Assert.Equal("Heroes", Find(UserList + "/GuildList/GuildInfo/GuildName").GetComponent<Text>().text);
            Assert.Equal("Welcome", Find(UserList + "/GuildList/Notice").GetComponent<InputField>().text);
            Assert.Equal("2/30", Find(UserList + "/GuildList/MemberCount").GetComponent<Text>().text);
            Assert.Equal(new[] { "Bob" }, Rows(GuildOnline));
            Assert.Equal(new[] { "Carl" }, Rows(GuildOffline));
            Transform bob = Row(GuildOnline, "Bob").transform;
            Assert.Equal("族长", TextOf(bob, "GuildPosition"));
            Assert.Equal("剑客", TextOf(bob, "JobName"));
            Assert.Equal(1f, bob.Find("LeaderIcon").GetComponent<Image>().color.a);

            // Pointing at a row selects that member for the buttons below.
            PointerDown(bob.gameObject);
            Click(UserList + "/GuildList/GuildBtWhere");
            // Where, position up, position down and kick send the member's uid 2001, while the
            // party invite sends his name.
            Assert.Equal("2001", Expect(292).Body().ReadUTF());
            Click(UserList + "/GuildList/GuildBtPositionUp");
            Assert.Equal("2001", Expect(293).Body().ReadUTF());
            Click(UserList + "/GuildList/GuildBtPositionDown");
            Assert.Equal("2001", Expect(294).Body().ReadUTF());
            Click(UserList + "/GuildList/GuildBtPartyInvite");
            Assert.Equal("Bob", Expect(138).Body().ReadUTF());
            Click(UserList + "/GuildList/GuildBtKick");
            // Kicking needs a confirm before the request goes out.
            Press("AlertBlueConfirm", "BtYes");
            Assert.Equal("2001", Expect(291).Body().ReadUTF());
            Click(UserList + "/GuildList/GuildBtWhisper");
            // Whisper sends no request; it sets chat type 2 and fills the chat input with Bob's
            // name.
            Assert.Equal(2, ChatType.chatTypeId);
            Assert.Equal("Bob", ChatType.t.text);

            Click(UserList + "/GuildList/GuildBtInvite");
            AnswerInput("Dan");
            Assert.Equal("Dan", Expect(289).Body().ReadUTF());
            Click(UserList + "/GuildList/GuildBtChangeNotice");
            AnswerInput("Meet at noon");
            Assert.Equal("Meet at noon", Expect(295).Body().ReadUTF());
            Click(UserList + "/GuildList/GuildBtWithdraw");
            // Withdrawing also needs a confirm.
            Press("AlertBlueConfirm", "BtYes");
            Expect(296);

            // members come and go
            Receive(Packet(297, "Carl", (sbyte)1), () => Rows(GuildOnline).Length == 2);
            // Bob's 298 moves him to the offline view, leaving Carl as the only one online.
            Receive(Packet(298, "Bob"), () => Rows(GuildOffline).SequenceEqual(new[] { "Bob" }));
        }

        [Fact]
        public void GuildMemberButtonsNeedASelectionAndAnEmptyGuildShowsNone()
        {
            OpenGuildList();
            foreach (string button in new[] { "GuildBtWhere", "GuildBtKick", "GuildBtPartyInvite", "GuildBtPositionUp" })
            {
                // Each alert is closed before the next click, so AlertText reads the new one.
                Click(UserList + "/GuildList/" + button);
                Assert.Equal("请先选择一个家族成员", AlertText("AlertBlueOK"));
                Press("AlertBlueOK", "BtOk");
            }
            Settle();
            // None of the four commands reached the server.
            Assert.Equal(0, Count(292) + Count(291) + Count(138) + Count(293));

            // A guild list with an empty name resets the view: placeholder name, hidden icon,
            // empty member count.
            Receive(Packet(288, ""), () => Rows(GuildOnline).Length == 0);
            Assert.Equal("没有参加的家族", Find(UserList + "/GuildList/GuildInfo/GuildName").GetComponent<Text>().text);
            Assert.Null(GameObject.Find(UserList + "/GuildList/GuildInfo/GuildIcon"));
            Assert.Equal("", Find(UserList + "/GuildList/MemberCount").GetComponent<Text>().text);
        }

        [Fact]
        public void AGuildInviteIsAnsweredWithTheGuildId()
        {
            EnterGame();
            // The invite carries inviter, guild id and guild name; the confirm text shows the
            // inviter and the guild name.
            Receive(Packet(289, "Bob", "guild-7", "Heroes"), () => AlertText("AlertBlueConfirm") == "Bob 邀请你加入家族 Heroes");
            Press("AlertBlueConfirm", "BtYes");
            // The answer sends the id, not the name shown in the confirm.
            Assert.Equal("guild-7", Expect(290).Body().ReadUTF());
        }

        [Fact]
        public void GuildMarkEditorPagesTheMarksAndSendsTheChosenOne()
        {
            EnterGame();
            // The mark editor is opened by the server's 301 alone.
            Receive(Packet(301), () => GameObject.Find("UICanvas/GuildMakeMarkPanel") != null);
            EngineLoop.Run(2);
            Transform panel = Find("UICanvas/GuildMakeMarkPanel").transform;
            Assert.Equal("/UI/GuildMark/Mark.Animal.00002000.1.png", panel.Find("Icon").GetComponent<Image>().sprite.name);

            Click("UICanvas/GuildMakeMarkPanel/FlagSelection/BtNext");
            Click("UICanvas/GuildMakeMarkPanel/FlagColorSelection/BtNext");
            // One press on each BtNext moves the mark from 00002000.1 to 00002001.2.
            Assert.Equal("/UI/GuildMark/Mark.Animal.00002001.2.png", panel.Find("Icon").GetComponent<Image>().sprite.name);
            // the data has no third animal nor a third colour
            Click("UICanvas/GuildMakeMarkPanel/FlagSelection/BtNext");
            // A further press past the last animal shows an alert and keeps the mark.
            Assert.Equal("已经没有了", AlertText("AlertBlueOK"));
            Press("AlertBlueOK", "BtOk");
            Click("UICanvas/GuildMakeMarkPanel/BorderSelection/BtNext");
            Click("UICanvas/GuildMakeMarkPanel/BorderColorSelection/BtNext");
            Assert.Equal("/UI/GuildMark/BackGround.00001001.2.png", panel.Find("IconBg").GetComponent<Image>().sprite.name);

            // another kind of mark starts at its first id and colour
            panel.Find("TypeDropdown").GetComponent<Dropdown>().value = 1;
            Assert.Equal("/UI/GuildMark/Mark.Plant.00003000.1.png", panel.Find("Icon").GetComponent<Image>().sprite.name);

            Click("UICanvas/GuildMakeMarkPanel/BtAgree");
            DataInputStream body = Expect(86).Body();
            Assert.Equal(1, body.ReadSByte());
            // The chosen background and mark are joined with a comma, background first, as sprite
            // names without folder or ".png".
            Assert.Equal("BackGround.00001001.2,Mark.Plant.00003000.1", body.ReadUTF());
            // Agreeing closes the editor.
            Assert.Null(GameObject.Find("UICanvas/GuildMakeMarkPanel"));
        }

        // ---- 26. party ----

        [Fact]
        public void PartyListShowsTheMembersAndItsButtonsActOnTheSelectedOne()
        {
            EnterGame();
            PressBound(KeyCode.P);
            Assert.True(Find(UserList + "/PartyList").activeSelf);

            Click(UserList + "/PartyList/PartyBtCreate");
            // The create button sends 135 with no body checked.
            Expect(135);
            // ←135 asks the client to create the party itself
            Receive(Packet(135), () => Count(135) == 2);

            // The packet gives the room id and two members, each a name, a short, an int and three
            // flags; the room id is kept in UserConfig.
            Receive(Packet(136, "room-9", (sbyte)2,
                    "Maple", (short)30, 100, true, true, true,
                    "Bob", (short)20, 200, true, false, false),
                () => Rows(PartyOnline).Length == 2);
            Assert.Equal("room-9", UserConfig.RoomID);
            Transform me = Row(PartyOnline, "Maple").transform, bob = Row(PartyOnline, "Bob").transform;
            // The leader icon is shown by alpha 1 and hidden by alpha 0, not by being deactivated.
            Assert.Equal(1f, me.Find("LeaderIcon").GetComponent<Image>().color.a);
            Assert.Equal(0f, bob.Find("LeaderIcon").GetComponent<Image>().color.a);
            Assert.Equal("魔法师", TextOf(bob, "JobName"));
            Assert.Equal(0.5f, bob.Find("PlayerName").GetComponent<Text>().color.a); // not in my map

            PointerDown(bob.gameObject);
            Click(UserList + "/PartyList/PartyBtKick");
            // Kick and change of leader send the member's name, not a uid as the guild buttons do.
            Assert.Equal("Bob", Expect(140).Body().ReadUTF());
            Click(UserList + "/PartyList/PartyBtChangeBoss");
            Assert.Equal("Bob", Expect(287).Body().ReadUTF());
            Click(UserList + "/PartyList/PartyBtWhisper");
            Assert.Equal(2, ChatType.chatTypeId);
            // Party whisper sets ChatType.whisperPlayerName, while the guild test checks the chat
            // input's text instead.
            Assert.Equal("Bob", ChatType.whisperPlayerName);
            Click(UserList + "/PartyList/PartyBtInvite");
            AnswerInput("Dan");
            Assert.Equal("Dan", Expect(138).Body().ReadUTF());
            Click(UserList + "/PartyList/PartyBtWithdraw");
            // Withdrawing from a party needs no confirm, unlike the guild.
            Expect(137);
        }

        [Fact]
        public void PartyKickNeedsASelectedMemberAndInvitesAreAnswered()
        {
            EnterGame();
            PressBound(KeyCode.P);
            Click(UserList + "/PartyList/PartyBtKick");
            Assert.Equal("请先选择组员", AlertText("AlertBlueOK"));
            Press("AlertBlueOK", "BtOk");
            Click(UserList + "/PartyList/PartyBtChangeBoss");
            // This second alert is not closed; only the request counts matter after it.
            Assert.Equal("请先选择组员", AlertText("AlertBlueOK"));
            Settle();
            Assert.Equal(0, Count(140) + Count(287));

            Receive(Packet(138, "Zed"), () => AlertText("AlertBlueConfirm") == "[Zed] 邀请您组队");
            Press("AlertBlueConfirm", "BtYes");
            // Accepting a party invite sends the inviter's name back with 139.
            Assert.Equal("Zed", Expect(139).Body().ReadUTF());
        }

        // ---- 27. friends and user-list tabs ----

        [Fact]
        public void FriendListShowsWhoIsOnlineAndItsButtonsAskTheServer()
        {
            EnterGame();
            PressBound(KeyCode.B);
            // Opening the friend tab requests the friend list.
            Expect(163);
            Receive(Packet(163, (short)2, "3001", "Ann", true, (sbyte)1, "3002", "Ben", false, (sbyte)0),
                () => Rows(FriendOnline).Length == 1);
            Assert.Equal(new[] { "Ben" }, Rows(FriendOffline));
            Transform ann = Row(FriendOnline, "Ann").transform;
            Assert.Equal("频道-1", TextOf(ann, "ChannelId"));
            Assert.Equal(1f, ann.Find("PlayerName").GetComponent<Text>().color.a); // my channel (0) is its channel 1

            // Ben's 164 with channel 2 moves him online.
            Receive(Packet(164, "Ben", (sbyte)2), () => Rows(FriendOnline).Length == 2);
            Transform ben = Row(FriendOnline, "Ben").transform;
            Assert.Equal("频道-2", TextOf(ben, "ChannelId"));
            Assert.Equal(0.5f, ben.Find("PlayerName").GetComponent<Text>().color.a); // another channel
            Receive(Packet(165, "Ann"), () => Rows(FriendOffline).SequenceEqual(new[] { "Ann" }));
            // This reads the row captured while Ann was online, so that row object must still
            // exist after she goes offline, with its channel text cleared.
            Assert.Equal("", TextOf(ann, "ChannelId"));

            Click(UserList + "/FriendList/FriendBtAdd");
            AnswerInput("Cid");
            Assert.Equal("Cid", Expect(161).Body().ReadUTF());
            PointerDown(ben.gameObject);
            Click(UserList + "/FriendList/FriendBtParty");
            Assert.Equal("Ben", Expect(138).Body().ReadUTF());
            Click(UserList + "/FriendList/FriendBtWhisper");
            Assert.Equal("Ben", ChatType.t.text);
            Click(UserList + "/FriendList/FriendBtDelete");
            Assert.Equal("确定删除好友 Ben 吗?", AlertText("AlertBlueConfirm"));
            Press("AlertBlueConfirm", "BtYes");
            // Deleting confirms by name but sends the friend's uid, 3002.
            Assert.Equal("3002", Expect(166).Body().ReadUTF());

            // someone asks to be my friend
            Receive(Packet(161, "Dora"), () => AlertText("AlertBlueConfirm") == "[Dora] 想加您为好友");
            Press("AlertBlueConfirm", "BtYes");
            // Accepting a friend request sends the asker's name with 162.
            Assert.Equal("Dora", Expect(162).Body().ReadUTF());
        }

        [Fact]
        public void UserListTabsSwitchListsAndReloadOnlyFriendsAndGuild()
        {
            EnterGame();
            PressBound(KeyCode.B);
            // Opening the user list requests both the friend and the guild list.
            Expect(163);
            Expect(288);
            EngineLoop.Run(2);

            PointerDown(Find(UserList + "/Tab/Party"));
            Assert.True(Find(UserList + "/PartyList").activeSelf);
            Assert.Null(GameObject.Find(UserList + "/FriendList"));
            Assert.True(Find(UserList + "/Tab/Party/Selected").activeSelf);
            Assert.Null(GameObject.Find(UserList + "/Tab/Friend/Selected"));

            // the selected tab ignores clicks; the friend tab asks for the list again
            PointerDown(Find(UserList + "/Tab/Party"));
            PointerDown(Find(UserList + "/Tab/Friend"));
            Expect(163);
            Assert.True(Find(UserList + "/FriendList").activeSelf);
            Settle();
            // Only the Friend tab asked again: two friend requests, while the guild list was
            // requested once.
            Assert.Equal(2, Count(163));
            Assert.Equal(1, Count(288));

            // the friend buttons need a selected friend
            Click(UserList + "/FriendList/FriendBtDelete");
            Assert.Equal("请先选择好友", AlertText("AlertBlueOK"));
            Press("AlertBlueOK", "BtOk");
            Click(UserList + "/FriendList/FriendBtParty");
            // Delete and party invite show different texts when no friend is selected.
            Assert.Equal("请先选择一个好友", AlertText("AlertBlueOK"));
            Settle();
            // Neither button sent a request without a selected friend.
            Assert.Equal(0, Count(166) + Count(138));
        }
    }
}
