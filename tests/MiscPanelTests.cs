/*
 * Drives panels outside the main inventory with fake server packets and simulated clicks, then
 * checks what each panel shows and which requests it sends back. Each test feeds a packet with
 * Receive and waits on a condition. It advances timers with EngineLoop.Run or Step and reads
 * outgoing requests in order with Expect. The outer class works on the item panel it inherits from
 * ItemsTest. The nested InGame class enters a built map through InGameTest, so its panels hang
 * under CharUI. Blue OK alerts are closed by invoking their button before the next action, and
 * every test in the outer class ends with AssertNoErrors.
 */
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MiscPanelTests : ItemsTest
    {
        /// <summary>The inventory with a cash tool in cash box 2 and the sword in equip box 2, then the tool double-clicked.</summary>
        private GameObject OpenTool(int toolId, string panel)
        {
            Enter(ItemsPanel);
            // The sword and the tool both sit in slot 2 of their own tabs, so Icon(2) reaches
            // either one once the matching tab is open; c1 sits in slot 1 and is the item
            // KarmaScissorsCutTheDroppedItem uses.
            ReceiveInventory(new[] { ("e1", 1302000, (short)2) },
                new[] { ("c1", 2000000, (short)1, (short)5), ("p1", 5000000, (short)1, (short)1), ("tool", toolId, (short)2, (short)1) });
            // Thirty steps run before switching tabs, so the received inventory is laid out first.
            EngineLoop.Run(30);
            OpenTab("Cash");
            DoubleClick(Icon(2));
            GameObject opened = null;
            // The lambda stores the found panel in opened as a side effect, so one wait both
            // detects the panel and captures it, giving up after the limit of 5.
            Assert.True(RunUntil(() => (opened = GameObject.Find("UICanvas/CharUI/" + panel)) != null, 5), panel + " did not open");
            // One more step runs after the panel appears and before callers reach into its
            // children.
            EngineLoop.Step();
            return opened;
        }

        [Fact]
        public void ItemProtectorSealsTheDroppedEquip()
        {
            GameObject panel = OpenTool(5060001, "ItemProtectorPanel");

            // nothing dropped yet
            Click("UICanvas/CharUI/ItemProtectorPanel/ItemProtectorPanelBtOk");
            // Confirming with nothing placed raises a blue OK alert instead of sending anything.
            // Its button is invoked so the alert is gone before the next step.
            GameObject empty = Alert("AlertBlueOK");
            Assert.Equal("请放入要封印的物品", empty.transform.Find("Text").GetComponent<Text>().text);
            empty.transform.Find("BtOk").GetComponent<Button>().onClick.Invoke();

            OpenTab("Equip");
            // Lifting the equip icon from slot 2 and putting it on the panel loads the sword's
            // icon sprite into ItemProtectorImage and sets its colour to white.
            PutOn(Lift(Icon(2)), panel.transform);
            Image image = panel.transform.Find("ItemProtectorImage").GetComponent<Image>();
            Assert.Equal(Color.white, image.color);
            Assert.Equal("/Character/Weapon/01302000/info.icon.png", image.sprite.name);

            Click("UICanvas/CharUI/ItemProtectorPanel/ItemProtectorPanelBtOk");
            // Confirming sends request 280 with the uid of the placed item, e1, as its body, and
            // the panel is destroyed in the same click.
            Assert.Equal("e1", Expect(280).Body().ReadUTF());
            Assert.Null(GameObject.Find("UICanvas/CharUI/ItemProtectorPanel"));
            AssertNoErrors();
        }

        [Fact]
        public void KarmaScissorsCutTheDroppedItem()
        {
            GameObject panel = OpenTool(5520001, "KarmaScissorsPanel");
            OpenTab("Consume");
            // The consume icon in slot 1 is c1. Dropping it on the panel adds a ShowItemDetail to
            // the panel's Icon node.
            PutOn(Lift(Icon(1)), panel.transform);
            Assert.NotNull(panel.transform.Find("Icon").GetComponent<PeltaRen.ShowItemDetail>());

            Click("UICanvas/CharUI/KarmaScissorsPanel/KarmaScissorsBtOk");
            // The body of request 324 starts with a bool, true here, followed by the uid of the
            // item being cut.
            var cut = Expect(324).Body();
            Assert.True(cut.ReadBool());
            Assert.Equal("c1", cut.ReadUTF());
            Assert.Null(GameObject.Find("UICanvas/CharUI/KarmaScissorsPanel"));

            // a second pair of scissors opens one panel only
            OpenTab("Cash");
            // After switching back to Cash, the tool is double-clicked twice in a row.
            // FindObjectsOfType then finds a single KarmaScissorsBtOk, so the second double-click
            // did not open another panel.
            EngineLoop.Run(30);
            DoubleClick(Icon(2));
            DoubleClick(Icon(2));
            EngineLoop.Step();
            Assert.Single(Object.FindObjectsOfType<KarmaScissorsBtOk>());
            AssertNoErrors();
        }
    
        [Fact]
        public void MacroCheckSendsTheTypedCode()
        {
            Enter();
            bool quit = false;
            // Application.quitting fires if the check ends the game. The flag proves that a right
            // answer does not.
            Application.quitting += () => quit = true;

            // ←270 opens the check, which asks for a code image (→271) and counts down from 60
            Receive(Packet(270), () => GameObject.Find("UICanvas/MacroPanel") != null);
            // Opening the check sends request 271 for the code image straight away, before any
            // time passes.
            Expect(271);
            // The next test counts 50 steps per second (60 * 50 + 10), so 55 steps are just over
            // one second. The two digit images then read 5 and 9, for 59 seconds left.
            EngineLoop.Run(55);
            Assert.Equal("Macro.Time.5", GameObject.Find("UICanvas/MacroPanel/Time/0").GetComponent<Image>().sprite.name);
            Assert.Equal("Macro.Time.9", GameObject.Find("UICanvas/MacroPanel/Time/1").GetComponent<Image>().sprite.name);

            // ←271: the code image (png)
            byte[] png = new Texture2D(60, 20).EncodeToPNG();
            // Packet 271 carries the PNG's byte length as an int, then each byte. The 60 by 20
            // texture lets the test check a width of 60 on the shown sprite.
            var image = Packet(271);
            image.WriteInt(png.Length);
            foreach (byte b in png) image.WriteByte(b);
            Receive(image, () => GameObject.Find("UICanvas/MacroPanel/VerificationCodeImage").GetComponent<Image>().sprite != null);
            Assert.Equal(60, GameObject.Find("UICanvas/MacroPanel/VerificationCodeImage").GetComponent<Image>().sprite.texture.width);

            // nothing typed
            Click("UICanvas/MacroPanel/BtnConfirm");
            // Confirming with the input empty raises an alert instead of sending request 272.
            GameObject empty = Alert("AlertBlueOK");
            Assert.Equal("不能为空", empty.transform.Find("Text").GetComponent<Text>().text);
            empty.transform.Find("BtOk").GetComponent<Button>().onClick.Invoke();

            // The typed code has a space on each side, and the request body shows it trimmed to
            // ab12.
            GameObject.Find("UICanvas/MacroPanel/InputField").GetComponent<InputField>().text = " ab12 ";
            Click("UICanvas/MacroPanel/BtnConfirm");
            Assert.Equal("ab12", Expect(272).Body().ReadUTF());

            // ←272 wrong: two tries left and a new image; right: the check closes
            var wrong = Packet(272);
            // The false flag marks the answer wrong. The sbyte is the number of tries left, which
            // MacroPanel keeps in remainCount and puts into the alert text.
            wrong.WriteBool(false);
            wrong.WriteSByte(2);
            Receive(wrong, () => GameObject.Find("UICanvas/MacroPanel").GetComponent<MacroPanel>().remainCount == 2);
            GameObject retry = Alert("AlertBlueOK");
            Assert.Equal("验证码错误, 还剩2次机会", retry.transform.Find("Text").GetComponent<Text>().text);
            retry.transform.Find("BtOk").GetComponent<Button>().onClick.Invoke();
            // Dismissing the wrong-answer alert asks for a fresh image with another request 271.
            Expect(271);
            var right = Packet(272);
            right.WriteBool(true);
            right.WriteSByte(2);
            Receive(right, () => GameObject.Find("UICanvas/MacroPanel") == null);
            // quit is still false, so a right answer closes only the panel.
            Assert.False(quit);
            AssertNoErrors();
        }

        [Fact]
        public void MacroCheckQuitsWhenTimeOrTriesRunOut()
        {
            Enter();
            int quits = 0;
            // The counter goes up on each quit, so the test can tell one quit from two.
            Application.quitting += () => quits++;
            Receive(Packet(270), () => GameObject.Find("UICanvas/MacroPanel") != null);
            // 3010 steps are sixty seconds at 50 steps a second plus ten spare ones. The countdown
            // runs out and quits once, with no answer given.
            EngineLoop.Run(60 * 50 + 10);
            Assert.Equal(1, quits);

            var last = Packet(272);
            last.WriteBool(false);
            // A wrong answer that leaves 0 tries quits a second time, even though the timer
            // already ran out.
            last.WriteSByte(0);
            Receive(last, () => quits == 2);
            AssertNoErrors();
        }

        [Fact]
        public void EventClockCountsDown()
        {
            Enter();
            var clock = Packet(189);
            // 75 seconds split into 1 minute 15 seconds. Each digit is read from the names of the
            // first two children of Minute and Second.
            clock.WriteInt(75);
            Receive(clock, () => GameObject.Find("UICanvas/ClockPanel") != null);
            EngineLoop.Step();
            Transform panel = GameObject.Find("UICanvas/ClockPanel").transform;
            Assert.Equal("01", panel.Find("Minute").GetChild(0).name + panel.Find("Minute").GetChild(1).name);
            Assert.Equal("15", panel.Find("Second").GetChild(0).name + panel.Find("Second").GetChild(1).name);
            // Sixteen seconds at 50 steps a second give 75 − 16 = 59 seconds, shown as 00:59.
            EngineLoop.Run(50 * 16);
            Assert.Equal("59", panel.Find("Second").GetChild(0).name + panel.Find("Second").GetChild(1).name);
            Assert.Equal("00", panel.Find("Minute").GetChild(0).name + panel.Find("Minute").GetChild(1).name);

            // ←189 with 0 stops it
            var stop = Packet(189);
            // A time of 0 removes the clock panel instead of restarting it.
            stop.WriteInt(0);
            Receive(stop, () => GameObject.Find("UICanvas/ClockPanel") == null);
            AssertNoErrors();
        }

        /// <summary>
        /// ReadOrWrite hands the parser to the callback, which stores the result in a captured
        /// local that is returned afterwards. If the callback is never run, default(T) comes back.
        /// </summary>
        private static T Ini<T>(System.Func<INIParser, T> read)
        {
            T value = default;
            PeltaRen.IniFile.ReadOrWrite(ini => value = read(ini));
            return value;
        }

        /// <summary>In the game, through the CharUI that MapLoader builds.</summary>
        public class InGame : InGameTest
        {
            [Fact]
            public void MapEventsPlayEffectsAndSounds()
            {
                EnterGame();

                // ←185: a screen effect plays its frames, then goes
                var effect = Packet(185);
                // The effect name becomes both the node name under CharUI and the start of the
                // frame file names under /Map/Effect.
                effect.WriteUTF("dojang.start");
                Receive(effect, () => GameObject.Find("UICanvas/CharUI/dojang.start") != null);
                Assert.Equal("/Map/Effect/dojang.start.0.png", GameObject.Find("UICanvas/CharUI/dojang.start").GetComponentInChildren<Image>().sprite.name);
                // Once its frames have played, the node is removed within the limit of 30.
                Assert.True(RunUntil(() => GameObject.Find("UICanvas/CharUI/dojang.start") == null, 30));

                // ←186: background music, then a sound near the camera
                var bgm = Packet(186);
                // true selects background music. The path is stored in GlobalCache.BgmPath with a
                // leading slash added, and the GamePanel AudioSource is set to loop.
                bgm.WriteBool(true);
                bgm.WriteUTF("Bgm00/FloralLife");
                Receive(bgm, () => PeltaRen.GlobalCache.BgmPath == "/Bgm00/FloralLife");
                Assert.True(GameObject.Find("GameCanvas/GamePanel").GetComponent<AudioSource>().loop);
                var sound = Packet(186);
                // false selects a one-shot sound, and the sound path is followed by two ints, both
                // 0 here.
                sound.WriteBool(false);
                sound.WriteUTF("Sound/Field.img/Party1/Clear");
                sound.WriteInt(0);
                sound.WriteInt(0);
                Receive(sound, () => PlayedSound == "/Sound/Field.img/Party1/Clear");

                // ←222: an effect over a player, from an Effect file, then kept idle for the next one
                var overhead = Packet(222);
                // The player's uid comes first, then the Effect file and the effect name. The
                // closing bool is true in this packet.
                overhead.WriteUTF(MyUid);
                overhead.WriteUTF("BasicEff");
                overhead.WriteUTF("LevelUp");
                overhead.WriteBool(true);
                Receive(overhead, () => My.transform.Find("AnimationEffect/RootEffectFolderAnimation") != null);
                Assert.Equal("/Effect/BasicEff/LevelUp.0.png", My.transform.Find("AnimationEffect/RootEffectFolderAnimation").GetComponentInChildren<Image>().sprite.name);
                // After its frames the effect node is kept and renamed IdleImageCount_1 instead of
                // being destroyed.
                Assert.True(RunUntil(() => My.transform.Find("AnimationEffect/IdleImageCount_1") != null, 30));

                // ←202: UTF uid; the teleport effect plays its frames over the player, then waits as "Idle"
                Receive(Packet(202, MyUid), () => My.transform.Find("AnimationEffect/TeleportAnimation") != null);
                Assert.Equal("/Effect/BasicEff/Teleport.0.png", My.transform.Find("AnimationEffect/TeleportAnimation").GetComponent<Image>().sprite.name);
                // The teleport node ends up renamed Idle once its frames are done.
                Assert.True(RunUntil(() => My.transform.Find("AnimationEffect/Idle") != null, 30));

                // ←347: an NPC leaves the map
                Receive(Packet(182, 1, 1012009, (short)100, (short)0, (short)0, (short)50, (short)0, (short)200, false), () => GyUtils.Instance.FindNpc(1012009) != null);
                var npc = GyUtils.Instance.FindNpc(1012009);
                var remove = Packet(347);
                remove.WriteInt(1012009);
                // npc is the reference found before the removal. Unity's overloaded == reports it
                // as null once the object is destroyed, which is what this wait relies on.
                Receive(remove, () => npc == null);
            }

            [Fact]
            public void AutoAttackLoopsTheChosenAttacks()
            {
                EnterGame();
                // ←99: my skills, an attack and a passive one; the skill window stays closed
                Receive(Packet(99, (short)2, 2001004, (sbyte)1, 2000000, (sbyte)1), () => Node("UICanvas/CharUI/SkillPanel").GetComponentsInChildren<PeltaRen.SkillItem>(true).Length == 2);

                // ←362 opens the panel: none, the normal attack and the attack skills to choose from
                Receive(Packet(362), () => GameObject.Find("UICanvas/CharUI/AutoAttackMonsterPanel") != null);
                // Two steps let the panel fill its dropdowns before they are read.
                EngineLoop.Run(2);
                const string panel = "UICanvas/CharUI/AutoAttackMonsterPanel/";
                Dropdown first = GameObject.Find(panel + "Group/Box_0/SkillListDropdown").GetComponent<Dropdown>();
                // The list holds none, then the normal attack, then the attack skills. Of the two
                // skills received, only one name appears.
                Assert.Equal(new[] { "无", "普通攻击", "能量箭" }, first.options.ConvertAll(o => o.text));
                Assert.Equal("开始挂机", TextOf(panel + "StartOrStopAutoAttackMonsterBtn/Text").text);

                // normal attack every 0.1 s (a shorter interval is raised to 0.1 s)
                first.value = 1;
                // An interval of 0.01 is under the floor, so starting stores 0.1 in
                // duringTimeList[0].
                GameObject.Find(panel + "Group/Box_0/DuringInputField").GetComponent<InputField>().text = "0.01";
                Click(panel + "StartOrStopAutoAttackMonsterBtn");
                Assert.Equal("停止挂机", TextOf(panel + "StartOrStopAutoAttackMonsterBtn/Text").text);
                Assert.Equal(0.1f, AutoAttackMonsterPanel.duringTimeList[0]);
                // Starting also saves the chosen caption to the ini under captionText_0. It adds
                // an AutoAttackMonsterController under the player, which swings within 30 (motion
                // swingO1).
                Assert.Equal("普通攻击", Ini(ini => ini.ReadValue("AutoAttackMonsterController", "captionText_0", "")));
                Assert.NotNull(My.transform.Find("AutoAttackMonsterController"));
                Assert.True(RunUntil(() => My.GetComponent<PeltaRen.CharacterLoader>().characterMotion == "swingO1", 30));

                // stop, then leave
                Click(panel + "StartOrStopAutoAttackMonsterBtn");
                // Stopping removes the controller from the player and restores the start label.
                Assert.Null(My.transform.Find("AutoAttackMonsterController"));
                Assert.Equal("开始挂机", TextOf(panel + "StartOrStopAutoAttackMonsterBtn/Text").text);
                Click(panel + "ExitAutoAttackMonsterPanelBtn");
                EngineLoop.Step();
                Assert.Null(GameObject.Find("UICanvas/CharUI/AutoAttackMonsterPanel"));
            }

            [Fact]
            public void HairPreviewBrowsesAndAsksForTheChosenStyle()
            {
                EnterGame(); // my hair 30000

                // ←284: npc, message, the hairs on offer
                var open = Packet(284);
                open.WriteInt(1012009);
                open.WriteUTF("选一个发型吧");
                // A short count of 3 comes before the hair ids. The first one offered, 30000, is
                // the player's own hair.
                open.WriteShort(3);
                foreach (int hair in new[] { 30000, 30020, 30030 }) open.WriteInt(hair);
                Receive(open, () => GameObject.Find("UICanvas/ChangeHairPreviewPanel") != null);
                EngineLoop.Step();
                const string panel = "UICanvas/ChangeHairPreviewPanel/";
                Assert.Equal("黑色短发", TextOf(panel + "Bar/HairName").text);
                Assert.Equal(30000, GameObject.Find(panel + "Player/ChangeHairPreviewPlayer").GetComponent<PeltaRen.CharacterLoader>().hair);
                Assert.NotNull(GameObject.Find(panel + "Npc/1012009"));

                // my own hair cannot be chosen
                Click(panel + "BtNext");
                Click(panel + "BtOk");
                GameObject same = Alert("AlertBlueOK");
                Assert.Equal("不能选择相同发型", same.transform.Find("Text").GetComponent<Text>().text);
                same.transform.Find("BtOk").GetComponent<Button>().onClick.Invoke();

                // next, next (stops at the last), prev: the second hair
                Click(panel + "BtNext");
                Click(panel + "BtNext");
                Click(panel + "BtNext");
                Click(panel + "BtPrev");
                EngineLoop.Step();
                Assert.Equal("黑色长发", TextOf(panel + "Bar/HairName").text);
                Assert.Equal(30020, GameObject.Find(panel + "Player/ChangeHairPreviewPlayer").GetComponent<PeltaRen.CharacterLoader>().hair);

                // off shows my own look and clears the choice
                Click(panel + "BtOff");
                EngineLoop.Step();
                Assert.Equal(30000, GameObject.Find(panel + "Player/ChangeHairPreviewPlayer").GetComponent<PeltaRen.CharacterLoader>().hair);
                // Off cleared the choice, so OK now asks for a hair to be picked instead of
                // sending.
                Click(panel + "BtOk");
                GameObject none = Alert("AlertBlueOK");
                Assert.Equal("请选择一个发型", none.transform.Find("Text").GetComponent<Text>().text);
                none.transform.Find("BtOk").GetComponent<Button>().onClick.Invoke();

                // ok asks for the chosen index
                Click(panel + "BtNext");
                Click(panel + "BtNext");
                Click(panel + "BtOk");
                // Request 86 carries an sbyte of 1, then the chosen index, 1, as text. The panel
                // is gone one step later.
                var ok = Expect(86).Body();
                Assert.Equal(1, ok.ReadSByte());
                Assert.Equal("1", ok.ReadUTF());
                EngineLoop.Step();
                Assert.Null(GameObject.Find("UICanvas/ChangeHairPreviewPanel"));
            }

            [Fact]
            public void FaceAndSkinPreviewsShowTheChosenLook()
            {
                EnterGame(); // my face 20000, skin 0
                const string preview = "UICanvas/ChangeHairPreviewPanel/Player/ChangeHairPreviewPlayer";

                // ←285: faces on offer, named from String/Eqp
                var faces = Packet(285);
                faces.WriteInt(1012009);
                faces.WriteUTF("");
                faces.WriteShort(2);
                faces.WriteInt(20000);
                faces.WriteInt(20001);
                Receive(faces, () => GameObject.Find("UICanvas/ChangeHairPreviewPanel") != null);
                EngineLoop.Step();
                // Two Next clicks land on index 1. This loads face 20001 with its default face
                // sprite and the face's name in the bar.
                Click("UICanvas/ChangeHairPreviewPanel/BtNext");
                Click("UICanvas/ChangeHairPreviewPanel/BtNext");
                EngineLoop.Step();
                Assert.Equal(20001, GameObject.Find(preview).GetComponent<PeltaRen.CharacterLoader>().face);
                Assert.Equal("/Character/Face/00020001/default.0.face.png", GameObject.Find(preview + "/ActionOffset/face").GetComponent<Image>().sprite.name);
                Assert.Equal("微笑脸", TextOf("UICanvas/ChangeHairPreviewPanel/Bar/HairName").text);

                // ←358: skins on offer replace it
                var skins = Packet(358);
                skins.WriteInt(1012009);
                skins.WriteUTF("");
                skins.WriteShort(2);
                skins.WriteInt(0);
                skins.WriteInt(3);
                // The skins packet keeps the same panel path but swaps ChangeFacePreviewPanel for
                // ChangeSkinPreviewPanel.
                Receive(skins, () => Object.FindObjectOfType<ChangeSkinPreviewPanel>() != null);
                EngineLoop.Step();
                Assert.Null(Object.FindObjectOfType<ChangeFacePreviewPanel>());
                // Two Next clicks again reach index 1, which here is skin 3 on the skin preview
                // player.
                Click("UICanvas/ChangeHairPreviewPanel/BtNext");
                Click("UICanvas/ChangeHairPreviewPanel/BtNext");
                EngineLoop.Step();
                Assert.Equal(3, GameObject.Find("UICanvas/ChangeHairPreviewPanel/Player/ChangeSkinPreviewPlayer").GetComponent<PeltaRen.CharacterLoader>().skin);
                // OK sends the same request 86 as for hair, with index 1.
                Click("UICanvas/ChangeHairPreviewPanel/BtOk");
                var ok = Expect(86).Body();
                Assert.Equal(1, ok.ReadSByte());
                Assert.Equal("1", ok.ReadUTF());
            }

            [Fact]
            public void WorldMapShowsTheAreaOfMyMap()
            {
                EnterGame(HenesysHouse);

                Click("UICanvas/CharUI/MiniMapPanel/MapBtWorldMap");
                // Two steps after the button let the world map panel build its image and marks.
                EngineLoop.Run(2);
                Transform worldMap = GameObject.Find("UICanvas/CharUI/WorldMapPanel/WorldMap").transform;
                Assert.Equal("/Map/WorldMap/WorldMap000/BaseImg.0.png", worldMap.GetComponent<Image>().sprite.name);
                // a mark per map list entry, the arrow on the one holding my map
                Assert.Equal(2, worldMap.childCount);
                Transform henesys = worldMap.Find("100000000");
                Assert.NotNull(henesys.Find("curPos"));
                Assert.Null(worldMap.Find("101000000/curPos"));

                // hovering a mark names its map
                EngineLoop.Step();
                // A pointer-enter event sent straight to the mark makes ShowMapName show that
                // map's name.
                UnityEngine.EventSystems.ExecuteEvents.Execute(henesys.gameObject, new UnityEngine.EventSystems.PointerEventData(null), UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
                Transform name = GameObject.Find("UICanvas/CharUI/WorldMapPanel/ShowMapName").transform;
                Assert.Equal("射手村", name.GetComponentInChildren<Text>().text);

                // the button closes it again
                Click("UICanvas/CharUI/MiniMapPanel/MapBtWorldMap");
                EngineLoop.Step();
                Assert.Null(GameObject.Find("UICanvas/CharUI/WorldMapPanel"));

                // a map in no world map
                MapLoader.mapId = 999999999;
                Click("UICanvas/CharUI/MiniMapPanel/MapBtWorldMap");
                Assert.Equal("暂无此区域的大地图", Alert("AlertBlueOK").transform.Find("Text").GetComponent<Text>().text);
            }

            [Fact]
            public void MobBookShowsTheCollectedCards()
            {
                EnterGame();

                // ←363: the cards collected (id, count, special)
                Receive(Packet(363, (short)2, 2380000, (sbyte)2, false, 2380001, (sbyte)1, true), () => MobBookPanel.cardDictionary.Count == 2);

                // the short menu's entry opens it and closes the menu
                OpenFromShortMenu("BtMobbook");
                // OpenFromShortMenu presses BtMobbook, and the short menu's Panel is hidden as the
                // book opens.
                Assert.False(Node("UICanvas/CharUI/BottomStat/Right/BtShort.normal.0/Panel").activeSelf);
                EngineLoop.Run(2);
                const string book = "UICanvas/CharUI/MobBookPanel/";
                // Counts 2 + 1 give 3 collected. The special card's 1 goes to the special count
                // and the other card's 2 to the common count.
                Assert.Equal("3", TextOf(book + "InfoPage/CollectCount").text);
                Assert.Equal("1", TextOf(book + "InfoPage/SpecialCollectCount").text);
                Assert.Equal("2", TextOf(book + "InfoPage/CommonCollectCount").text);
                Assert.Equal("1", TextOf(book + "InfoPage/Level").text);

                // the first grade of cards: collected ones lit, the rest grey
                UnityEngine.EventSystems.ExecuteEvents.Execute(GameObject.Find(book + "LeftTab/1"), new UnityEngine.EventSystems.PointerEventData(null), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
                // Clicking LeftTab/1 opens MobListPage, and after one step InfoPage is hidden.
                Assert.True(GameObject.Find(book + "MobListPage") != null);
                EngineLoop.Step();
                Assert.False(Node(book + "InfoPage").activeSelf);
                Image first = GameObject.Find(book + "MobListPage/Grid/0").GetComponent<Image>();
                Assert.Equal("/Item/Consume/0238/02380000.info.iconRaw.png", first.sprite.name);
                // A collected card keeps no material. Slot 2, card 2380002, was not collected and
                // gets a cloned GreyColor material.
                Assert.Null(first.material);
                Assert.Equal("GreyColor(Clone)", GameObject.Find(book + "MobListPage/Grid/2").GetComponent<Image>().material.name);

                // 27 cards in this grade: a second page of two, and no third
                Click(book + "MobListPage/BtnArrowRight");
                // The second page starts at card 25, so slot 1 holds 02380026, the 27th and last
                // card. Slot 2 is cleared to a transparent colour.
                Assert.Equal("/Item/Consume/0238/02380026.info.iconRaw.png", GameObject.Find(book + "MobListPage/Grid/1").GetComponent<Image>().sprite.name);
                Assert.Equal(Color.clear, GameObject.Find(book + "MobListPage/Grid/2").GetComponent<Image>().color);
                MobBookPanel panel = GameObject.Find("UICanvas/CharUI/MobBookPanel").GetComponent<MobBookPanel>();
                Click(book + "MobListPage/BtnArrowRight");
                // A further right click stays at page index 1 because there is no third page. Two
                // left clicks stop at 0.
                Assert.Equal(1, panel.leftPageIndex);
                Click(book + "MobListPage/BtnArrowLeft");
                Click(book + "MobListPage/BtnArrowLeft");
                Assert.Equal(0, panel.leftPageIndex);

                Click(book + "BtnClose");
                EngineLoop.Step();
                Assert.Null(GameObject.Find("UICanvas/CharUI/MobBookPanel"));
            }

            [Fact]
            public void PvpModeCyclesAndTellsTheServer()
            {
                EnterGame();
                GameObject pattern = GameObject.Find("UICanvas/CharUI/BottomStat/Right/AttackPattern");

                // party mode by default, told to the server at the start
                Assert.Equal("[组队攻击模式]", pattern.GetComponent<Text>().text);
                // Entering the game sends request 229 with mode 1 before any click.
                Assert.Equal(1, Expect(229).Body().ReadInt());

                foreach ((int id, string text) in new[] { (2, "[全体攻击模式]"), (3, "[善恶攻击模式]"), (0, "[和平攻击模式]") })
                {
                    // Each pointer-down moves to the next mode, 1 → 2 → 3 → 0. The label, request
                    // 229 and CharacterBeanEx.attackPatternId all follow it.
                    PointerDown(pattern);
                    Assert.Equal(text, pattern.GetComponent<Text>().text);
                    Assert.Equal(id, Expect(229).Body().ReadInt());
                    Assert.Equal(id, (int)(My.GetComponent<PeltaRen.CharacterBean>().hotFixEx as CharacterBeanEx).attackPatternId);
                }
                // The last mode, 0, is saved in the ini under the player's uid. -1 is only the
                // default read when the key is missing.
                Assert.Equal(0, Ini(ini => ini.ReadValue(MyUid, "AttackPattern", -1)));

                // peace mode hits no player; the others add the player layer (18) to what attacks hit
                Assert.Equal(1, GyUtils.AttachLayerMaskByAttackPattern(1));
                PointerDown(pattern);
                Assert.Equal(1 | 1 << 18, GyUtils.AttachLayerMaskByAttackPattern(1));

                // ←229 tells the mode of another player
                var otherBean = Enters("20002", "Other").GetComponent<PeltaRen.CharacterBean>();
                Receive(Packet(229, "20002", 3), () => (otherBean.hotFixEx as CharacterBeanEx).attackPatternId == 3);
            }
        }
    }
}
