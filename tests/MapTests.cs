using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A test that starts in the game: the login scene with its login map (as the start leaves it), the channel socket
    /// open, and ←12 (enter game) received, as after EnterGame's →12.
    /// </summary>
    public abstract class InGameTest : GameTest
    {
        protected const string MyUid = "10001";
        protected const int Henesys = 100000000;
        protected const int HenesysHouse = 100000001;
        protected const int HenesysHill = 100000002;

        /// <summary>Enters the game on this map: my player (uid 10001, channel index 1) appears at spawn point 0.</summary>
        protected void EnterGame(int mapId = Henesys)
        {
            LoadResources();
            Object.DontDestroyOnLoad(new GameObject("Init"));
            UnityEngine.SceneManagement.SceneManager.LoadScene("LoginScene");
            Assert.True(RunUntil(() => null != Object.FindObjectOfType<LoginAction>()), "the login map was not built");
            ConnectChannel();
            // EnterGame fades to black before it sends →12
            GyUtils.Instance.FadeIn(null);

            // Map id, spawn point 0, then 150 and 300, which ExpText shows as "[150/300]".
            var dos = Packet(12);
            dos.WriteInt(mapId);
            dos.WriteShort(0);
            dos.WriteLong(150);
            dos.WriteLong(300);
            WriteCharacter(dos, MyUid, 1, "Maple", 0, 0);
            // My player, the loaded map and the finished fade must all be in place before a test
            // starts.
            Receive(dos, () => null != GyUtils.Instance.FindMyPlayer() && MapLoader.Instance.IsLoaded && PeltaRen.FadeInOut.IsFadeOut);
        }

        /// <summary>←108: the jump function on the left Alt key.</summary>
        protected void JumpOnLeftAlt() =>
            Receive(Packet(108, (short)1, (sbyte)0, "LeftAlt", "KeyConfig.icon.53", "Jump"), () => PeltaRen.GlobalCache.KeyBoardCache.ContainsKey("LeftAlt"));

        /// <summary>Another player enters my map (←78: short spawn point -1, the character, bool facing right).</summary>
        protected GameObject Enters(string uid, string name, float x = 250, short index = 2, bool facingRight = false)
        {
            var enter = Packet(78, (short)-1);
            WriteCharacter(enter, uid, index, name, x, -400);
            enter.WriteBool(facingRight);
            Receive(enter, () => null != GyUtils.Instance.FindPlayer(uid));
            return GyUtils.Instance.FindPlayer(uid);
        }

        /// <summary>A key pressed for one frame.</summary>
        protected static void Press(KeyCode key)
        {
            // Held for exactly one Step, so a single frame sees the key down.
            Input.SetKey(key, true);
            EngineLoop.Step();
            Input.SetKey(key, false);
        }

        /// <summary>The character data of ←12, ←78: uid, channel index, name, stats, look, position, no equipment.</summary>
        protected static void WriteCharacter(DataOutputStream dos, string uid, short index, string name, float x, float y)
        {
            dos.WriteUTF(uid);
            dos.WriteShort(index);
            dos.WriteUTF(name);
            dos.WriteByte(0);
            dos.WriteShort(10);
            dos.WriteInt(0);
            dos.WriteShort(0);
            dos.WriteShort(0);
            dos.WriteShort(0);
            // The second and fourth of these longs are the 50 and 100 that HpText shows as
            // "[50/100]".
            dos.WriteLong(1000);
            foreach (long v in new long[] { 50, 20, 100, 40 })
            {
                dos.WriteLong(v);
            }
            foreach (short v in new short[] { 12, 5, 4, 4 })
            {
                dos.WriteShort(v);
            }
            dos.WriteInt(0);
            dos.WriteInt(20000);
            dos.WriteInt(30000);
            // EnterGame passes 0, 0, yet my player still appears at the spawn point.
            dos.WriteFloat(x);
            dos.WriteFloat(y);
            dos.WriteShort(0);
        }

        protected static GameObject My => GyUtils.Instance.FindMyPlayer();

        protected static RectTransform MyRt => (RectTransform)My.transform;

        protected static Transform GamePanel => GameObject.Find("GameCanvas/GamePanel").transform;

        public override void Dispose()
        {
            // Axes set by a test must not carry over into the next one.
            Input.SetAxis("Horizontal", 0);
            Input.SetAxis("Vertical", 0);
            base.Dispose();
        }
    }

    public class MapTests : InGameTest
    {
        [Fact]
        public void EnterGameBuildsTheMapAndPlacesMyPlayerAtTheSpawnPoint()
        {
            EnterGame();
            // the map name shows after 1 s, the ladder looks for its footholds after 2 s
            EngineLoop.Run(110);

            Assert.Equal(Henesys, PeltaRen.GlobalCache.MapId);
            Assert.Equal("Bgm00/FloralLife", PeltaRen.GlobalCache.BgmPath);
            // backgrounds: a still sky and a scrolling band of clouds
            Assert.Equal(new[] { "back.0", "back.1" }, GamePanel.Find("back").Cast<Transform>().Select(t => t.name).ToArray());
            Assert.Equal(800, GamePanel.Find("back/back.0").GetComponent<PeltaRen.Back>().width);
            var clouds = (RectTransform)GamePanel.Find("back/back.1/Image");
            float cloudsX = clouds.anchoredPosition.x;
            EngineLoop.Run(5);
            // The clouds move left on their own.
            Assert.True(clouds.anchoredPosition.x < cloudsX);
            // layers 0-7 with their tiles and objects
            Assert.Equal(8, Enumerable.Range(0, 8).Count(i => GamePanel.Find("layer_" + i) != null));
            // sized from their Wz canvas
            Assert.Equal(new Vector2(90, 60), ((RectTransform)GamePanel.Find("layer_0/tile/tile-0/bsc.0")).sizeDelta);
            Assert.Equal(new Vector2(200, 160), GamePanel.Find("layer_0/obj/Obj.houseGS.house0.basic.0").GetComponentInChildren<PeltaRen.ObjAnimateEvent>().GetComponent<RectTransform>().sizeDelta);
            Assert.NotNull(GamePanel.Find("layer_0/obj/Obj.houseGS.house0.basic.0").GetComponent<ObjAnimateFrame>());
            // footholds with their colliders, the map edges as walls
            Assert.Equal(new[] { "1", "2", "3" }, GamePanel.Find("layer_0/fh").Cast<Transform>().Select(t => t.name).ToArray());
            Assert.Equal(new Vector2(700, 1), GamePanel.Find("layer_0/fh/1/Panel").GetComponent<BoxCollider2D>().size);
            Assert.True(GamePanel.Find("layer_7/fh/LeftMost").GetComponent<PeltaRen.Foothold>().isWall);
            // the ladder joins the ground (fh 1) and the platform (fh 3)
            var ladder = GamePanel.Find("ladderRope/1").GetComponent<LadderRope>();
            Assert.Equal("3", ladder.topFoothold.name);
            Assert.Equal("1", ladder.bottomFoothold.name);
            // portals: the spawn point, and out00 with its trigger, animation and minimap icon
            Assert.Equal(new[] { "sp", "out00" }, GamePanel.Find("portal").Cast<Transform>().Select(t => t.name).ToArray());
            Assert.Null(GamePanel.Find("portal/sp").GetComponent<BoxCollider2D>());
            Assert.Equal(LayerMask.NameToLayer("Portal"), GamePanel.Find("portal/out00").gameObject.layer);
            Assert.NotNull(GamePanel.Find("portal/out00").GetComponent<PortalAnimateFrame>());
            var miniMap = GameObject.Find("UICanvas/CharUI/MiniMapPanel");
            Assert.NotNull(miniMap.transform.Find("MapMask/MiniMapImage/out00"));
            Assert.Equal("维多利亚岛 -> 射手村", miniMap.transform.Find("MapName").GetComponent<Text>().text);

            // the screen is back from black; my player stands on the ground at spawn point 0 (Wz -200, 100), its data on CharUI
            Assert.Null(GameObject.Find("FadeInOut"));
            Assert.Equal(MyUid, PeltaRen.GlobalCache.SelectedCharacterUid);
            // Anchored x is Wz x + 400 and anchored y is -Wz y - 300, so Wz (-200, 100) becomes
            // (200, -400).
            Assert.Equal(new Vector2(200, -400), MyRt.anchoredPosition);
            Assert.Equal("Maple", My.transform.Find("CharacterName").GetComponentInChildren<Text>().text);
            Assert.Equal("[50/100]", GameObject.Find("UICanvas/CharUI/BottomStat/Gauge/HpText").GetComponent<Text>().text);
            Assert.Equal("[150/300]", GameObject.Find("UICanvas/CharUI/BottomStat/Gauge/ExpText").GetComponent<Text>().text);
        }

        [Fact]
        public void OnlyTheMainClientReportsTheMapBorder()
        {
            EnterGame();
            var changeMap = new DataOutputStream();
            changeMap.WriteShort(20);
            changeMap.WriteInt(HenesysHouse);
            changeMap.WriteUTF("sp");

            // ←81: this client runs the map's mobs; a map it loads sends →341 (left, top, right, bottom, around the footholds)
            var mainClient = new DataOutputStream();
            mainClient.WriteShort(81);
            Receive(mainClient, () => PeltaRen.MobMove.isMainClient);
            Receive(changeMap, () => MapLoader.mapId == HenesysHouse && MapLoader.Instance.IsLoaded);
            var border = Expect(341).Body();
            // The border encloses the footholds of the new map.
            Assert.Equal(new[] { -20, -100, 820, -400 }, new[] { border.ReadInt(), border.ReadInt(), border.ReadInt(), border.ReadInt() });

            // ←82: another client does; no border
            var notMainClient = new DataOutputStream();
            notMainClient.WriteShort(82);
            Receive(notMainClient, () => !PeltaRen.MobMove.isMainClient);
            var loaded = MapLoader.Instance;
            // The map id does not change, so a new MapLoader instance is what shows the reload.
            Receive(changeMap, () => MapLoader.Instance != loaded && MapLoader.Instance.IsLoaded);
            // Still only the one →341, from while this client was main.
            Assert.Equal(1, server.Received.Count(r => r.Command == 341));
        }

        [Fact]
        public void AMapEventSwitchesOffTheNamedObject()
        {
            EnterGame();
            // ←187: UTF the Wz name of a map object (the house)
            GameObject house = GamePanel.Find("layer_0/obj/Obj.houseGS.house0.basic.0").gameObject;
            Receive(Packet(187, "house"), () => !house.activeSelf);
        }

        [Fact]
        public void AMapChangeWhileADamageNumberShowsKeepsTheNewMap()
        {
            EnterGame();
            // ←44 (my player is hurt: its number rises for 1 s), and at once ←20 loads the next map
            server.Push(Packet(44, MyUid, 25).ToByteArray());
            Receive(Packet(20, HenesysHouse, "sp"), () => MapLoader.mapId == HenesysHouse && MapLoader.Instance.IsLoaded);
            // Snapshot of the new map's layer children; after the number's second ends, each must
            // still exist under its layer.
            var nodes = GamePanel.GetComponentsInChildren<Transform>(true).Where(t => t.parent.name.StartsWith("layer_")).ToList();
            EngineLoop.Run(60);
            Assert.All(nodes, node => Assert.True(node != null && node.parent.name.StartsWith("layer_")));
        }

        [Fact]
        public void FallingBelowTheMapPutsMyPlayerBackAtTheSpawnPoint()
        {
            EnterGame();
            var mover = My.GetComponent<PlayerMoveController>();
            JumpOnLeftAlt();

            // the ground ends at Wz 100 (anchored 500); the next piece starts at Wz 250: a jump at the edge falls fast into the gap
            Input.SetAxis("Horizontal", 1);
            // Stops 10 short of the edge at anchored 500, within 200 steps.
            RunUntil(() => MyRt.anchoredPosition.x >= 490, 200);
            Press(KeyCode.LeftAlt);
            // Past the edge and below the ground level means it is falling into the gap.
            Assert.True(RunUntil(() => MyRt.anchoredPosition.x > 500 && MyRt.anchoredPosition.y < -300, 100));
            Input.SetAxis("Horizontal", 0);

            Assert.True(RunUntil(() => mover.isGrounded, 100));
            EngineLoop.Run(3);
            // Back at the spawn point's anchored x 200, with a few units of slack.
            Assert.InRange(MyRt.anchoredPosition.x, 200, 205);
            Assert.Equal(-400, MyRt.anchoredPosition.y, 3);
        }

        [Fact]
        public void ADropReportsWhereItLands()
        {
            EnterGame();
            // ←35: one potion springs from (300, -400) and lands on the ground there; →39 reports that place once
            server.Push(Packet(35, (short)1, 300, -400, 2000000, "d1", (short)1).ToByteArray());
            // Waits for the landing report.
            var landed = Expect(39).Body();
            Assert.Equal("d1", landed.ReadUTF());
            Assert.Equal(new[] { 300, -400 }, new[] { landed.ReadInt(), landed.ReadInt() });
            EngineLoop.Run(50);
            // Reported only once, even after more frames.
            Assert.Equal(1, server.Received.Count(r => r.Command == 39));
        }

        [Fact]
        public void TheMapEdgeStopsMyPlayerAndAPortalWantsTheUpKey()
        {
            EnterGame();

            // walking left over the portal out00 (anchored -50) to the left edge (Wz -600, anchored -200)
            Input.SetAxis("Horizontal", -1);
            EngineLoop.Run(200);
            // The edge is at anchored -200, and the player stops a little inside it. Walking over
            // the portal without the up key sends no →183.
            Assert.InRange(MyRt.anchoredPosition.x, -185, -175);
            Assert.Equal(-400, MyRt.anchoredPosition.y, 3);
            Assert.DoesNotContain(server.Received, r => r.Command == 183);
        }

        [Fact]
        public void ATrapHurtsMyPlayerAndThrowsItBack()
        {
            // a spike trap (damage 25) lies on the ground at Wz 100, right of the spawn point
            EnterGame(HenesysHill);
            var trap = GamePanel.Find("layer_0/obj/Obj.trap.spike.ground.0/Image");
            Assert.Equal(19, trap.gameObject.layer);

            Input.SetAxis("Horizontal", 1);
            var hurt = Expect(217).Body();
            Assert.Equal(25, hurt.ReadInt());
            // Right after the hit; the knockback must move it left of here.
            float hitX = MyRt.anchoredPosition.x;
            EngineLoop.Run(10);
            Assert.True(MyRt.anchoredPosition.x < hitX);
            Assert.Equal("jump", My.GetComponent<PeltaRen.CharacterLoader>().characterMotion);

            // for 2 s it does not hurt again
            EngineLoop.Run(50);
            // No second →217 within the 2 s.
            Assert.Equal(1, server.Received.Count(r => r.Command == 217));
        }

        [Fact]
        public void ARefusedPortalCanBeTakenAgain()
        {
            EnterGame();
            Input.SetAxis("Horizontal", -1);
            // Within reach of the portal at anchored -50.
            RunUntil(() => MyRt.anchoredPosition.x <= -45);
            Input.SetAxis("Horizontal", 0);
            Input.SetAxis("Vertical", 1);
            Expect(183);
            EngineLoop.Run(20);
            // Holding up sends →183 once; ChangeMapLock blocks repeats.
            Assert.Equal(1, server.Received.Count(r => r.Command == 183));

            // ←184: the server refused, the portal works again
            var unlock = new DataOutputStream();
            unlock.WriteShort(184);
            Receive(unlock, () => !PeltaRen.GlobalCache.ChangeMapLock);
            // Up is still held, so once unlocked the same portal is requested again.
            Assert.Equal("out00", Expect(183).Body().ReadUTF());
        }
    }
}
