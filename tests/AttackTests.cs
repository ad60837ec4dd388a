using HotFix_Project;
using UnityEngine;
using Xunit;
using static Tests.CombatPackets;

namespace Tests
{
    /// <summary>Shots of players in the map (Henesys, my player at (200, -400) on foothold 1) and what they hit.</summary>
    public class AttackTests : InGameTest
    {
        /// <summary>
        /// My facing decides which side of my player counts as in front when the snail is placed.
        /// </summary>
        private static bool MyFacingRight => (My.GetComponent<PeltaRen.CharacterLoader>().hotFixEx as CharacterLoader).IsFacingRight();

        private static Transform Effect => GamePanel.Find("effect");

        /// <summary>A snail standing still (this client does not run the mobs) 100 in front of my player.</summary>
        private void MobInFront(int index)
        {
            // Waits until this client is no longer the main client, so the snail spawned next is
            // not run here and stays where it is put.
            Receive(Packet(82), () => !GyUtils.IsMainClient());
            // My player stands at x = 200, so 100 in front is 300 when facing right and 100 when
            // facing left. Waits until the mob has its animator, not just its node.
            Receive(SpawnMobPacket(index, 100100, (short)(MyFacingRight ? 300 : 100), -400), () => GyUtils.Instance.FindMob(index) != null && GyUtils.Instance.FindMob(index).GetComponent<MobAnimateFrame>() != null);
            EngineLoop.Run(2);
        }

        private static DataOutputStream Bullet(string uid, int bulletId, int itemId)
        {
            var dos = Packet(114);
            dos.WriteUTF(uid);
            dos.WriteInt(bulletId);
            dos.WriteShort(400);
            dos.WriteInt(itemId);
            return dos;
        }

        private static DataOutputStream SkillBall(string uid, int skillId, int ballId)
        {
            var dos = Packet(116);
            dos.WriteUTF(uid);
            dos.WriteInt(skillId);
            dos.WriteSByte(1);
            dos.WriteSByte(3);
            dos.WriteShort(350);
            dos.WriteInt(ballId);
            dos.WriteInt(0);
            return dos;
        }

        [Fact]
        public void MyThrownStarHitsTheMobInFront()
        {
            EnterGame();
            MobInFront(6);

            // ←114 (my shot, echoed by the server): the star flies from my hand with the item's bullet frames
            Receive(Bullet(MyUid, 501, 2070000), () => Effect.Find("Bullet_501") != null);
            // The sprite path is built from the item id: 2070000 gives folder 0207 and file
            // 02070000, zero-padded to eight digits.
            Assert.StartsWith("/Item/Consume/0207/02070000.bullet.", Effect.Find("Bullet_501").GetComponent<UnityEngine.UI.Image>().sprite.name);

            // it reaches the snail: the hit request, and the bullet goes back to idle
            var hit = Expect(28).Body();
            // The hit names the mob spawned by MobInFront(6): uid "mob-6", then index 6.
            Assert.Equal("mob-6", hit.ReadUTF());
            Assert.Equal(6, hit.ReadInt());
            // ←211 carries the bullet id 501 sent in the shot.
            Assert.Equal(501, Expect(211).Body().ReadInt());
            Assert.Null(Effect.Find("Bullet_501"));
            // The idle bullet must lose its collision check, or it would go on hitting things.
            Assert.Null(Effect.Find("Bullet_Idle").GetComponent<BulletCollisionCheck>());
        }

        [Fact]
        public void MySkillBallHitsTheMobInFront()
        {
            EnterGame();
            MobInFront(8);

            // ←116: energy bolt's ball (skill/2001004/ball) flies and hits: the hit effect, the mob hit, the ball removed
            Receive(SkillBall(MyUid, 2001004, 601), () => Effect.Find("Shoot_Skill_601") != null);
            var effect = Expect(105).Body();
            Assert.Equal(2001004, effect.ReadInt());
            // The 3 is the sbyte written as 3 in SkillBall; the skill id comes back with it.
            Assert.Equal(3, effect.ReadSByte());
            var hit = Expect(106).Body();
            Assert.Equal("mob-8", hit.ReadUTF());
            Assert.Equal(8, hit.ReadInt());
            Assert.Equal(2001004, hit.ReadInt());
            Assert.Equal(3, hit.ReadSByte());
            Assert.Equal(601, Expect(211).Body().ReadInt());
        }

        [Fact]
        public void OtherPlayersShotsAreShownButNotReported()
        {
            EnterGame();
            Enters("20002", "Other");
            MobInFront(4);

            // their star and ball fly through the snail; only the shooter's own client reports hits
            Receive(Bullet("20002", 502, 2070000), () => Effect.Find("Bullet_502") != null);
            Receive(SkillBall("20002", 2001004, 602), () => Effect.Find("Shoot_Skill_602") != null);
            // 60 frames give both shots time to reach and pass the snail, so a hit report, had one
            // been sent, would be there.
            EngineLoop.Run(60);
            // 28, 106 and 211 are the reports my own shots send in the tests above.
            Assert.DoesNotContain(server.Received, r => r.Command == 28 || r.Command == 106 || r.Command == 211);

            // ←105: the hit effect of their skill where the server says
            var hitEffect = Packet(105);
            hitEffect.WriteInt(2001004);
            hitEffect.WriteSByte(1);
            hitEffect.WriteFloat(0);
            hitEffect.WriteFloat(0);
            hitEffect.WriteBool(false);
            Receive(hitEffect, () => Effect.Find("PlaySkillHitAnimate_2001004") != null);

            // a shot of a player not in the map shows nothing
            Receive(Bullet("30003", 503, 2070000), () => true);
            EngineLoop.Run(2);
            Assert.Null(Effect.Find("Bullet_503"));
        }
    }
}
