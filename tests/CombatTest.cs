using HotFix_Project;
using UnityEngine;
using static Tests.CombatPackets;

namespace Tests
{
    /// <summary>
    /// The in-game scene the combat jobs run in, built as MapLoader lays it out: GameCanvas/GamePanel with layer_7
    /// (reactor, fh, npc, mob, otherPlayers, myPlayer, pet, drop), effect and ShowHeadNumberRoot, one flat foothold
    /// (Wz id 1, x -500..500 at y 0, so view y -300), and the MapLoader of the map.
    /// </summary>
    public abstract class CombatTest : GameTest
    {
        protected GameObject gamePanel;
        protected Transform layer7;

        protected void BuildMap()
        {
            // Resources are loaded before the MapLoader is made, as the start leaves them.
            LoadResources();
            GameObject canvas = new GameObject("GameCanvas");
            GyUtils.Instance.InitRectTransform(canvas.transform as RectTransform);
            gamePanel = GyUtils.Instance.LoadNodeNotImage(canvas, "GamePanel");
            new MapLoader(gamePanel, 100000000);
            layer7 = GyUtils.Instance.LoadNodeNotImage(gamePanel, "layer_7").transform;
            foreach (string name in new[] { "reactor", "fh", "npc", "mob", "otherPlayers", "myPlayer", "pet", "drop" })
            {
                GyUtils.Instance.LoadNodeNotImage(layer7, name);
            }
            GyUtils.Instance.LoadNodeNotImage(gamePanel, "effect");
            GyUtils.Instance.LoadNodeNotImage(gamePanel, "ShowHeadNumberRoot");
            // The node name "1" is the foothold's Wz id and its key in footholdList.
            PeltaRen.Foothold foothold = GyUtils.Instance.LoadNodeNotImage(layer7.Find("fh"), "1").AddComponent<PeltaRen.Foothold>();
            foothold.x1 = -500;
            foothold.x2 = 500;
            // The list holds the hot-fix side of the component, reached through hotFixEx.
            MapLoader.Instance.footholdList[1] = foothold.hotFixEx as HotFix_Project.Foothold;
            EngineLoop.Step();
        }
    }

    /// <summary>Packets of the combat jobs, as the server sends them.</summary>
    public static class CombatPackets
    {
        /// <summary>←63 spawn of a mob standing on foothold 1 (view y -300 unless given) at view x.</summary>
        public static DataOutputStream SpawnMobPacket(int index, int mobId, short x, short y = -300)
        {
            var dos = new DataOutputStream();
            dos.WriteShort(63);
            // The index names the mob ("mob-3" for 3) and is sent again as an int.
            dos.WriteUTF("mob-" + index);
            dos.WriteInt(index);
            dos.WriteInt(mobId);
            dos.WriteLong(100);
            dos.WriteLong(100);
            dos.WriteShort(x);
            dos.WriteShort(y);
            // Foothold 1 is the one BuildMap places. It follows y, and y is written a second time
            // after it.
            dos.WriteShort(1);
            dos.WriteShort(y);
            // -400 and 400 lie inside the foothold's -500..500.
            dos.WriteShort(-400);
            dos.WriteShort(400);
            dos.WriteBool(false);
            dos.WriteBool(false);
            dos.WriteShort(0);
            dos.WriteInt(0);
            dos.WriteSByte(0);
            return dos;
        }
    }
}
