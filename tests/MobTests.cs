/*
 * Exercises mobs on a built map: packets from CombatPackets spawn, hurt, buff and kill them, and
 * the tests check what each mob shows and which requests go back. Packet 81 makes this client the
 * main client and 82 makes it another one. On the main client, mobs walk, choose motions and
 * report hits on players. The other client asks the server about the mob and follows what it is
 * told. The helpers find a mob by index through GyUtils and read the sprite name on Motion/Image
 * to learn the frame shown. The nested InGame class repeats a hit and a death inside the entered
 * game, so the gauge and head numbers can be seen.
 */
using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.CombatPackets;

namespace Tests
{
    public class MobTests : CombatTest
    {
        /// <summary>
        /// Returns null when no mob has that index, so waits can poll it before the spawn lands.
        /// </summary>
        private static GameObject MobNode(int index) => GyUtils.Instance.FindMob(index)?.gameObject;

        private static Image MobImage(int index) => MobNode(index).transform.Find("Motion/Image").GetComponent<Image>();

        /// <summary>
        /// Returns null while the image has no sprite yet.
        /// </summary>
        private static string ShownFrame(int index) => MobImage(index).sprite == null ? null : MobImage(index).sprite.name;

        /// <summary>The image colour without the fade-in's alpha.</summary>
        private static Color Tint(int index)
        {
            Color color = MobImage(index).color;
            color.a = 1;
            return color;
        }

        private static Vector2 MobPosition(int index) => ((RectTransform)MobNode(index).transform).anchoredPosition;

        private void Spawn(int index, int mobId, short x)
        {
            // Waits until the node exists and carries MobAnimateFrame, then allows up to 20 for
            // its first frame sprite.
            Receive(SpawnMobPacket(index, mobId, x), () => MobNode(index) != null && MobNode(index).GetComponent<MobAnimateFrame>() != null);
            Assert.True(RunUntil(() => ShownFrame(index) != null, 20));
        }

        /// <summary>A →240 motion change as "uid/index/motion".</summary>
        private static string SentMotion(GameServer.Request request)
        {
            var body = request.Body();
            return body.ReadUTF() + "/" + body.ReadInt() + "/" + body.ReadUTF();
        }

        private static DataOutputStream Damage(int index, params int[] damages)
        {
            // Hit packet 31 holds the mob index, skill id 0, two true flags and the blow count,
            // then a false flag and the damage for each blow.
            var dos = Packet(31);
            dos.WriteInt(index);
            dos.WriteInt(0);
            dos.WriteBool(true);
            dos.WriteBool(true);
            dos.WriteSByte((sbyte)damages.Length);
            foreach (int damage in damages)
            {
                dos.WriteBool(false);
                dos.WriteInt(damage);
            }
            return dos;
        }

        private static DataOutputStream ArrowHit(int index, int skillId)
        {
            // Same layout as Damage, but with a skill id, both flags false, and a single blow of
            // 40 whose flag is true.
            var dos = Packet(31);
            dos.WriteInt(index);
            dos.WriteInt(skillId);
            dos.WriteBool(false);
            dos.WriteBool(false);
            dos.WriteSByte(1);
            dos.WriteBool(true);
            dos.WriteInt(40);
            return dos;
        }

        /// <summary>A player standing in the map as the enter-map code lays it out: CharacterBean and its "PlayerInjured" box on layer 18.</summary>
        private PeltaRen.CharacterBean Player(string uid, float x)
        {
            GameObject player = GyUtils.Instance.LoadNodeNotImage(layer7.Find("otherPlayers"), uid);
            PeltaRen.CharacterBean bean = player.AddComponent<PeltaRen.CharacterBean>();
            bean.uid = uid;
            bean.characterStatsBean.hp = 50;
            ((RectTransform)player.transform).anchoredPosition = new Vector2(x, -300);
            GameObject injured = GyUtils.Instance.LoadNodeNotImage(player, "PlayerInjured");
            injured.layer = 18;
            BoxCollider2D box = injured.AddComponent<BoxCollider2D>();
            // Offset up by 30, the 30 by 60 box spans from the feet to 60 above them.
            box.size = new Vector2(30, 60);
            box.offset = new Vector2(0, 30);
            return bean;
        }

        [Fact]
        public void SpawnedMobWalksAndReportsItsMoves()
        {
            BuildMap();
            ConnectChannel();
            Receive(Packet(81), () => GyUtils.IsMainClient());

            Spawn(7, 100100, 400);
            // The mob's uid is mob- followed by its index.
            Assert.Equal("mob-7", (MobNode(7).GetComponent<PeltaRen.Mob>().hotFixEx as Mob).uid);
            Assert.True(RunUntil(() => ShownFrame(7).StartsWith("/Mob/0100100/move."), 50), ShownFrame(7));

            // as the main client it walks left along the foothold and tells the server its motion, each change and its place
            Assert.Equal("mob-7/7/stand", SentMotion(Expect(240)));
            Assert.Equal("mob-7/7/move", SentMotion(Expect(240)));
            // Request 306 gives the index and the direction, -1 for left. Request 24 then reports
            // the position.
            var moveX = Expect(306).Body();
            Assert.Equal(7, moveX.ReadInt());
            Assert.Equal(-1, moveX.ReadSByte());
            var position = Expect(24).Body();
            Assert.Equal(7, position.ReadInt());
            EngineLoop.Run(50);
            // After 50 more steps, x is below the spawn point of 400 while y stays on the foothold
            // at -300.
            Assert.True(MobPosition(7).x < 400, MobPosition(7).ToString());
            Assert.Equal(-300, MobPosition(7).y);
        }

        [Fact]
        public void OtherClientsAskForTheMobAndFollowTheServer()
        {
            BuildMap();
            ConnectChannel();
            Receive(Packet(82), () => !GyUtils.IsMainClient());

            Spawn(3, 100100, 400);
            // As another client it sends 305 and 307 with the index, then 309 asking for mob-3 by
            // uid and index.
            Assert.Equal(3, Expect(305).Body().ReadInt());
            Assert.Equal(3, Expect(307).Body().ReadInt());
            var ask = Expect(309).Body();
            Assert.Equal("mob-3", ask.ReadUTF());
            Assert.Equal(3, ask.ReadInt());

            // ←24 places and turns it; ←308 turns it back
            var move = Packet(24);
            move.WriteInt(3);
            move.WriteInt(250);
            move.WriteInt(-300);
            // Packet 24 gives the index, x, y and a facing flag, and true turns the mob right.
            move.WriteBool(true);
            Receive(move, () => MobPosition(3).x == 250);
            Assert.True((MobNode(3).GetComponent<PeltaRen.MobMove>().hotFixEx as MobMove).IsFacingRight());
            var face = Packet(308);
            face.WriteInt(3);
            face.WriteBool(false);
            Receive(face, () => !(MobNode(3).GetComponent<PeltaRen.MobMove>().hotFixEx as MobMove).IsFacingRight());

            // ←240 plays the motion the main client chose
            var motion = Packet(240);
            motion.WriteInt(3);
            motion.WriteUTF("hit1");
            Receive(motion, () => ShownFrame(3).StartsWith("/Mob/0100100/hit1."));

            // a client that does not run the mobs never drives them
            EngineLoop.Run(20);
            // No 306 or 240 request was ever sent by this client.
            Assert.DoesNotContain(server.Received, r => r.Command == 306 || r.Command == 240);
        }

        [Fact]
        public void ArrowSkillHitsShowPooledEffectsOnTheMob()
        {
            BuildMap();
            ConnectChannel();
            Receive(Packet(82), () => !GyUtils.IsMainClient());
            Spawn(6, 100100, 400);
            Transform effect = gamePanel.transform.Find("effect");

            // ←31 of skill 3111003 (a critical blow): its special and tile nodes play at the mob, then idle for the next hit
            Receive(ArrowHit(6, 3111003), () => effect.Find("Skill_3111003_Special") != null && effect.Find("Skill_3111003_Tile") != null);
            // The special node is placed at the mob's own anchored position.
            Assert.Equal(MobPosition(6), ((RectTransform)effect.Find("Skill_3111003_Special")).anchoredPosition);
            Assert.True(RunUntil(() => effect.Find("NoCri") != null, 5));
            // Finished nodes are renamed with an _Idle suffix instead of being destroyed.
            Assert.True(RunUntil(() => effect.Find("Skill_3111003_Special_Idle") != null && effect.Find("Skill_3111003_Tile_Idle") != null, 100));

            // the next hit takes the idle nodes again
            Receive(ArrowHit(6, 3111003), () => effect.Find("Skill_3111003_Special") != null);
            // Only two Skill_ nodes exist after the second hit, so the idle ones were reused and
            // none were added.
            Assert.Equal(2, effect.Cast<Transform>().Count(t => t.name.StartsWith("Skill_")));
        }

        [Fact]
        public void BuffsTintAndHoldTheMob()
        {
            BuildMap();
            ConnectChannel();
            Receive(Packet(81), () => GyUtils.IsMainClient());
            Spawn(2, 100100, 400);
            var mobMove = MobNode(2).GetComponent<PeltaRen.MobMove>().hotFixEx as MobMove;

            // ←117 cold beam freezes it (ice blue, no walking), poison turns it green over the ice
            var freeze = Packet(117);
            freeze.WriteInt(2);
            freeze.WriteInt(2201004);
            freeze.WriteSByte(1);
            Receive(freeze, () => mobMove.isFrozen);
            // Cold beam 2201004 tints the mob (0, 200/255, 1). Tint drops the alpha, so the
            // fade-in does not affect the comparison.
            Assert.Equal(new Color(0, 200 / 255f, 1), Tint(2));
            float x = MobPosition(2).x;
            EngineLoop.Run(20);
            // After 20 steps, x is unchanged while the mob is frozen.
            Assert.Equal(x, MobPosition(2).x);
            var poison = Packet(117);
            poison.WriteInt(2);
            poison.WriteInt(2101005);
            poison.WriteSByte(1);
            // Poison 2101005 added on top of the ice shows green.
            Receive(poison, () => Tint(2) == Color.green);

            // ←118 lifts them one by one; the colour falls back to what is left
            var thaw = Packet(118);
            thaw.WriteInt(2);
            thaw.WriteInt(2201004);
            // Packet 118 names the buff by skill id. Lifting the freeze leaves the poison's green.
            Receive(thaw, () => !mobMove.isFrozen);
            Assert.Equal(Color.green, Tint(2));
            var cure = Packet(118);
            cure.WriteInt(2);
            cure.WriteInt(2101005);
            Receive(cure, () => Tint(2) == Color.white);
            // With both lifted, the tint is white and Mob.buffs is empty.
            Assert.Empty(MobNode(2).GetComponent<PeltaRen.Mob>().buffs);
        }

        [Fact]
        public void MainClientMobAttacksPlayersInRangeAndCastsItsSkill()
        {
            BuildMap();
            ConnectChannel();
            Receive(Packet(81), () => GyUtils.IsMainClient());
            // p2 stands at x 340, 60 from the mob spawned at 400.
            Player("p2", 340);
            Spawn(9, 2230100, 400);

            // a mob attacks only once it was hit; its attack reaches the player in front of it
            Receive(Damage(9, 30), () => (MobNode(9).GetComponent<PeltaRen.Mob>().hotFixEx as Mob).isAttacked);
            // Within 600 steps the attack reaches p2. Its requests then read in order: 278, 277,
            // 302.
            Assert.True(RunUntil(() => server.Received.Exists(r => r.Command == 277), 600), "the mob never hit the player");
            var effect = Expect(278).Body();
            Assert.Equal(2230100, effect.ReadInt());
            Assert.Equal("attack1", effect.ReadUTF());
            // Request 277 names the hurt player, the mob's uid, its index and the attack used.
            var hurt = Expect(277).Body();
            Assert.Equal("p2", hurt.ReadUTF());
            Assert.Equal("mob-9", hurt.ReadUTF());
            Assert.Equal(9, hurt.ReadInt());
            Assert.Equal("attack1", hurt.ReadUTF());
            Assert.Equal(2230100, Expect(302).Body().ReadInt());

            // its Wz skill 100 is cast on its own timer: skill motion, then the request with the skill's place in info/skill
            Assert.True(RunUntil(() => server.Received.Exists(r => r.Command == 353), 600), "the mob never cast its skill");
            var skill = Expect(353).Body();
            Assert.Equal("mob-9", skill.ReadUTF());
            Assert.Equal(9, skill.ReadInt());
            Assert.Equal(0, skill.ReadInt());
        }

        [Fact]
        public void MobSkillBallAndAreaHitThePlayerOnlyOnTheMainClient()
        {
            BuildMap();
            ConnectChannel();
            Receive(Packet(81), () => GyUtils.IsMainClient());
            // p2 stands at x 300, 100 to the left of the mob.
            Player("p2", 300);
            Spawn(4, 2230100, 400);

            // ←276: the ball flies from the mob along its facing and hits the player in its way
            var shoot = Packet(276);
            // Ball id 77 gives the node its name, Shoot_Skill_77. The mob index and the attack
            // name follow.
            shoot.WriteInt(77);
            shoot.WriteInt(4);
            shoot.WriteUTF("attack2");
            Receive(shoot, () => GameObject.Find("GameCanvas/GamePanel/effect/Shoot_Skill_77") != null);
            Assert.Equal(2230100, Expect(278).Body().ReadInt());
            var hurt = Expect(277).Body();
            Assert.Equal("p2", hurt.ReadUTF());
            Assert.Equal("mob-4", hurt.ReadUTF());
            Assert.Equal(4, hurt.ReadInt());
            Assert.Equal("attack2", hurt.ReadUTF());
            // The ball node is gone within 5 after the hit.
            Assert.True(RunUntil(() => GameObject.Find("GameCanvas/GamePanel/effect/Shoot_Skill_77") == null, 5));

            // ←281: a warning where it falls, then the check over that area
            var area = Packet(281);
            area.WriteInt(4);
            area.WriteUTF("attack2");
            area.WriteInt(100);
            area.WriteInt(100);
            area.WriteInt(0);
            area.WriteInt(200);
            area.WriteInt(300);
            area.WriteInt(-310);
            // The warning node is named after mob id 2230100. The area check then sends 278 and a
            // 277 naming p2.
            Receive(area, () => GameObject.Find("GameCanvas/GamePanel/effect/MobSkillAreaWarning_2230100") != null);
            var areaEffect = Expect(278).Body();
            Assert.Equal(2230100, areaEffect.ReadInt());
            Assert.Equal("attack2", areaEffect.ReadUTF());
            var areaHurt = Expect(277).Body();
            Assert.Equal("p2", areaHurt.ReadUTF());

            // another client only shows the ball
            Receive(Packet(82), () => !GyUtils.IsMainClient());
            shoot = Packet(276);
            shoot.WriteInt(78);
            shoot.WriteInt(4);
            shoot.WriteUTF("attack2");
            Receive(shoot, () => GameObject.Find("GameCanvas/GamePanel/effect/Shoot_Skill_78") != null);
            Assert.True(RunUntil(() => GameObject.Find("GameCanvas/GamePanel/effect/Shoot_Skill_78") == null, 10));
            EngineLoop.Run(5);
            // There are still only two 277 requests, one from ball 77 and one from the area. Ball
            // 78 on the other client added none.
            Assert.Equal(2, server.Received.FindAll(r => r.Command == 277).Count);
        }

        /// <summary>In the game: the mob gauge that MapLoader puts in CharUI.</summary>
        public class InGame : InGameTest
        {
            [Fact]
            public void HitMobShowsDamageAndHpThenDies()
            {
                EnterGame();
                Transform gage = FindNode("UICanvas/CharUI/MobGagePanel");
                Receive(Packet(81), () => GyUtils.IsMainClient());
                Receive(SpawnMobPacket(5, 100100, 400, -400), () => MobNode(5)?.GetComponent<MobAnimateFrame>() != null);
                Assert.True(RunUntil(() => ShownFrame(5) != null, 20));

                // ←31: the hit motion (told to the others) and one number per blow, red for normal ones
                Transform numbers = MapLoader.Instance.ShowHeadNumberRoot;
                // Blows of 12 and 7 appear as separate nodes: NoRed/1 for the 12 comes first, and
                // NoRed/7 for the second blow appears only later, within 30.
                Receive(Damage(5, 12, 7), () => numbers.Find("NoRed") != null);
                Assert.True(RunUntil(() => ShownFrame(5).StartsWith("/Mob/0100100/hit1."), 5), ShownFrame(5));
                // The hit motion is passed to the others through request 240 as mob-5/5/hit1.
                Assert.True(RunUntil(() => server.Received.Exists(r => r.Command == 240 && SentMotion(r) == "mob-5/5/hit1"), 50));
                Assert.NotNull(numbers.Find("NoRed/1"));
                // The hit sound's path is the mob id followed by .Damage.
                Assert.Equal("/Mob/0100100.Damage", PlayedSound);
                Assert.True(RunUntil(() => numbers.Find("NoRed/7") != null, 30));

                // ←316: the gauge shows the mob's name and what is left
                var hp = Packet(316);
                hp.WriteInt(5);
                hp.WriteLong(81);
                hp.WriteLong(100);
                // 81 of 100 is stored on the Mob as hp, and the gauge is enabled and shows the
                // mob's name.
                Receive(hp, () => gage.GetComponent<MobGagePanel>().enabled);
                Assert.Equal("蜗牛", gage.Find("MobName").GetComponent<Text>().text);
                Assert.Equal(81, (MobNode(5).GetComponent<PeltaRen.Mob>().hotFixEx as Mob).hp);

                // ←32: the death motion plays to its end, then the mob is gone
                var die = Packet(32);
                die.WriteInt(5);
                Receive(die, () => ShownFrame(5).StartsWith("/Mob/0100100/die1."));
                Assert.Equal("/Mob/0100100.Die", PlayedSound);
                // After die1 starts and the Die sound plays, the node is removed within 50.
                Assert.True(RunUntil(() => MobNode(5) == null, 50));
            }
        }
    }
}
