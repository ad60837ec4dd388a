using HotFix_Project;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using CharacterBean = PeltaRen.CharacterBean;

namespace Tests
{
    public class StatTests : ItemsTest
    {
        // the stat window (an AP button per stat, the level-up button) and the bottom gauges
        private const string StatPanel = @"
UICanvas | Canvas
UICanvas/CharUI/CharStatPanel/Strength | Text
UICanvas/CharUI/CharStatPanel/Strength/Stat.BtApUp.normal.0 | Image | PeltaRen.ButtonEffect | PeltaRen.StatUpByAp
UICanvas/CharUI/CharStatPanel/Luck | Text
UICanvas/CharUI/CharStatPanel/Luck/Stat.BtApUp.normal.0 | Image | PeltaRen.ButtonEffect | PeltaRen.StatUpByAp
UICanvas/CharUI/CharStatPanel/Ap | Text
UICanvas/CharUI/CharStatPanel/Level | Text
UICanvas/CharUI/CharStatPanel/Hp | Text
UICanvas/CharUI/CharStatPanel/BtLevelUp | Image | PeltaRen.LevelUp
UICanvas/CharUI/BottomStat/Gauge/HpBar | Image
UICanvas/CharUI/BottomStat/Gauge/MpBar | Image
UICanvas/CharUI/BottomStat/Gauge/HpText | Text
UICanvas/CharUI/BottomStat/Gauge/ExpBar | Image
UICanvas/CharUI/BottomStat/Gauge/ExpText | Text
GameCanvas/GamePanel
";

        /// <summary>The stat window as MapLoader.InitCharUI leaves it: the AP buttons run the hot-fix StatUpByAp.</summary>
        private void EnterStatPanel()
        {
            Enter(StatPanel);
            new MapLoader(GameObject.Find("GameCanvas/GamePanel"), 100000000);
            foreach (var item in GameObject.Find("UICanvas/CharUI/CharStatPanel").GetComponentsInChildren<PeltaRen.StatUpByAp>())
            {
                var go = item.gameObject;
                Object.DestroyImmediate(item);
                go.AddComponent<StatUpByAp>();
            }
            EngineLoop.Step();
        }

        /// <summary>A press and release, as the player taps the sprite button.</summary>
        private static void Press(string path)
        {
            GameObject go = Node(path);
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
        }

        [Fact]
        public void ApRaisesAStatThroughTheServer()
        {
            EnterStatPanel();
            me.ap = 3;
            Press("UICanvas/CharUI/CharStatPanel/Strength/Stat.BtApUp.normal.0");
            Expect(50);

            // ←50: the new strength and the AP left
            var reply = Packet(50);
            reply.WriteShort(5);
            reply.WriteShort(2);
            Receive(reply, () => me.ap == 2);
            Assert.Equal(5, me.characterStatsBean.strength);
            Assert.Equal("5", TextOf("UICanvas/CharUI/CharStatPanel/Strength").text);
            Assert.Equal("2", TextOf("UICanvas/CharUI/CharStatPanel/Ap").text);

            // a second press within half a second is ignored; after it, luck asks too
            EngineLoop.Run(30);
            Press("UICanvas/CharUI/CharStatPanel/Luck/Stat.BtApUp.normal.0");
            Press("UICanvas/CharUI/CharStatPanel/Luck/Stat.BtApUp.normal.0");
            Expect(53);
            EngineLoop.Run(5);
            Assert.Single(server.Received, r => r.Command == 53);
            AssertNoErrors();
        }

        [Fact]
        public void NoApNoRaise()
        {
            EnterStatPanel();
            me.ap = 0;
            Press("UICanvas/CharUI/CharStatPanel/Strength/Stat.BtApUp.normal.0");
            Assert.Equal("能力点数不足", Alert("AlertError").transform.Find("Text").GetComponent<Text>().text);
            EngineLoop.Run(5);
            Assert.DoesNotContain(server.Received, r => r.Command == 50);
            AssertNoErrors();
        }

        [Fact]
        public void LevelUpAsksAndTheReplyFillsTheGauges()
        {
            EnterStatPanel();
            Press("UICanvas/CharUI/CharStatPanel/BtLevelUp");
            Expect(49);

            // ←49: uid, level, ap, sp, max hp, max mp, exp, exp to the next level
            var reply = Packet(49);
            reply.WriteUTF(MyUid);
            reply.WriteShort(11);
            reply.WriteShort(5);
            reply.WriteShort(3);
            reply.WriteLong(200);
            reply.WriteLong(150);
            reply.WriteLong(40);
            reply.WriteLong(100);
            Receive(reply, () => me.level == 11);
            Assert.Equal(5, me.ap);
            Assert.Equal(200, me.characterStatsBean.hp);
            Assert.Equal("11", TextOf("UICanvas/CharUI/CharStatPanel/Level").text);
            Assert.Equal("200 / 200", TextOf("UICanvas/CharUI/CharStatPanel/Hp").text);
            Assert.Equal("[40/100]", TextOf("UICanvas/CharUI/BottomStat/Gauge/ExpText").text);
            Assert.Equal(0.4f, GameObject.Find("UICanvas/CharUI/BottomStat/Gauge/ExpBar").GetComponent<Image>().fillAmount, 3);
            // the level-up effect plays its frames over my player, then waits as "Idle"
            Assert.NotNull(me.transform.Find("AnimationEffect/LevelUpAnimation"));
            Assert.True(RunUntil(() => me.transform.Find("AnimationEffect/Idle") != null, 50));
            AssertNoErrors();
        }

        [Theory]
        [InlineData(200, "20000000")]
        [InlineData(248, "1940344675")]
        public void FromLevel200TheMesoCostIsConfirmedFirst(short level, string cost)
        {
            EnterStatPanel();
            me.level = level;
            Press("UICanvas/CharUI/CharStatPanel/BtLevelUp");
            GameObject confirm = Alert("AlertBlueConfirm");
            Assert.Contains("#g" + cost + "#k", confirm.transform.Find("Text").GetComponent<Text>().text);
            EngineLoop.Run(5);
            Assert.DoesNotContain(server.Received, r => r.Command == 49);
            confirm.transform.Find("BtYes").GetComponent<Button>().onClick.Invoke();
            Expect(49);
            AssertNoErrors();
        }

        [Fact]
        public void PartyMembersShowAnHpMpBarOverhead()
        {
            EnterStatPanel();
            GameObject mate = GyUtils.Instance.CreatePlayer("2");
            mate.AddComponent<CharacterBean>().uid = "2";

            // ←144: uid, hp, max hp, mp, max mp
            var bar = Packet(144);
            bar.WriteUTF("2");
            bar.WriteLong(50);
            bar.WriteLong(100);
            bar.WriteLong(25);
            bar.WriteLong(100);
            Receive(bar, () => mate.transform.Find("HpMpBar") != null);
            Transform hpMpBar = mate.transform.Find("HpMpBar");
            EngineLoop.Run(30);
            Assert.Equal(0.5f, hpMpBar.GetChild(0).GetComponent<Image>().fillAmount, 3);
            Assert.Equal(0.25f, hpMpBar.GetChild(1).GetComponent<Image>().fillAmount, 3);

            // a later ←144 moves the same bar
            var healed = Packet(144);
            healed.WriteUTF("2");
            healed.WriteLong(100);
            healed.WriteLong(100);
            healed.WriteLong(25);
            healed.WriteLong(100);
            Receive(healed, () => hpMpBar.GetChild(0).GetComponent<Image>().fillAmount > 0.99f);
            Assert.Single(mate.GetComponentsInChildren<HpMpBar>());

            // ←145 takes it away
            var remove = Packet(145);
            remove.WriteUTF("2");
            Receive(remove, () => mate.transform.Find("HpMpBar") == null);
            AssertNoErrors();
        }
    }
}
