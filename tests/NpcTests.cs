using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using HotFix_Project;
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using NpcHandler = HotFix_Project.NpcHandler;

namespace Tests
{
    /// <summary>
    /// What entering a map leaves for the NPC, shop, trunk and teleport jobs: the resources, the channel, the map's NPC layer
    /// and UI canvas (quest log, minimap), the map loader, and my character (uid 1, level 10, 10 000 meso).
    /// </summary>
    public abstract class InMapTest : GameTest
    {
        /// <summary>
        /// Maya's id is read straight from the NPC data, so these tests depend on the bundled
        /// String/Npc and quest data for this id.
        /// </summary>
        public const int Maya = 1012101;          // quests 1000, 1001; speaks
        protected CharacterBean me;

        protected InMapTest()
        {
            LoadResources();
            // Each layout line is a node path, optionally followed by a component and its field
            // values. The character's uid=1 has to match the SelectedCharacterUid set below, or
            // the tests would treat a stranger as me.
            LayoutLoader.Parse(@"
UICanvas | Canvas
UICanvas/CharUI
UICanvas/CharUI/QuestPanel
UICanvas/CharUI/QuestPanel/QuestName | Text
UICanvas/CharUI/QuestPanel/QuestLimit | Text
UICanvas/CharUI/QuestPanel/CanStartScrollView | ScrollRect content=@UICanvas/CharUI/QuestPanel/CanStartScrollView/Viewport/Content
UICanvas/CharUI/QuestPanel/CanStartScrollView/Viewport/Content
UICanvas/CharUI/QuestPanel/StartingScrollView | ScrollRect content=@UICanvas/CharUI/QuestPanel/StartingScrollView/Viewport/Content
UICanvas/CharUI/QuestPanel/StartingScrollView/Viewport/Content
UICanvas/CharUI/QuestPanel/EndedScrollView | ScrollRect content=@UICanvas/CharUI/QuestPanel/EndedScrollView/Viewport/Content
UICanvas/CharUI/QuestPanel/EndedScrollView/Viewport/Content
UICanvas/CharUI/MiniMapPanel/MapMask/MiniMapImage | Image
GameCanvas | Canvas
GameCanvas/GamePanel/layer_7/npc
GameCanvas/GamePanel/layer_7/myPlayer/1 | PeltaRen.CharacterBean uid=1 characterName=Tester level=10 meso=10000
GameCanvas/GamePanel/layer_7/myPlayer/1/ActionOffset
", "in map", true);
            // The quest panel's scroll views and texts come from the layout above, so the
            // component is attached after they exist.
            GameObject.Find("UICanvas/CharUI/QuestPanel").AddComponent<QuestPanel>();
            new MapLoader(100000000);
            MapLoader.isHaveMiniMap = true;
            // Scale 0.1 turns the NPC that SpawnNpc places at 100, 50 into the minimap dot
            // asserted at (10, -5).
            MapLoader.miniMapScaleX = MapLoader.miniMapScaleY = 0.1f;
            GlobalCache.SelectedCharacterUid = "1";
            // These are statics shared by every test, so quest states and an open NPC from an
            // earlier test are cleared here. While openedNpcId is nonzero, a press on an NPC is
            // refused.
            GlobalCache.AllQuestState.Clear();
            NpcHandler.openedNpcId = 0;
            ItemMaxSlotBean.equipMaxSlot = ItemMaxSlotBean.consumeMaxSlot = ItemMaxSlotBean.installMaxSlot = ItemMaxSlotBean.etcMaxSlot = 24;
            me = GameObject.Find("myPlayer/1").GetComponent<CharacterBean>();
            me.characterStatsBean.hp = 50;
            // The channel connects last, after the map, the character and the statics are in
            // place.
            ConnectChannel();
        }

        public override void Dispose()
        {
            // isHaveMiniMap is static and was switched on in the constructor, so it is reset here
            // to keep the minimap out of later tests.
            MapLoader.isHaveMiniMap = false;
            base.Dispose();
        }

        /// <summary>Waits until every request sent so far has arrived: a marker request goes last on the same socket.</summary>
        protected void Settle()
        {
            // Command 30000 must be one that no real request uses, or Expect could match the wrong
            // request.
            var marker = new DataOutputStream();
            marker.WriteShort(30000);
            HotFix_Project.WebSocketChannelClient.Send(marker.ToByteArray());
            // Requests on one socket arrive in order. Once the marker has arrived, nothing sent
            // before it is still on the way, so "was never sent" checks can be trusted.
            Expect(30000);
        }

        /// <summary>A press and release, as the event system hands them to IPointerDownHandler / IPointerUpHandler.</summary>
        internal static void Press(GameObject go)
        {
            var data = new PointerEventData(EventSystem.current);
            // Only the down event must find a handler. The up event's result is ignored because a
            // control may react to the press alone.
            Assert.True(ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler), "nothing handles a press on " + go.name);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
        }

        /// <summary>The n-th int of a request's body.</summary>
        protected static int IntAt(GameServer.Request request, int n)
        {
            DataInputStream body = request.Body();
            // This skips n ints, so the body must start with at least n + 1 ints. For example,
            // IntAt(r, 1) of →90 (npc, quest, state) gives the quest id.
            for (int i = 0; i < n; i++)
            {
                body.ReadInt();
            }
            return body.ReadInt();
        }

        internal static void Click(string path) => GameObject.Find(path).GetComponent<Button>().onClick.Invoke();

        /// <summary>←182 puts an NPC in the map; my character stands on it.</summary>
        protected GameObject SpawnNpc(int id, int index = 1)
        {
            Receive(Packet(182, index, id, (short)100, (short)0, (short)0, (short)50, (short)0, (short)200, false),
                () => GameObject.Find("GameCanvas/GamePanel/layer_7/npc/" + id) != null);
            GameObject npc = GameObject.Find("GameCanvas/GamePanel/layer_7/npc/" + id);
            // Standing on the NPC keeps presses within reach; the distance test moves 600 away to
            // be refused.
            me.transform.position = npc.transform.position;
            return npc;
        }

        /// <summary>The open NPC talk box (null when none).</summary>
        protected static GameObject TalkBox => GameObject.FindGameObjectsWithTag("NpcTalkBox").FirstOrDefault();

        /// <summary>The box's buttons left under "b" (by name) once the box shows.</summary>
        protected static string[] TalkButtons()
        {
            Assert.True(RunUntil(() => TalkBox != null, 100), "no talk box");
            Transform b = TalkBox.transform.Find("b");
            // Names come back in child order, so [0] is the first button the box shows.
            return Enumerable.Range(0, b.childCount).Select(i => b.GetChild(i).name).ToArray();
        }

        /// <summary>Presses a button of the open talk box (BtOK, BtNext, BtQYes, ...).</summary>
        protected static void PressTalkButton(string name) => Press(TalkBox.transform.Find($"b/UtilDlgEx.{name}.normal.0").gameObject);

        /// <summary>The plain text shown under a node (its Text pieces in order, colour tags removed).</summary>
        protected static string Shown(Transform node) =>
            Regex.Replace(string.Concat(node.GetComponentsInChildren<Text>().Select(t => t.text)), "</?color[^>]*>", "");

        protected static string TalkText() => Shown(TalkBox.transform.Find("Msg"));

        /// <summary>The text of the last alert of that kind, then presses its button.</summary>
        internal static string Alert(string kind, string button = null)
        {
            Assert.True(RunUntil(() => GameObject.Find("UICanvas/" + kind) != null, 100), "no " + kind);
            Transform alert = GameObject.Find("UICanvas/" + kind).transform;
            // The text is read before the button is pressed, because pressing may close the alert.
            string text = alert.Find("Text").GetComponent<Text>().text;
            if (button != null)
            {
                alert.Find(button).GetComponent<Button>().onClick.Invoke();
            }
            return text;
        }
    }

    public class NpcTests : InMapTest
    {
        [Fact]
        public void NpcAppearsWithNameSpeechAndQuestMark()
        {
            GameObject npc = SpawnNpc(Maya);

            Assert.Equal("玛亚", npc.transform.Find("NpcName/Text").GetComponent<Text>().text);
            Image body = npc.GetComponentInChildren<PeltaRen.NpcAnimateEvent>().GetComponent<Image>();
            Assert.True(RunUntil(() => body.sprite != null, 10));
            Assert.Equal("/Npc/1012101/stand.0.png", body.sprite.name);
            RectTransform dot = (RectTransform)GameObject.Find("MiniMapPanel/MapMask/MiniMapImage").transform.Find(Maya.ToString());
            Assert.Equal(new Vector2(10, -5), dot.anchoredPosition);
            Assert.Equal("/Map/MapHelper/minimap.npc.png", dot.GetComponent<Image>().sprite.name);

            // quest 1000 can be started here: a bulb over the NPC; now and then it speaks a line of String/Npc
            Assert.True(RunUntil(() => npc.transform.Find("QuestBulb") != null));
            Assert.True(RunUntil(() => GameObject.Find("layer_7/npc/NpcChat") != null));
            Assert.Equal("玛亚: 最近身体不太好...", Shown(GameObject.Find("layer_7/npc/NpcChat").transform));

            // a press asks for the quest talk: →90 npc, quest, state
            Press(npc);
            DataInputStream open = Expect(90).Body();
            // C# evaluates tuple elements left to right, so the three reads happen in wire order.
            Assert.Equal((Maya, 1000, (sbyte)0), (open.ReadInt(), open.ReadInt(), open.ReadSByte()));

            // ←347 takes it off the map
            Receive(Packet(347, Maya), () => GameObject.Find("layer_7/npc/" + Maya) == null);
        }

        [Fact]
        public void AStringFileLargerThanOneReadOfItsZipEntryIsReadWhole()
        {
            // the game's String/Npc names thousands of NPCs: a patch holding such a file, Maya at its end
            string xml;
            using (var zip = ZipFile.OpenRead(Path.Combine(EngineLoop.DataRoot, "StreamingAssets/wzXml/xml.zip")))
            using (var reader = new StreamReader(zip.GetEntry("String/Npc.img.xml").Open()))
            {
                xml = reader.ReadToEnd();
            }
            // Five thousand extra entries are enough to push Maya's entry beyond the first read of
            // the zip entry.
            string others = string.Concat(Enumerable.Range(0, 5000).Select(i => $"<imgdir name=\"{9000000 + i}\"><string name=\"name\" value=\"npc{i}\"/></imgdir>"));
            string patch = Path.Combine(persistent, "xmlPatch_cn.zip");
            // ZipFile.Open in Create mode fails if the folder does not exist.
            Directory.CreateDirectory(persistent);
            using (var zip = ZipFile.Open(patch, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("String/Npc.img.xml").Open()))
            {
                // The filler goes right after the opening imgdir, so every original entry, Maya's
                // included, comes after it.
                writer.Write(xml.Replace("<imgdir name=\"Npc.img\">", "<imgdir name=\"Npc.img\">" + others));
            }
            GyResourceManager.LoadZipArchive(patch);

            GameObject npc = SpawnNpc(Maya);
            // If only the first read of the entry were parsed, the name would never be found and
            // this would time out.
            Assert.True(RunUntil(() => npc.transform.Find("NpcName/Text").GetComponent<Text>().text == "玛亚", 10));
        }

        [Fact]
        public void QuestMarksFollowTheQuestState()
        {
            GameObject npc = SpawnNpc(Maya);
            Assert.True(RunUntil(() => npc.transform.Find("QuestBulb") != null));

            // ←89: quest 1000 started, 1 of 3 mobs killed -> open book
            Receive(QuestList(1000, 1, 1), () => npc.transform.Find("QuestOpenedBook") != null);
            // The open book replaces the bulb; the two marks never show together.
            Assert.Null(npc.transform.Find("QuestBulb"));

            // all killed -> closed book, and a press asks to end it
            Receive(QuestList(1000, 1, 3), () => npc.transform.Find("QuestClosedBook") != null);
            Press(npc);
            DataInputStream end = Expect(90).Body();
            Assert.Equal((Maya, 1000, (sbyte)1), (end.ReadInt(), end.ReadInt(), end.ReadSByte()));

            // the talk ends (←188); 1000 done -> quest 1001 (needs 1000 done) can start
            Receive(Packet(188), () => NpcHandler.openedNpcId == 0);
            Receive(QuestList(1000, 2, 3), () => npc.transform.Find("QuestBulb") != null);
            Press(npc);
            // Field 1 of →90 is the quest id, so the press now asks for 1001 instead of the
            // finished 1000.
            Assert.Equal(1001, IntAt(Expect(90), 1));
        }

        /// <summary>←89 with one quest: npc, id, state, a kill requirement of 3 mushrooms, no items.</summary>
        private static DataOutputStream QuestList(int questId, sbyte state, short killed) =>
            Packet(89, 1, Maya, questId, state, 1, 120100, killed, (short)3, 0);

        [Fact]
        public void TalkChoiceSendsTheChosenButton()
        {
            Receive(Packet(87, Maya, "你想去哪里?\r\n#L0##b射手村#k#l\r\n#L1#魔法密林#l"), () => TalkBox != null);
            Assert.Equal(new[] { "UtilDlgEx.BtNext.normal.0", "UtilDlgEx.BtClose.normal.0" }, TalkButtons());
            Assert.Equal("玛亚", TalkBox.transform.Find("NpcName").GetComponent<Text>().text);
            Assert.Equal(Maya, TalkBox.transform.Find("Npc").GetComponentInChildren<PeltaRen.Npc>().id);
            Assert.StartsWith("你想去哪里?", TalkText());

            TextButton[] choices = TalkBox.GetComponentsInChildren<TextButton>();
            // The button ids come from the #L numbers of the text, kept as strings.
            Assert.Equal(new[] { "0", "1" }, choices.Select(c => (string)c.buttonId));
            Assert.Equal("<color=blue>魔法密林</color>", choices[1].GetComponent<Text>().text);

            // choosing answers →86 (1 = a button, its id) and closes the box
            Press(choices[1].gameObject);
            DataInputStream more = Expect(86).Body();
            // The chosen id goes back as text, not as an int.
            Assert.Equal(((sbyte)1, "1"), (more.ReadSByte(), more.ReadUTF()));
            Assert.True(RunUntil(() => TalkBox == null, 5));
        }

        /// <summary>In the game: the quest log of CharUI, opened from the short menu.</summary>
        public class QuestLog : InGameTest
        {
            [Fact]
            public void QuestLogListsQuestsAndGivesUpAStartedOne()
            {
                EnterGame();
                ItemsTest.OpenFromShortMenu("BtQuest.normal.0");
                GameObject giveUp = GameObject.Find("QuestPanel/GiveUp");
                // selectedQuestId is static; it is reset so GiveUp sees no quest chosen and shows
                // the hint.
                QuestItem.selectedQuestId = 0;
                NpcTests.Press(giveUp);
                Assert.Equal("请先选择进行中的任务", Alert("AlertBlueOK", "BtOk"));

                // ←89: 1000 started, 1001 not yet
                Receive(QuestList(1000, 1, 1), () => Shown(GameObject.Find("CanStartScrollView/Viewport/Content").transform) == "玛亚的谢礼");
                NpcTests.Press(GameObject.Find("QuestPanel/Tab/Starting"));
                // One step lets the tab switch fill the started list before it is read.
                EngineLoop.Step();
                Transform started = GameObject.Find("StartingScrollView/Viewport/Content").transform;
                Assert.Equal("玛亚的药", Shown(started));

                // a row shows its quest on the right; giving it up asks first: →95 quest
                NpcTests.Press(started.GetChild(0).gameObject);
                Assert.Equal("帮玛亚找到治病的药.", GameObject.Find("QuestPanel/QuestLimit").GetComponent<Text>().text);
                NpcTests.Press(giveUp);
                Assert.Equal("真要放弃任务吗?", Alert("AlertBlueConfirm", "BtYes"));
                Assert.Equal(1000, Expect(95).Body().ReadInt());

                // ←95: done, and the list is asked again
                Receive(Packet(95), () => GameObject.Find("UICanvas/AlertBlueOK") != null);
                Assert.Equal("放弃任务成功", Alert("AlertBlueOK"));
                // After a successful give-up, the quest list is requested again.
                Expect(89);
            }
        }

        [Fact]
        public void TalkBoxesFromWzPagesAndTheirButtons()
        {
            // ←83: the NPC's String/Npc lines as pages: first with Next, the last with OK
            Receive(Packet(83, Maya), () => TalkBox != null);
            Assert.Equal("UtilDlgEx.BtNext.normal.0", TalkButtons()[0]);
            Assert.Equal("玛亚: 最近身体不太好...", TalkText());
            PressTalkButton("BtNext");
            Assert.True(RunUntil(() => TalkBox != null && TalkButtons()[0] == "UtilDlgEx.BtOK.normal.0", 10));
            Assert.Equal("听说蘑菇可以治病.", TalkText());

            // ←88 Next/Prev: Prev answers →86 with 2 (back)
            Receive(Packet(88, Maya, "第二页"), () => TalkBox != null && TalkText() == "第二页");
            PressTalkButton("BtPrev");
            Assert.Equal((sbyte)2, Expect(86).Body().ReadSByte());

            // closing ends the talk: shop, NPC and trunk close requests
            Receive(Packet(84, Maya, "再见"), () => TalkBox != null && TalkText() == "再见");
            // The box from ←84 does not set this here, so it is set by hand to show that closing
            // clears it.
            NpcHandler.openedNpcId = Maya;
            PressTalkButton("BtClose");
            Expect(343);
            Expect(188);
            Expect(344);
            Assert.Equal(0, (int)NpcHandler.openedNpcId);
            Assert.True(RunUntil(() => TalkBox == null, 5));
        }

        [Fact]
        public void NumberBoxTakesOnlyNumbers()
        {
            Receive(Packet(231, Maya, "要买几个?"), () => TalkBox != null);
            InputField input = TalkBox.transform.Find("InputField").GetComponent<InputField>();
            input.text = "十个";
            PressTalkButton("BtOK");
            Assert.Equal("只能是数字", Alert("AlertBlueOK", "BtOk"));
            // The marker proves no →86 was still on its way after the rejected input.
            Settle();
            Assert.DoesNotContain(server.Received, r => r.Command == 86);

            // Surrounding spaces are accepted and trimmed: " 12 " is sent as "12".
            input.text = " 12 ";
            PressTalkButton("BtOK");
            DataInputStream more = Expect(86).Body();
            Assert.Equal(((sbyte)1, "12"), (more.ReadSByte(), more.ReadUTF()));
        }

        [Fact]
        public void QuestStartsThroughItsTalkPages()
        {
            SpawnNpc(Maya);

            // ←91 state 0: Say pages, the last one asks to accept
            Receive(Packet(91, Maya, 1000, (sbyte)0), () => TalkBox != null);
            Assert.Equal("你好, 我是玛亚. 我最近身体不太好...", TalkText());
            PressTalkButton("BtNext");
            Assert.True(RunUntil(() => TalkBox != null && TalkButtons()[0] == "UtilDlgEx.BtQYes.normal.0", 10));
            Assert.Equal("你能帮我找3个蘑菇吗?", TalkText());
            PressTalkButton("BtQYes");
            DataInputStream start = Expect(93).Body();
            // Accepting answers →93 with the same npc, quest and state that opened the talk.
            Assert.Equal((Maya, 1000, (sbyte)0), (start.ReadInt(), start.ReadInt(), start.ReadSByte()));
            Assert.True(RunUntil(() => TalkBox != null && TalkText() == "谢谢你! 我等你回来.", 10));

            // ←93: the quest began: a red notice, and the quest list is asked again (→89)
            Receive(Packet(93, 1000), () => GameObject.Find("UICanvas/AlertRedTips") != null);
            Assert.Equal("开始任务\n玛亚的药", GameObject.Find("UICanvas/AlertRedTips").GetComponent<Text>().text);
            Expect(89);
        }

        [Fact]
        public void QuestEndsAndTheNextOneIsAsked()
        {
            SpawnNpc(Maya);

            // ←91 state 1: the end page; OK ends it (→94)
            Receive(Packet(91, Maya, 1000, (sbyte)1), () => TalkBox != null);
            Assert.Equal("你找到蘑菇了! 我好多了.", TalkText());
            PressTalkButton("BtOK");
            DataInputStream end = Expect(94).Body();
            Assert.Equal((Maya, 1000, (sbyte)1), (end.ReadInt(), end.ReadInt(), end.ReadSByte()));

            // ←94: the day's quest record (→364), a notice, and the next quest of Act.img is opened (→90 1001)
            Receive(Packet(94, Maya, 1000), () => server.Received.Exists(r => r.Command == 90));
            Expect(364);
            DataInputStream next = Expect(90).Body();
            Assert.Equal((Maya, 1001, (sbyte)0), (next.ReadInt(), next.ReadInt(), next.ReadSByte()));
            Assert.Equal("任务完成\n玛亚的药", GameObject.Find("UICanvas/AlertRedTips").GetComponent<Text>().text);

            // a quest with no end pages ends at once
            Receive(Packet(91, Maya, 1001, (sbyte)1), () => server.Received.Exists(r => r.Command == 94 && IntAt(r, 1) == 1001));
        }

        [Fact]
        public void QuestDeclinedOrUnknown()
        {
            SpawnNpc(Maya);
            Receive(Packet(91, Maya, 1000, (sbyte)0), () => TalkBox != null);
            PressTalkButton("BtNext");
            Assert.True(RunUntil(() => TalkBox != null && TalkButtons()[0] == "UtilDlgEx.BtQYes.normal.0", 10));
            PressTalkButton("BtQNo");
            Assert.True(RunUntil(() => TalkBox != null && TalkText() == "那好吧...", 10));

            // 4242 is an id absent from the quest data.
            Receive(Packet(91, Maya, 4242, (sbyte)0), () => GameObject.Find("UICanvas/AlertBlueOK") != null);
            Assert.Equal("没有这个任务: 4242", Alert("AlertBlueOK"));
            Settle();
            // An unknown quest must never lead to a start request.
            Assert.DoesNotContain(server.Received, r => r.Command == 93);
        }

        [Fact]
        public void PressOnAnNpcNeedsItFreeAndNear()
        {
            GameObject npc = SpawnNpc(1012009, 2);
            // One step lets the NPC's components finish setting up before it is pressed.
            EngineLoop.Step();

            // no quest here: →72
            Press(npc);
            Assert.Equal(1012009, Expect(72).Body().ReadInt());
            Assert.Equal(1012009, (int)NpcHandler.openedNpcId);

            // while a talk is open, a press is refused
            Press(npc);
            Settle();
            // Only the first press asked the server; the second was dropped while openedNpcId was
            // set.
            Assert.Single(server.Received, r => r.Command == 72);

            // ←188: the server ended the talk; too far: the NPC says so, nothing is asked
            Receive(Packet(188), () => NpcHandler.openedNpcId == 0);
            // 600 to the side is out of reach; the NPC answers locally and sends nothing.
            me.transform.position = npc.transform.position + new Vector3(600, 0, 0);
            Press(npc);
            Assert.True(RunUntil(() => TalkBox != null, 10));
            Assert.Equal("离我近一点, 你说什么我听不见.", TalkText());
            Settle();
            Assert.Single(server.Received, r => r.Command == 72);
        }

    }

    public class QuickNpcTests : InGameTest
    {
        [Fact]
        public void QuickNpcButtonOpensTheHelper()
        {
            EnterGame();
            Button button = GameObject.Find("UICanvas/CharUI/BottomStat/Right/BtOpenQuickNpc").GetComponent<Button>();
            button.onClick.Invoke();
            Expect(343);
            Assert.Equal(9900004, Expect(72).Body().ReadInt());
            // The button turns itself off after a click and comes back on its own, which limits
            // repeated requests.
            Assert.False(button.interactable);
            Assert.True(RunUntil(() => button.interactable, 200));
        }
    }
}
