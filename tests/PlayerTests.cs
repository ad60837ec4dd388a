using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PlayerTests : InGameTest
    {
        private static PlayerMoveController Mover => My.GetComponent<PlayerMoveController>();

        private static string Motion => My.GetComponent<PeltaRen.CharacterLoader>().characterMotion;

        [Fact]
        public void MyPlayerWalksOnTheFootholdAndSendsItsPosition()
        {
            EnterGame();
            var start = MyRt.anchoredPosition;

            Input.SetAxis("Horizontal", 1);
            EngineLoop.Run(40);
            Assert.Equal("walk", Motion);
            Assert.True(My.GetComponent<PeltaRen.CharacterLoader>().IsFacingRight());
            Assert.InRange(MyRt.anchoredPosition.x, start.x + 90, start.x + 110);
            Assert.Equal(-400, MyRt.anchoredPosition.y, 3);

            Input.SetAxis("Horizontal", 0);
            EngineLoop.Run(5);
            Assert.Equal("stand", Motion);
            // →15: the last position sent is where the player stands
            var sent = server.Received.Last(r => r.Command == 15).Body();
            Assert.Equal(MyRt.anchoredPosition, new Vector2(sent.ReadFloat(), sent.ReadFloat()));
        }
    }
}
