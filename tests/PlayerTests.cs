using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PlayerTests : InGameTest
    {
        /// <summary>
        /// (none)
        /// </summary>
        private static PlayerMoveController Mover => My.GetComponent<PlayerMoveController>();

        private static string Motion => My.GetComponent<PeltaRen.CharacterLoader>().characterMotion;

        // The arrow keys, as Unity's Input axes
        private static void Arrows(float x, float y)
        {
            Input.SetAxis("Horizontal", x);
            Input.SetAxis("Vertical", y);
        }

        [Fact]
        public void MyPlayerWalksOnTheFootholdAndSendsItsPosition()
        {
            EnterGame();
            var start = MyRt.anchoredPosition;

            Arrows(1, 0);
            // Forty frames of walking right must cover about 100 units; the range allows 10 either
            // side.
            EngineLoop.Run(40);
            Assert.Equal("walk", Motion);
            Assert.True(My.GetComponent<PeltaRen.CharacterLoader>().IsFacingRight());
            Assert.InRange(MyRt.anchoredPosition.x, start.x + 90, start.x + 110);
            // The foothold is at y -400, and walking along it must not move y at all.
            Assert.Equal(-400, MyRt.anchoredPosition.y, 3);
            // the foothold's layer takes the player
            Assert.Equal(GamePanel.Find("layer_0/myPlayer"), My.transform.parent);

            Arrows(0, 0);
            EngineLoop.Run(5);
            Assert.Equal("stand", Motion);
            // →15 (float x, float y): the last position sent is where the player stands
            Assert.True(RunUntil(() => server.Received.Last(r => r.Command == 15).Body() is var sent
                && MyRt.anchoredPosition == new Vector2(sent.ReadFloat(), sent.ReadFloat()), 50));
        }

        [Fact]
        public void MyPlayerWalkingLeftFacesLeftAndKeepsItWhenItStops()
        {
            EnterGame();
            Arrows(-1, 0);
            EngineLoop.Run(10);
            Assert.Equal("walk", Motion);
            Assert.False(My.GetComponent<PeltaRen.CharacterLoader>().IsFacingRight());
            Arrows(0, 0);
            EngineLoop.Run(5);
            Assert.Equal("stand", Motion);
            Assert.False(My.GetComponent<PeltaRen.CharacterLoader>().IsFacingRight());
        }

        [Fact]
        public void MyPlayerJumpsAndLandsOnTheFoothold()
        {
            EnterGame();

            // the jump key
            JumpOnLeftAlt();
            // The key is held three frames and then released; the jump motion must already show
            // once it is up.
            Input.SetKey(KeyCode.LeftAlt, true);
            EngineLoop.Run(3);
            Input.SetKey(KeyCode.LeftAlt, false);
            Assert.Equal("jump", Motion);
            Assert.Equal("/Game/Jump", PlayedSound);
            float top = MyRt.anchoredPosition.y;
            // top keeps the highest y seen on any frame until the player is grounded again, within
            // 100 frames.
            Assert.True(RunUntil(() => { top = Mathf.Max(top, MyRt.anchoredPosition.y); return Mover.isGrounded; }, 100));

            // A jump from the foothold at -400 peaks between 60 and 90 units above it.
            Assert.InRange(top, -400 + 60, -400 + 90);
            // No arrow is held, so the player lands exactly where it started, at x 200.
            Assert.Equal(new Vector2(200, -400), MyRt.anchoredPosition);
            // →15 reported the player in the air
            Assert.Contains(server.Received, r => r.Command == 15 && r.Body() is var b && b.ReadFloat() == 200 && b.ReadFloat() > -390);
        }

        [Fact]
        public void MyPlayerClimbsTheLadderToThePlatform()
        {
            EnterGame();

            // the ladder stands at Wz x -100 (anchored 300), from the ground (-400) up to the platform (-200)
            Arrows(1, 0);
            RunUntil(() => MyRt.anchoredPosition.x >= 295);
            Arrows(0, 1);
            Assert.True(RunUntil(() => Mover.isOnLadderRope, 20));
            Assert.Equal("ladder", Motion);
            // Grabbing the ladder puts x exactly on it, whatever the walk overshot past 295.
            Assert.Equal(300, MyRt.anchoredPosition.x, 3);

            // stopping on the ladder pauses the motion for the others (→141), climbing on resumes it (→142)
            EngineLoop.Run(20);
            Arrows(0, 0);
            Expect(141);
            EngineLoop.Run(10);
            Arrows(0, 1);
            Expect(142);
            EngineLoop.Run(10);
            // Exactly one of each: ten frames of standing still, or of climbing on, must not
            // resend either.
            Assert.Equal(1, server.Received.Count(r => r.Command == 141));
            Assert.Equal(1, server.Received.Count(r => r.Command == 142));

            // Reaching the top may take up to 200 frames; the player then stands on the platform
            // at y -200, still at the ladder's x.
            Assert.True(RunUntil(() => !Mover.isOnLadderRope, 200));
            Arrows(0, 0);
            EngineLoop.Run(5);
            Assert.Equal(new Vector2(300, -200), MyRt.anchoredPosition);
            Assert.True(Mover.isGrounded);
        }

        [Fact]
        public void APortalTakesMyPlayerToAnotherMap()
        {
            EnterGame();
            // the server moves the player: ←122 (to the map and portal), and after →20 ←20 loads it
            server.On(183, r => new[] { ChangeMap(122, HenesysHouse, "in00") });
            server.On(20, r => new[] { ChangeMap(20, HenesysHouse, "in00") });

            // out00 (Wz -450) takes the up key
            Arrows(-1, 0);
            RunUntil(() => MyRt.anchoredPosition.x <= -45);
            Arrows(0, 1);
            // The first field of →183 is the portal name.
            Assert.Equal("out00", Expect(183).Body().ReadUTF());
            Arrows(0, 0);

            var changeMap = Expect(20).Body();
            Assert.Equal(HenesysHouse, changeMap.ReadInt());
            Assert.Equal("in00", changeMap.ReadUTF());
            Assert.True(RunUntil(() => MapLoader.mapId == HenesysHouse && MapLoader.Instance.IsLoaded && PeltaRen.FadeInOut.IsFadeOut));

            // the new map, with my player at its portal in00 (Wz 300, 100)
            Assert.Equal(new[] { "sp", "in00" }, GamePanel.Find("portal").Cast<Transform>().Select(t => t.name).ToArray());
            // Wz 300 is anchored 700, the same 400 shift as the ladder's Wz -100 at 300.
            Assert.Equal(new Vector2(700, -400), MyRt.anchoredPosition);
            Assert.False(PeltaRen.GlobalCache.ChangeMapLock);
            // Sixty frames on, the player is still at the portal: no fall and no second move.
            EngineLoop.Run(60);
            Assert.Equal("维多利亚岛 -> 射手村民居\n<size=8px>射手村的小屋</size>", GameObject.Find("UICanvas/CharUI/MiniMapPanel/MapName").GetComponent<Text>().text);
            Assert.Equal(new Vector2(700, -400), MyRt.anchoredPosition);
        }

        /// <summary>
        /// The body layout matches what is read back from →20: int map id, then UTF portal name.
        /// </summary>
        private static byte[] ChangeMap(short command, int mapId, string portal)
        {
            var dos = Packet(command);
            dos.WriteInt(mapId);
            dos.WriteUTF(portal);
            return dos.ToByteArray();
        }

        [Fact]
        public void OtherPlayersAppearMoveAndLeave()
        {
            EnterGame();

            // ←78: Rose enters, facing right
            var other = Enters("20002", "Rose", 500, 7, true);
            // Layer 7 comes from her entry; ←80 later moves her to layer 0.
            Assert.Equal(GamePanel.Find("layer_7/otherPlayers"), other.transform.parent);
            Assert.Equal(new Vector2(500, -400), ((RectTransform)other.transform).anchoredPosition);
            Assert.Equal("Rose", other.transform.Find("CharacterName").GetComponentInChildren<Text>().text);
            // her dot on the minimap, beside mine
            PeltaRen.MiniMapPlayer Dot(string name) => Object.FindObjectsOfType<PeltaRen.MiniMapPlayer>().FirstOrDefault(d => d.characterName == name);
            Assert.True(Dot(My.GetComponent<PeltaRen.CharacterBean>().characterName).isMyPlayer);
            Assert.False(Dot("Rose").isMyPlayer);

            // a player far from the camera is only moved; she is shown (and turned) once the camera is near her
            Assert.True(RunUntil(() => GyUtils.IsNearByCamera(other.transform.position), 50), "the camera is not near her");
            // she turns as she entered (0.5 s after ←78) before she moves
            Assert.True(RunUntil(() => other.GetComponent<PeltaRen.CharacterLoader>().IsFacingRight(), 30));

            // ←15: short channel index, bool facing right, float x, float y; the player glides there (left, as she faces)
            var move = Packet(15);
            move.WriteShort(7);
            move.WriteBool(false);
            move.WriteFloat(440);
            move.WriteFloat(-400);
            // The wait ends only on the exact target, so the glide must finish on it.
            Receive(move, () => ((RectTransform)other.transform).anchoredPosition == new Vector2(440, -400));
            EngineLoop.Step();
            var dotRt = (RectTransform)Dot("Rose").transform;
            Assert.True(dotRt.anchoredPosition.x > ((RectTransform)Dot(My.GetComponent<PeltaRen.CharacterBean>().characterName).transform).anchoredPosition.x, "her dot is not to the right of mine");
            Assert.True(RunUntil(() => !other.GetComponent<PeltaRen.CharacterLoader>().IsFacingRight(), 20), "she does not face left");
            // Her packets must not move my player.
            Assert.Equal(new Vector2(200, -400), MyRt.anchoredPosition);

            // ←80: UTF uid, UTF motion, bool facing right, bool on a ladder, sbyte layer, bool attacking
            var motion = Packet(80);
            motion.WriteUTF("20002");
            motion.WriteUTF("jump");
            motion.WriteBool(true);
            motion.WriteBool(false);
            motion.WriteSByte(0);
            motion.WriteBool(false);
            Receive(motion, () => "jump" == other.GetComponent<PeltaRen.CharacterLoader>().characterMotion);
            // The sbyte layer 0 moves her node under layer_0.
            Assert.Equal(GamePanel.Find("layer_0/otherPlayers"), other.transform.parent);

            // ←79: UTF uid
            var leave = Packet(79);
            leave.WriteUTF("20002");
            Receive(leave, () => null == GyUtils.Instance.FindPlayer("20002"));
            // Only her uid was removed; my player stays.
            Assert.NotNull(My);
            Assert.True(RunUntil(() => null == Dot("Rose"), 5), "her dot stayed on the minimap");
        }

        [Fact]
        public void MyDeathDropsATombAndOffersTheWayBackToTown()
        {
            EnterGame();

            // ←46: UTF uid; I die, and a tomb falls onto me
            Receive(Packet(46, MyUid), () => null != My.transform.Find("DiedAnimation"));
            Assert.Equal("dead", Motion);
            var tomb = (RectTransform)My.transform.Find("DiedAnimation");
            Assert.Equal("/Effect/Tomb/fall.0.png", tomb.GetComponentInChildren<Image>().sprite.name);
            // The tomb's anchored position reaches zero within 60 frames, relative to my player as
            // its parent.
            Assert.True(RunUntil(() => tomb.anchoredPosition == Vector2.zero, 60), "the tomb did not land");

            // with no resurrection item the dialog only offers the way back to town: →48
            GameObject.Find("UICanvas/AlertBlueOK/BtOk").GetComponent<Button>().onClick.Invoke();
            Expect(48);
        }

        [Fact]
        public void TheCameraFollowsMyPlayerAndScrollsTheMinimap()
        {
            EnterGame();
            var camera = Camera.main.transform;
            var miniMap = (RectTransform)GameObject.Find("UICanvas/CharUI/MiniMapPanel/MapMask/MiniMapImage").transform;
            Assert.Equal(My.transform.position.x, camera.position.x, 3);
            var miniMapStart = miniMap.position;
            var sky = GamePanel.Find("back/back.0");
            var skyStart = sky.position;
            var cameraStart = camera.position;

            Arrows(1, 0);
            EngineLoop.Run(40);
            Arrows(0, 0);
            // Two frames after stopping, the camera must be back on the player in both x and y.
            EngineLoop.Run(2);

            Assert.Equal(My.transform.position.x, camera.position.x, 3);
            Assert.Equal(My.transform.position.y, camera.position.y, 3);
            // the minimap moves the other way, at its scale (140 / 1400)
            Assert.Equal(-(MyRt.anchoredPosition.x - 200) * 0.1f, miniMap.position.x - miniMapStart.x, 2);
            // the sky (rx 0) keeps its place on the screen
            Assert.InRange(sky.position.x - skyStart.x, camera.position.x - cameraStart.x - 2, camera.position.x - cameraStart.x + 2);
        }

        [Fact]
        public void TheGameCameraReportsTheFrameRateAndAPause()
        {
            EnterGame();

            // every 10 s →275 (short fps, as measured: 50 frames a second); the frame time is the expected one, so no →illegal
            Assert.True(RunUntil(() => Time.time > 10.1f, 600));
            Assert.Equal(50, Expect(ChannelCommandConstants.UPDATE_FPS).Body().ReadShort());
            Assert.DoesNotContain(server.Received, r => r.Command == ChannelCommandConstants.ILLEGAL_PROGRAM_DETECTION);

            // the app goes to the background: →228 (bool paused, long time)
            EngineLoop.SendApplicationPause(true);
            Assert.True(Expect(ChannelCommandConstants.UPDATE_BACKSTAGE_PAUSE_STATE).Body().ReadBool());
            Assert.False(PeltaRen.MobMove.isMainClient);
        }
    }
}
