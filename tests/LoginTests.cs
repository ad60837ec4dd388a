/*
 * Drives the login scene end to end against one GameServer on LoginPort. OpenLogin loads
 * resources, keeps an "Init" object across the scene load to hold the socket clients, answers
 * command 12 itself and commands 4, 7 and 268 from ServerReplies.txt, then opens the login socket.
 * The pages sit at camera heights 0 (login), 600 (channels), 1200 (characters) and 1800 (new
 * character), so LogIn, PickChannel and the tests wait with RunUntil for the camera to reach each
 * one. Replies are built with DataOutputStream in the field order the client reads, and requests
 * are read back through Expect or server.Received and Body(). ChannelChange runs the same way
 * inside the game through InGameTest.
 */
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The login scene as the boot leaves it (resources read, the kept "Init", the login connection), with one server
    /// stand-in for both sockets: it answers the login (←12 naming itself as channel 0 and 1) and the channel
    /// requests of these pages (→4, →7, →268) from the shipped reply script; the enter request (→12) gets no answer here.
    /// </summary>
    public class LoginTests : LoginSceneTest
    {
        /// <summary>
        /// Prefix for children of the login panel, joined to a child name for Find and
        /// GameObject.Find.
        /// </summary>
        private const string UIPanel = "UICanvas/UIPanel/";

        private void OpenLogin()
        {
            // Resources must be read before LoginScene loads; the "Init" object is marked
            // DontDestroyOnLoad so it survives LoadScene and can carry the socket client
            // components the tests look up later.
            LoadResources();
            Object.DontDestroyOnLoad(new GameObject("Init"));
            server = new GameServer.GameServer(LoginPort);
            var script = ReplyScript.Load(Path.Combine(DataRoot, "Settings/ServerReplies.txt"));
            // The login socket and the channel socket both reach this one server, so Path
            // separates them: "/login" gets the account reply, while any other path, such as the
            // "/channel" enter request, gets an empty reply list.
            server.On(12, r => r.Path == "/login" ? new[] { LoginReply("account-7") } : new byte[0][]);
            foreach (short command in new short[] { 4, 7, 268 })
            {
                server.On(command, script.Reply);
            }
            SceneManager.LoadScene("LoginScene");
            // A LoginAction only appears once the scene has built its login map; the login client
            // is added only after that.
            Assert.True(RunUntil(() => Object.FindObjectOfType<HotFix_Project.LoginAction>() != null), "the login map was not built");
            GameObject.Find("Init").AddComponent<PeltaRen.WebSocketLoginClient>();
            Assert.True(RunUntil(() => PeltaRen.WebSocketLoginClient.Ws != null && PeltaRen.WebSocketLoginClient.Ws.IsOpen), "the login socket did not open");
        }

        /// <summary>
        /// With no port given, both channels point back at LoginPort, so picking a channel connects
        /// to this same server.
        /// </summary>
        private static byte[] LoginReply(string accountUid) => LoginReply(accountUid, LoginPort);

        /// <summary>
        /// Layout: short 12, UTF account uid, short 0, short channel count 2, then for each channel
        /// a short index, UTF host and int port. This yields entries 0 and 1, which is why
        /// ChannelPanel/1 exists and ChannelPanel/2 does not.
        /// </summary>
        private static byte[] LoginReply(string accountUid, int channelPort)
        {
            var dos = new DataOutputStream();
            dos.WriteShort(12);
            dos.WriteUTF(accountUid);
            dos.WriteShort(0);
            dos.WriteShort(2);
            for (short channel = 0; channel < 2; channel++)
            {
                dos.WriteShort(channel);
                dos.WriteUTF("127.0.0.1");
                dos.WriteInt(channelPort);
            }
            return dos.ToByteArray();
        }

        // a click: pointer down, then up
        private static void Press(GameObject go)
        {
            // Each handler gets a fresh PointerEventData on the current EventSystem, so a button
            // that reacts on release also sees a press first.
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
        }

        private static void Press(string path) => Press(GameObject.Find(path));

        // a sprite-swap button by the name before its state ("Login.Title.BtLogin" for "Login.Title.BtLogin.normal.0")
        private static void PressButton(string name)
        {
            // The trailing "." stops a name from matching a longer button name that shares its
            // start; First throws if no ButtonEffect under UIPanel matches.
            Press(GameObject.Find("UICanvas/UIPanel").GetComponentsInChildren<PeltaRen.ButtonEffect>().First(b => b.name.StartsWith(name + ".")).gameObject);
        }

        /// <summary>
        /// Exact float comparison, so it only holds once the camera has settled exactly on the
        /// page's height.
        /// </summary>
        private static bool CameraAt(float y) => Camera.main.transform.position.y == y;

        private void LogIn()
        {
            Find<InputField>(UIPanel + "Account").text = "maple";
            Find<InputField>(UIPanel + "Password").text = "secret";
            PressButton("Login.Title.BtLogin");
            // 600 is the channel page; a failed login leaves the camera at 0.
            Assert.True(RunUntil(() => CameraAt(600)), "the channel page was not shown");
        }

        private void PickChannel(int channel)
        {
            // Channels are named by their index under ChannelPanel; picking one must come before
            // BtGoworld, otherwise the "请先选择频道" alert is shown instead.
            Press(UIPanel + "ChannelPanel/" + channel + "/ChannelSingle");
            PressButton("Login.WorldSelect.BtGoworld");
            Assert.True(RunUntil(() => CameraAt(1200)), "the character page was not shown");
        }

        // character data as ←4/←11/←12 carry it, without equipment
        private static void WriteCharacter(DataOutputStream dos, string uid, short level)
        {
            // Field order: uid, short 1, name "Char"+uid, byte, level, int, three shorts, five
            // longs of 50, four shorts of 4, int 0, 20000, 30000, two floats for position and a
            // trailing short.
            dos.WriteUTF(uid);
            dos.WriteShort(1);
            dos.WriteUTF("Char" + uid);
            dos.WriteByte(0);
            dos.WriteShort(level);
            dos.WriteInt(0);
            for (int i = 0; i < 3; i++) dos.WriteShort(0);
            for (int i = 0; i < 5; i++) dos.WriteLong(50);
            for (int i = 0; i < 4; i++) dos.WriteShort(4);
            dos.WriteInt(0);
            dos.WriteInt(20000);
            dos.WriteInt(30000);
            dos.WriteFloat(0);
            dos.WriteFloat(0);
            dos.WriteShort(0);
        }

        /// <summary>
        /// Passwords are kept Base64-encoded over UTF-8 in the ini file; the login page shows them
        /// decoded.
        /// </summary>
        private static string Base64(string text) => System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// Characters are named by uid under otherPlayers; this returns null once one is removed,
        /// which the tests wait on.
        /// </summary>
        private static GameObject Character(string uid) => GameObject.Find("GameCanvas/GamePanel/layer_7/otherPlayers/" + uid);

        [Fact]
        public void LoginSendsTheSavedAccountAndShowsTheChannels()
        {
            // Written before OpenLogin so the login page reads these saved values as it opens.
            PeltaRen.IniFile.ReadOrWrite(ini =>
            {
                ini.WriteValue("Game", "account", "maple");
                ini.WriteValue("Game", "password", Base64("old"));
            });
            OpenLogin();
            Assert.Equal("maple", Find<InputField>(UIPanel + "Account").text);
            Assert.Equal("old", Find<InputField>(UIPanel + "Password").text);

            // the save button keeps what is typed
            Find<InputField>(UIPanel + "Password").text = "secret";
            PressButton("Login.Title.BtEmailSave");
            Assert.Equal("帐号已保存", AlertText("AlertBlueOK"));
            PeltaRen.IniFile.ReadOrWrite(ini => Assert.Equal(Base64("secret"), ini.ReadValue("Game", "password", "")));

            PressButton("Login.Title.BtLogin");
            Assert.True(RunUntil(() => CameraAt(600)), "the channel page was not shown");

            var body = Expect(12).Body();
            // The login request carries account, password and a third string that is empty here.
            Assert.Equal(new[] { "maple", "secret", "" }, new[] { body.ReadUTF(), body.ReadUTF(), body.ReadUTF() });
            Assert.Equal("account-7", PeltaRen.GlobalCache.AccountUid);
            Assert.True(GameObject.Find(UIPanel + "ChannelPanel/1").activeSelf);
            Assert.Null(GameObject.Find(UIPanel + "ChannelPanel/2"));
            // The channel port comes from LoginReply's default, LoginPort.
            Assert.Equal(LoginPort, Find<PeltaRen.ChannelInfo>(UIPanel + "ChannelPanel/1/ChannelSingle").port);
            // the login button is usable again
            Assert.NotNull(GameObject.Find(UIPanel + "Login.Title.BtLogin.normal.0"));
        }

        [Fact]
        public void ThePickedChannelConnectsAndListsTheCharacters()
        {
            OpenLogin();
            LogIn();
            PickChannel(1);

            // →4 carries the account uid that ←12 returned.
            Assert.Equal("account-7", Expect(4).Body().ReadUTF());
            Assert.Equal(1, HotFix_Project.WebSocketChannelClient.channelId);
            // These characters come from the reply script's answer to →4.
            Assert.Equal("Maple", Character("1001").GetComponent<PeltaRen.CharacterBean>().characterName);
            Assert.Equal(8, Character("1002").GetComponent<PeltaRen.CharacterBean>().level);
            Assert.Null(GameObject.Find("FrameCanvas/LoadingPanel"));
        }

        [Fact]
        public void SelectNewAndDeleteSendTheirRequests()
        {
            OpenLogin();
            LogIn();
            PickChannel(0);
            // The result is not asserted; a missing character fails later at the Press.
            RunUntil(() => Character("1002") != null);

            // select: the stat panel shows the character
            Press("GameCanvas/GamePanel/layer_7/otherPlayers/1002");
            Assert.Equal("1002", PeltaRen.GlobalCache.SelectedCharacterUid);
            Assert.Equal("8", Find<Text>(UIPanel + "CharSelectStatPanel/CharInfo/Level").text);

            // delete after the confirm: →268, ←269 removes it
            Find<Button>(UIPanel + "BtnLoginDelete").onClick.Invoke();
            Find<Button>("UICanvas/AlertConfirm/BtYes").onClick.Invoke();
            var delete = Expect(268).Body();
            // The delete request carries the account uid, then the character uid.
            Assert.Equal(new[] { "account-7", "1002" }, new[] { delete.ReadUTF(), delete.ReadUTF() });
            Assert.True(RunUntil(() => Character("1002") == null), "the character was not removed");
            Assert.Null(PeltaRen.GlobalCache.SelectedCharacterUid);

            // new: the new character page, →7 with the name and the rolled stats, ←11 adds it to the list
            PressButton("CharSelect.BtNew");
            Assert.True(RunUntil(() => CameraAt(1800)));
            Find<InputField>(UIPanel + "NewCharPanel/CharName").text = "Rose";
            string[] rolled = new[] { "Strength", "Dexterity", "Intelligence", "Luck" }.Select(s => Find<Text>(UIPanel + "NewCharPanel/Stats/" + s).text).ToArray();
            PressButton("NewChar.BtYes");
            var create = Expect(7).Body();
            Assert.Equal("Rose", create.ReadUTF());
            // After the name, →7 carries int 21000 and five further ints that are skipped, then
            // the four rolled stats as shorts, in the order Strength, Dexterity, Intelligence,
            // Luck.
            Assert.Equal(21000, create.ReadInt());
            for (int i = 0; i < 5; i++) create.ReadInt();
            Assert.Equal(rolled.Select(short.Parse), Enumerable.Range(0, 4).Select(i => create.ReadShort()));
            // However they are rolled, the four stats total 23.
            Assert.Equal(23, rolled.Sum(int.Parse));
            Assert.True(RunUntil(() => Character("Rose") != null && CameraAt(1200)), "the new character was not listed");
            Assert.Null(GameObject.Find(UIPanel + "NewCharPanel"));
        }

        [Fact]
        public void EnterGameSendsTheCharacterAndTheDataChecksums()
        {
            OpenLogin();
            LogIn();
            PickChannel(0);
            RunUntil(() => Character("1001") != null);
            Press("GameCanvas/GamePanel/layer_7/otherPlayers/1001");
            PressButton("CharSelect.BtSelect");

            // The enter request is sent asynchronously and gets no reply, so the test polls
            // Received for it.
            Assert.True(RunUntil(() => server.Received.Any(r => r.Command == 12 && r.Path == "/channel")), "no enter request");
            var enter = server.Received.Single(r => r.Command == 12 && r.Path == "/channel").Body();
            Assert.Equal("1001", enter.ReadUTF());
            Assert.Equal(HotFix_Project.GyResourceManager.XML_ZIP_MD5, enter.ReadUTF());
            Assert.Equal(HotFix_Project.GyResourceManager.XML_PATCH_ZIP_MD5, enter.ReadUTF());
            // An MD5 written as hex is 32 characters long.
            Assert.Equal(32, HotFix_Project.GyResourceManager.XML_ZIP_MD5.Length);
        }

        [Fact]
        public void CharactersArePagedThreeAtATime()
        {
            OpenLogin();
            LogIn();
            PickChannel(0);
            var list = new DataOutputStream();
            // ←4 here: short command 4, short count 4, then four characters with uids "1" to "4"
            // at level 10.
            list.WriteShort(4);
            list.WriteShort(4);
            foreach (string uid in new[] { "1", "2", "3", "4" })
            {
                WriteCharacter(list, uid, 10);
            }
            // The list is built in full, with four children, even though only one page is shown.
            Receive(list, () => GameObject.Find("GameCanvas/GamePanel/layer_7/otherPlayers").transform.childCount == 4);
            Assert.Equal(new[] { "1", "2", "3" }, Shown());

            Find<Button>(UIPanel + "CharSelectPage/CharSelect.pageR").onClick.Invoke();
            Assert.Equal(new[] { "4" }, Shown());
            // Pressing right on the last page keeps it where it is.
            Find<Button>(UIPanel + "CharSelectPage/CharSelect.pageR").onClick.Invoke();
            Assert.Equal(new[] { "4" }, Shown());
            Find<Button>(UIPanel + "CharSelectPage/CharSelect.pageL").onClick.Invoke();
            Assert.Equal(new[] { "1", "2", "3" }, Shown());

            // ←269 deletes the second: the fourth moves up into its place on this page
            Receive(Packet(269, "2"), () => Character("2") == null);
            Assert.Equal(new[] { "1", "3", "4" }, Shown());
            // Slots sit 150 apart starting at x 250, so "4" moves into the second slot at 400 once
            // "2" is gone.
            Assert.Equal(new[] { 250f, 400f, 550f }, Shown().Select(uid => ((RectTransform)Character(uid).transform).anchoredPosition.x));
        }

        private static string[] Shown()
        {
            // GetComponentsInChildren skips inactive objects, so only the current page's
            // characters appear, in hierarchy order.
            return GameObject.Find("GameCanvas/GamePanel/layer_7/otherPlayers").GetComponentsInChildren<PeltaRen.CharacterBean>().Select(c => (string)c.uid).ToArray();
        }

        [Fact]
        public void TheHomeButtonLeavesTheChannel()
        {
            OpenLogin();
            LogIn();
            PickChannel(0);
            RunUntil(() => Character("1001") != null);
            Press("GameCanvas/GamePanel/layer_7/otherPlayers/1001");

            // The home button is the first child of Common.frame.
            Press(GameObject.Find("FrameCanvas/Frame/Common.frame").transform.GetChild(0).gameObject);
            Assert.True(RunUntil(() => CameraAt(0)), "the first page was not shown");
            Assert.Null(PeltaRen.GlobalCache.SelectedCharacterUid);
            Assert.Null(GameObject.Find(UIPanel + "CharSelectStatPanel"));
            // Going home removes the channel client component and closes its socket.
            Assert.Null(GameObject.Find("Init").GetComponent<PeltaRen.WebSocketChannelClient>());
            Assert.True(RunUntil(() => !PeltaRen.WebSocketChannelClient.Ws.IsOpen));

            // On the first page the same button only shows an alert.
            Press(GameObject.Find("FrameCanvas/Frame/Common.frame").transform.GetChild(0).gameObject);
            Assert.Equal("已经是首页了", AlertText("AlertError"));
        }

        /// <summary>In the game: the game menu's channel entry opens the channel window.</summary>
        public class ChannelChange : InGameTest
        {
            [Fact]
            public void ChangingChannelReconnectsAndReentersTheMap()
            {
                EnterGame();
                const string CharUI = "UICanvas/CharUI/";
                // The menu must be opened before its channel entry can be found under it.
                LoginTests.Press(CharUI + "BottomStat/Right/BtMenu.normal.0");
                LoginTests.Press(CharUI + "BottomStat/Right/BtMenu.normal.0/Panel/Menus/GameMenu.BtChannel.normal.0");

                // Advances one frame before the channel window's buttons are looked up.
                EngineLoop.Step();
                // pick channel 1, change: →256 channel 1
                LoginTests.Press(CharUI + "ChannelChangePanel/bg/c/1");
                GameObject.Find(CharUI + "ChannelChangePanel/bg/s/BtChange").GetComponent<Button>().onClick.Invoke();
                // →256 carries only the chosen channel index as a short.
                Assert.Equal(1, Expect(256).Body().ReadShort());

                // ←256 names the new channel's server: the client connects there and re-enters with its character (→213)
                int nextPort = FreePort();
                // A second server on a free port stands for the new channel; using disposes it at
                // the end of the test.
                using var next = new GameServer.GameServer(nextPort);
                // ←256 layout: short channel, UTF host, int port. The client must connect to that
                // port and send →213 there.
                Receive(Packet(256, (short)1, "127.0.0.1", nextPort), () => next.Received.Exists(r => r.Command == 213));
                Assert.Equal(MyUid, next.Received.Find(r => r.Command == 213).Body().ReadUTF());
                Assert.Equal(1, HotFix_Project.WebSocketChannelClient.channelId);
                // The reconnect must leave exactly one channel client on Init.
                Assert.Single(GameObject.Find("Init").GetComponents<PeltaRen.WebSocketChannelClient>());
            }
        }

        [Fact]
        public void TheLoginPagesStopAtWhatIsMissing()
        {
            OpenLogin();

            // no account: nothing is sent
            PressButton("Login.Title.BtLogin");
            // With an empty account the alert is shown and no request goes out; the count of 12
            // below proves this.
            Assert.Equal("请输入帐号", AlertText("AlertError"));
            Find<Button>("UICanvas/AlertError/BtOk").onClick.Invoke();

            // a refused login (←8) shows the server's reason and gives the button back
            server.On(12, r => new[] { Packet8("密码错误") });
            Find<InputField>(UIPanel + "Account").text = "maple";
            Find<InputField>(UIPanel + "Password").text = "wrong";
            PressButton("Login.Title.BtLogin");
            Assert.True(RunUntil(() => AlertText("AlertError") == "密码错误"), "the refusal was not shown");
            Assert.NotNull(GameObject.Find(UIPanel + "Login.Title.BtLogin.normal.0"));
            Assert.True(CameraAt(0));
            // Only the refused login reached the server.
            Assert.Equal(1, server.Received.Count(r => r.Command == 12));
            Find<Button>("UICanvas/AlertError/BtOk").onClick.Invoke();

            // no channel picked; a channel whose server is down
            server.On(12, r => new[] { LoginReply("account-7", FreePort()) });
            PressButton("Login.Title.BtLogin");
            Assert.True(RunUntil(() => CameraAt(600)));
            PressButton("Login.WorldSelect.BtGoworld");
            Assert.Equal("请先选择频道", AlertText("AlertError"));
            // Without a picked channel, no channel client is created.
            Assert.Null(GameObject.Find("Init").GetComponent<PeltaRen.WebSocketChannelClient>());
            Find<Button>("UICanvas/AlertError/BtOk").onClick.Invoke();
            Press(UIPanel + "ChannelPanel/0/ChannelSingle");
            PressButton("Login.WorldSelect.BtGoworld");
            Assert.True(RunUntil(() => AlertText("AlertError") == "频道服务器连接失败"), "the failed connection was not shown");
            Assert.Null(GameObject.Find("FrameCanvas/LoadingPanel"));
            Assert.True(CameraAt(600));
            Find<Button>("UICanvas/AlertError/BtOk").onClick.Invoke();

            // no character picked
            server.On(12, r => new[] { LoginReply("account-7") });
            PressButton("Login.Title.BtLogin");
            // Waits until the channel list has been rebuilt from the new reply, with port
            // LoginPort again.
            Assert.True(RunUntil(() => Find<PeltaRen.ChannelInfo>(UIPanel + "ChannelPanel/0/ChannelSingle").port == LoginPort));
            PickChannel(0);
            // the failed attempt left nothing behind: one channel client, one →4
            Assert.Single(GameObject.Find("Init").GetComponents<PeltaRen.WebSocketChannelClient>());
            // The failed connection sent no →4 of its own.
            Assert.Equal(1, server.Received.Count(r => r.Command == 4));
            PressButton("CharSelect.BtSelect");
            Assert.Equal("请先选择角色", AlertText("AlertError"));
            Find<Button>("UICanvas/AlertError/BtOk").onClick.Invoke();
            Find<Button>(UIPanel + "BtnLoginDelete").onClick.Invoke();
            Assert.Equal("请选择一个角色", AlertText("AlertError"));
        }

        /// <summary>
        /// ←8 layout: short 8, then the reason as UTF, which the client shows in AlertError.
        /// </summary>
        private static byte[] Packet8(string reason)
        {
            var dos = new DataOutputStream();
            dos.WriteShort(8);
            dos.WriteUTF(reason);
            return dos.ToByteArray();
        }
    }
}
