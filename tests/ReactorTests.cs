/*
 * Tests for map reactors. Spawn and Hit build the server packets that place a reactor and change
 * its state. Each test then follows the frames it shows by sprite name, and the packets the client
 * sends back. Reporting a break depends on the selected character uid matching the breaker.
 * Triggering from a landed drop is checked once the client has been made the main client.
 */
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.CombatPackets;

namespace Tests
{
    public class ReactorTests : CombatTest
    {
        /// <summary>
        /// Reactors are found by their index under layer_7/reactor, so a new spawn with the same
        /// index lands on the same path.
        /// </summary>
        private static GameObject ReactorNode(int index) => GameObject.Find("GameCanvas/GamePanel/layer_7/reactor/" + index);

        /// <summary>
        /// Null while the reactor has no sprite yet; the tests wait on this before checking frames.
        /// </summary>
        private static string ShownFrame(int index)
        {
            Sprite sprite = ReactorNode(index).GetComponentInChildren<Image>().sprite;
            return sprite == null ? null : sprite.name;
        }

        /// <summary>
        /// The body is index, reactor id 2000, name, x 400, y -300, a bool and the starting state.
        /// The id shows up zero-padded in frame names as /Reactor/0002000/.
        /// </summary>
        private static DataOutputStream Spawn(int index, sbyte state)
        {
            var dos = Packet(261);
            dos.WriteInt(index);
            dos.WriteInt(2000);
            dos.WriteUTF("box" + index);
            dos.WriteInt(400);
            dos.WriteInt(-300);
            dos.WriteBool(false);
            dos.WriteSByte(state);
            return dos;
        }

        /// <summary>
        /// The body is the index, the hitter's uid, the state hit and the state to go to.
        /// </summary>
        private static DataOutputStream Hit(int index, string by, sbyte state, sbyte nextState)
        {
            var dos = Packet(259);
            dos.WriteInt(index);
            dos.WriteUTF(by);
            dos.WriteSByte(state);
            dos.WriteSByte(nextState);
            return dos;
        }

        [Fact]
        public void ReactorTakesHitsAndItsBreakerReportsIt()
        {
            BuildMap();
            PeltaRen.GlobalCache.SelectedCharacterUid = "me";
            ConnectChannel();

            // ←261: the box stands on the foothold with its state-0 frame, hittable
            Receive(Spawn(1, 0), () => ReactorNode(1) != null && ShownFrame(1) != null);
            Assert.Equal("/Reactor/0002000/0.0.png", ShownFrame(1));
            Assert.True(ReactorNode(1).GetComponentInChildren<BoxCollider2D>().enabled);
            Assert.Equal(22, ReactorNode(1).GetComponentInChildren<BoxCollider2D>().gameObject.layer);

            // ←259: each hit plays the state's hit frames, then the next state
            Receive(Hit(1, "me", 0, 1), () => ShownFrame(1) == "/Reactor/0002000/0.hit.0.png");
            Assert.True(RunUntil(() => ShownFrame(1) == "/Reactor/0002000/0.hit.1.png", 20));
            Assert.True(RunUntil(() => ShownFrame(1) == "/Reactor/0002000/1.0.png", 20));
            // A state change that does not break the reactor reports nothing.
            Assert.DoesNotContain(server.Received, r => r.Command == 260);

            // the last hit leaves it broken (no event): the player who broke it tells the server
            Receive(Hit(1, "me", 1, 2), () => ShownFrame(1) == "/Reactor/0002000/0.hit.0.png");
            // After the break the collider is turned off, so the broken reactor can no longer be
            // hit.
            Assert.True(RunUntil(() => ShownFrame(1) == "/Reactor/0002000/2.0.png", 30));
            var broken = Expect(260).Body();
            Assert.Equal("me", broken.ReadUTF());
            Assert.Equal(1, broken.ReadInt());
            Assert.False(ReactorNode(1).GetComponentInChildren<BoxCollider2D>().enabled);
            Assert.True(RunUntil(() => ShownFrame(1) == "/Reactor/0002000/2.1.png", 20));
        }

        [Fact]
        public void DropLandingOnAReactorTriggersItFromTheMainClient()
        {
            BuildMap();
            ConnectChannel();
            // Packet 81 makes this client the main client, which is the one that reports a drop
            // touching a reactor.
            Receive(Packet(81), () => GyUtils.IsMainClient());
            Receive(Spawn(3, 0), () => ReactorNode(3) != null && ShownFrame(3) != null);

            // the drop lands where the box stands (its placeholder frame is one pixel at (-origin.x, origin.y))
            var drop = Packet(35);
            drop.WriteShort(1);
            drop.WriteInt(380);
            drop.WriteInt(-250);
            drop.WriteInt(4000000);
            drop.WriteUTF("d9");
            drop.WriteShort(1);
            // The test waits until the client has sent 39 for the drop; the reactor trigger 258
            // then carries the drop uid and reactor index 3.
            Receive(drop, () => server.Received.Exists(r => r.Command == 39));
            var trigger = Expect(258).Body();
            Assert.Equal("d9", trigger.ReadUTF());
            Assert.Equal(3, trigger.ReadInt());
        }

        [Fact]
        public void OnlyTheBreakerReportsAndASpawnReplacesTheSameIndex()
        {
            BuildMap();
            PeltaRen.GlobalCache.SelectedCharacterUid = "me";
            ConnectChannel();
            // Spawning straight into state 1 shows that state's first frame, with no hit frames
            // before it.
            Receive(Spawn(2, 1), () => ReactorNode(2) != null && ShownFrame(2) == "/Reactor/0002000/1.0.png");

            // broken by someone else: shown, not reported
            Receive(Hit(2, "p2", 1, 2), () => ShownFrame(2) == "/Reactor/0002000/2.0.png");
            EngineLoop.Run(10);
            Assert.DoesNotContain(server.Received, r => r.Command == 260);

            // a hit for an index not in the map changes nothing; a new spawn with the index replaces the old one
            Receive(Hit(9, "me", 0, 1), () => true);
            EngineLoop.Run(5);
            Receive(Spawn(2, 0), () => ShownFrame(2) == "/Reactor/0002000/0.0.png");
            // Only one reactor exists afterwards, so the spawn replaced index 2 instead of adding
            // a second one.
            Assert.Single(Object.FindObjectsOfType<Reactor>());
        }
    }
}
