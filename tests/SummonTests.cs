/*
 * Drives the client with hand-built server packets and checks the summon objects it puts under the
 * game panel's effect node. Summon finds a summon by skill id and owner uid, and Frame reads its
 * current sprite name, which the assertions use as the animation frame. The octopus test follows
 * one summon from its appearance, through an attack that makes the client send a shot, to its
 * removal. The puppet test covers mob hits reported by the main client, a motion packet, a
 * repeated use packet and a use packet for an absent player.
 */
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.CombatPackets;

namespace Tests
{
    public class SummonTests : InGameTest
    {
        /// <summary>
        /// Each summon is addressed by skill id and owner uid, and the tests treat a null result as
        /// no such summon, both when waiting for it to appear and when waiting for it to go.
        /// </summary>
        private static Transform Summon(int skillId, string uid) => GamePanel.Find($"effect/summon_{skillId}_{uid}");

        private static string Frame(Transform summon)
        {
            // The first Image under the summon carries the animation, and its sprite name, such as
            // the summoned.0.png path below, identifies the frame.
            Sprite sprite = summon.GetComponentInChildren<Image>().sprite;
            return sprite == null ? null : sprite.name;
        }

        [Fact]
        public void OctopusSummonAttacksEveryFewSecondsAndGoes()
        {
            EnterGame();

            // ←348: the octopus (5211001) appears where the server says, facing like me
            var use = Packet(348);
            use.WriteUTF(MyUid);
            use.WriteInt(5211001);
            use.WriteSByte(1);
            // These two floats come back as the summon's anchoredPosition (150, -400).
            use.WriteFloat(150);
            use.WriteFloat(-400);
            use.WriteInt(5);
            Receive(use, () => Summon(5211001, MyUid) != null);
            Assert.Equal("/Skill/521/skill.5211001.summon.summoned.0.png", Frame(Summon(5211001, MyUid)));
            Assert.Equal(new Vector2(150, -400), ((RectTransform)Summon(5211001, MyUid).transform).anchoredPosition);
            // The summon starts on frame 0 of its summoned animation and then moves on to its
            // stand frames.
            Assert.True(RunUntil(() => Frame(Summon(5211001, MyUid)).StartsWith("/Skill/521/skill.5211001.summon.stand."), 20));

            // every 3 s it attacks; on the attack's fifth frame my client sends the summon's shot (→116 skill, level, offset)
            Assert.True(RunUntil(() => server.Received.Exists(r => r.Command == 116), 200));
            // Expect(116) is called only after the wait above has seen a packet with that command.
            var shot = Expect(116).Body();
            Assert.Equal(5211001, shot.ReadInt());
            Assert.Equal(1, shot.ReadSByte());
            Assert.Equal(0, shot.ReadInt());
            // By the time the shot has gone out, the summon is showing an attack1 frame.
            Assert.StartsWith("/Skill/521/skill.5211001.summon.attack1.", Frame(Summon(5211001, MyUid)));

            // after its 5 s it plays its death and goes
            Assert.True(RunUntil(() => Summon(5211001, MyUid) == null, 200));
        }

        [Fact]
        public void PuppetDrawsTheMobsAndReportsTheirHits()
        {
            EnterGame();
            // The wait holds until this client is the main client, which is the client the hit
            // report below comes from.
            Receive(Packet(81), () => GyUtils.IsMainClient());
            // Mob 3 is placed at x 330, which is 30 units from the puppet's x of 300.
            Receive(SpawnMobPacket(3, 100100, 330, -400), () => GyUtils.Instance.FindMob(3) != null && GyUtils.Instance.FindMob(3).GetComponent<MobAnimateFrame>() != null);

            // ←317: the puppet (3111002) stands where the server says
            var use = Packet(317);
            // Unlike 348, this use packet carries no sbyte between the skill id and the position.
            use.WriteUTF(MyUid);
            use.WriteInt(3111002);
            use.WriteFloat(300);
            use.WriteFloat(-400);
            use.WriteInt(60);
            Receive(use, () => Summon(3111002, MyUid) != null);
            Assert.Equal("/Skill/311/skill.3111002.summon.summoned.0.png", Frame(Summon(3111002, MyUid)));

            // the main client reports each mob that reaches it (→319)
            Assert.True(RunUntil(() => server.Received.Exists(r => r.Command == 319), 300), "the puppet was never hit");
            var hit = Expect(319).Body();
            // The hit body is read in this order: "mob-3", then mob id 3, then the owner uid, then
            // the skill id.
            Assert.Equal("mob-3", hit.ReadUTF());
            Assert.Equal(3, hit.ReadInt());
            Assert.Equal(MyUid, hit.ReadUTF());
            Assert.Equal(3111002, hit.ReadInt());

            // ←320 plays the motion the server says; ←318 does not make a second puppet
            var motion = Packet(320);
            motion.WriteUTF(MyUid);
            motion.WriteInt(3111002);
            motion.WriteUTF("hit");
            Receive(motion, () => Frame(Summon(3111002, MyUid)).StartsWith("/Skill/311/skill.3111002.summon.hit."));
            var check = Packet(318);
            check.WriteUTF(MyUid);
            check.WriteInt(3111002);
            check.WriteFloat(0);
            check.WriteFloat(-400);
            check.WriteInt(60);
            // The condition is already true, so EngineLoop.Run(3) gives the client frames to
            // handle 318. The puppet keeps x 300 although 318 carries x 0, and there is still only
            // one SkillSummon_3111002.
            Receive(check, () => true);
            EngineLoop.Run(3);
            Assert.Equal(300, ((RectTransform)Summon(3111002, MyUid).transform).anchoredPosition.x);
            Assert.Single(Object.FindObjectsOfType<SkillSummon_3111002>());

            // a summon for a player not in the map is not made
            var stranger = Packet(317);
            // "30003" is no player in the map, so no summon node named after it appears.
            stranger.WriteUTF("30003");
            stranger.WriteInt(3111002);
            stranger.WriteFloat(0);
            stranger.WriteFloat(-400);
            stranger.WriteInt(60);
            Receive(stranger, () => true);
            EngineLoop.Run(3);
            Assert.Null(Summon(3111002, "30003"));
        }
    }
}
