using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class RankTests : GameTest
    {
        private static DataOutputStream Packet(short command, params int[] ints)
        {
            var dos = new DataOutputStream();
            dos.WriteShort(command);
            foreach (int i in ints)
            {
                dos.WriteInt(i);
            }
            return dos;
        }

        [Fact]
        public void FamePanelPagesThroughTheServer()
        {
            LoadResources();
            new GameObject("UICanvas");
            ConnectChannel();

            // ←333 opens the fame ranking, whose Start asks for page 0
            Receive(Packet(333, 2), () => GameObject.Find("UICanvas/RankPanel") != null);
            Assert.Equal(0, Expect(334).Body().ReadInt());
            Assert.Equal("人气排行榜", GameObject.Find("UICanvas/RankPanel/Title").GetComponent<Text>().text);

            GameObject.Find("UICanvas/RankPanel/BtnNext").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(1, Expect(334).Body().ReadInt());

            // at the last page the button only tells the player
            GameObject.Find("UICanvas/RankPanel/BtnNext").GetComponent<Button>().onClick.Invoke();
            EngineLoop.Run(20);
            Assert.Equal(2, server.Received.Count(r => r.Command == 334));
        }
    }
}
