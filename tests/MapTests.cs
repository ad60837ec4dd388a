using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A test that starts in the game: the scene nodes the login scene and the login map leave (cameras, canvases, CharUI),
    /// the channel socket open, and ←12 (enter game) received, as after EnterGame's →12.
    /// </summary>
    public abstract class InGameTest : GameTest
    {
        protected const string MyUid = "10001";
        protected const int Henesys = 100000000;
        protected const int HenesysHouse = 100000001;

        // The nodes of the login scene that the in-game code looks up (MapLoader, CameraMove, PlayerMoveController)
        private const string Scene = @"
GameCanvas | Canvas
GameCanvas/GamePanel | RectTransform sizeDelta=800,600
UICanvas | Canvas
UICanvas/UIPanel
UICanvas/AnnouncementPanel
FrameCanvas | Canvas
FrameCanvas/Frame/Common.frame
GameCamera tag=MainCamera | Camera orthographicSize=300 | Cinemachine.CinemachineBrain | HotFix_Project.CameraMove
""CM vcam1"" | Cinemachine.CinemachineVirtualCamera
Init";

        /// <summary>Enters the game on this map: my player (uid 10001, channel index 1) appears at spawn point 0.</summary>
        protected void EnterGame(int mapId = Henesys)
        {
            LoadResources();
            LayoutLoader.Parse(Scene, "in-game scene", true);
            // the login map (MapLoader.InitCharUI) leaves CharUI under UICanvas
            GyUtils.Instance.InstantiateGameObject("Assets/Editor/HotFixResources/Prefabs/CharUI.prefab", GameObject.Find("UICanvas")).name = "CharUI";
            ConnectChannel();
            // EnterGame fades to black before it sends →12
            GyUtils.Instance.FadeIn(null);

            var dos = new DataOutputStream();
            dos.WriteShort(12);
            dos.WriteInt(mapId);
            dos.WriteShort(0);
            dos.WriteLong(150);
            dos.WriteLong(300);
            WriteCharacter(dos, MyUid, 1, "Maple", 0, 0);
            Receive(dos, () => null != GyUtils.Instance.FindMyPlayer() && MapLoader.Instance.IsLoaded && PeltaRen.FadeInOut.IsFadeOut);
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
            dos.WriteFloat(x);
            dos.WriteFloat(y);
            dos.WriteShort(0);
        }

        protected static GameObject My => GyUtils.Instance.FindMyPlayer();

        protected static RectTransform MyRt => (RectTransform)My.transform;

        protected static Transform GamePanel => GameObject.Find("GameCanvas/GamePanel").transform;

        public override void Dispose()
        {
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

            Assert.Equal(Henesys, PeltaRen.GlobalCache.MapId);
            Assert.NotNull(GamePanel.Find("back"));
            Assert.Equal(8, Enumerable.Range(0, 8).Count(i => GamePanel.Find("layer_" + i) != null));
            Assert.Equal(new[] { "1", "2", "3" }, GamePanel.Find("layer_0/fh").Cast<Transform>().Select(t => t.name).ToArray());
            Assert.NotNull(GamePanel.Find("layer_0/tile/tile-0"));
            Assert.NotNull(GamePanel.Find("layer_0/obj/Obj.houseGS.house0.basic.0"));
            Assert.NotNull(GamePanel.Find("ladderRope/1"));
            Assert.Equal(new[] { "sp", "out00" }, GamePanel.Find("portal").Cast<Transform>().Select(t => t.name).ToArray());

            // my player stands on the ground at spawn point 0 (Wz -200, 100)
            Assert.Equal(MyUid, PeltaRen.GlobalCache.SelectedCharacterUid);
            Assert.Equal(new Vector2(200, -400), MyRt.anchoredPosition);
            Assert.Equal("[50/100]", GameObject.Find("UICanvas/CharUI/BottomStat/Gauge/HpText").GetComponent<Text>().text);
        }
    }
}
