using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Tests.CombatPackets;

namespace Tests
{
    public class SkillTests : InGameTest
    {
        private static Transform CharUI => GameObject.Find("UICanvas/CharUI").transform;

        /// <summary>
        /// Each job advancement has its own ScrollView_{tab}. Inactive rows are included, so a tab
        /// that is not shown can still be counted.
        /// </summary>
        private static PeltaRen.SkillItem[] Rows(int tab) =>
            CharUI.Find($"SkillPanel/ScrollView_{tab}/Viewport/Content").GetComponentsInChildren<PeltaRen.SkillItem>(true);

        /// <summary>
        /// ExecuteEvents sends straight to the object and skips raycasts, so the button needs no
        /// screen position or visibility.
        /// </summary>
        private static void PointerDown(GameObject go) =>
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);

        /// <summary>A press and release on a sprite button.</summary>
        private static void Click(GameObject go)
        {
            PointerDown(go);
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
        }

        /// <summary>
        /// ←99 is a short count, then per skill an int id and an sbyte level.
        /// </summary>
        private static DataOutputStream SkillList(params (int skillId, sbyte level)[] skills)
        {
            var dos = Packet(99);
            dos.WriteShort((short)skills.Length);
            foreach (var (skillId, level) in skills)
            {
                dos.WriteInt(skillId);
                dos.WriteSByte(level);
            }
            return dos;
        }

        /// <summary>
        /// ←102 is the user's uid, the skill id, level 1 as an sbyte, and the first-use flag.
        /// </summary>
        private static DataOutputStream UseSkill(string uid, int skillId, bool isFirstTime)
        {
            var dos = Packet(102);
            dos.WriteUTF(uid);
            dos.WriteInt(skillId);
            dos.WriteSByte(1);
            dos.WriteBool(isFirstTime);
            return dos;
        }

        [Fact]
        public void SkillWindowListsTheSkillsAndLevelsThemUp()
        {
            EnterGame();
            Transform panel = CharUI.Find("SkillPanel");

            // ←99: one row per skill, in the tab of its job advancement; opened by its key (←108: K), the window shows icon, name and level
            Receive(SkillList((1000, 1), (2001004, 3)), () => Rows(1).Length == 1);
            // ←108 is a short entry count, then per entry an sbyte type. Type 0 carries key, icon
            // and action name; type 2 carries key and skill id.
            Receive(Packet(108, (short)1, (sbyte)0, "K", "KeyConfig.icon.3", "Skill"), () => PeltaRen.GlobalCache.KeyBoardCache.ContainsKey("K"));
            Press(KeyCode.K);
            EngineLoop.Run(2);
            PeltaRen.SkillItem snail = Rows(0).Single(), bolt = Rows(1).Single();
            Assert.Equal(1000, snail.skillId);
            Assert.Equal("蜗牛投掷术", snail.skillNameNode.text);
            Assert.Equal("1", snail.skillLevelNode.text);
            // The icon path's folder is the skill id / 10000, padded to three digits: 1000 gives
            // "000", and 2001002 gives "200". The id itself is padded to seven digits.
            Assert.Equal("/Skill/000/skill.0001000.icon.png", snail.skillIcon.sprite.name);
            Assert.Equal("新手", panel.Find("Book/BookName").GetComponent<Text>().text);

            // the tab of the first advancement shows its rows and its book
            PointerDown(panel.Find("Tab/1").gameObject);
            EngineLoop.Run(2);
            Assert.True(panel.Find("ScrollView_1").gameObject.activeSelf);
            Assert.False(panel.Find("ScrollView_0").gameObject.activeSelf);
            Assert.Equal("魔法师", panel.Find("Book/BookName").GetComponent<Text>().text);
            Assert.Equal("能量箭", bolt.skillNameNode.text);
            Assert.Equal("3", bolt.skillLevelNode.text);
            // FindSkillItem finds a row by skill id whatever its tab.
            Assert.Equal(bolt, GyUtils.Instance.FindSkillItem(2001004));

            // the level-up button asks the server; a press within half a second of the last is ignored
            GameObject button = bolt.transform.Find("BtSpUp.normal.0").gameObject;
            Click(button);
            Assert.Equal(2001004, Expect(100).Body().ReadInt());
            // The second press comes within half a second, so →100 must still be counted once.
            Click(button);
            EngineLoop.Run(5);
            Assert.Single(server.Received.FindAll(r => r.Command == 100));
            // After 30 frames in all, the guard has passed and the third press is sent.
            EngineLoop.Run(25);
            Click(button);
            Assert.Equal(2001004, Expect(100).Body().ReadInt());

            // ←100: the new level and the SP left; ←98 sets the SP
            var up = Packet(100);
            up.WriteInt(2001004);
            up.WriteSByte(4);
            up.WriteShort(2);
            Receive(up, () => bolt.skillLevelNode.text == "4");
            Assert.Equal("2", CharUI.Find("SkillPanel/Sp").GetComponent<Text>().text);
            var sp = Packet(98);
            sp.WriteShort(5);
            Receive(sp, () => CharUI.Find("SkillPanel/Sp").GetComponent<Text>().text == "5");
            Assert.Equal(5, GyUtils.Instance.FindMyPlayerData().sp);

            // ←97: my job change shows the new job; ←99 again rebuilds the list
            var job = Packet(97);
            job.WriteUTF(MyUid);
            job.WriteInt(200);
            job.WriteLong(300);
            job.WriteLong(500);
            Receive(job, () => GyUtils.Instance.FindMyPlayerData().jobId == 200);
            Assert.Equal("魔法师", CharUI.Find("CharStatPanel/Job").GetComponent<Text>().text);
            Assert.Equal(500, (long)GyUtils.Instance.FindMyPlayerData().characterStatsBean.maxMp);
            // This ←99 lacks skill 1000, and tab 0 ends empty. The list is rebuilt, not merged.
            Receive(SkillList((2001004, 5)), () => Rows(0).Length == 0);
            EngineLoop.Run(2);
            Assert.Equal("5", Rows(1).Single().skillLevelNode.text);
        }

        [Fact]
        public void UsingASkillPlaysItsEffectAndItsBuffShowsUntilCancelled()
        {
            EnterGame();
            Transform animationEffect = My.transform.Find("AnimationEffect");

            // ←102: the skill's effect frames on the user, and the skill in use
            Receive(UseSkill(MyUid, 2001002, true), () => animationEffect.Find("PlaySkillEffectAnimate_2001002_0") != null);
            Assert.Equal(2001002, (My.GetComponent<PeltaRen.CharacterLoader>().hotFixEx as CharacterLoader).usingSkill.skillId);

            // ←103: its buff icon with the time-left mask filling up
            var buff = Packet(103);
            buff.WriteInt(2001002);
            buff.WriteSByte(1);
            buff.WriteInt(2);
            Receive(buff, () => CharUI.Find("BuffIconPanel/2001002") != null);
            Image mask = CharUI.Find("BuffIconPanel/2001002/Shader").GetComponent<Image>();
            Assert.True(RunUntil(() => mask.fillAmount > 0.5f, 100));
            Assert.Equal("/Skill/200/skill.2001002.icon.png", CharUI.Find("BuffIconPanel/2001002").GetComponent<Image>().sprite.name);

            // ←104: the buff ends; its icon goes
            var cancel = Packet(104);
            cancel.WriteUTF(MyUid);
            cancel.WriteInt(2001002);
            Receive(cancel, () => CharUI.Find("BuffIconPanel/2001002") == null);
        }

        [Fact]
        public void MovementSkillMovesMeAlongTheFootholdAndReportsWhere()
        {
            EnterGame();
            // I stand at x 60 on foothold 1 (view x -200..500, middle 150), turned right by a tap on the right arrow
            MyRt.anchoredPosition = new Vector2(60, -400);
            Input.SetAxis("Horizontal", 1);
            Assert.True(RunUntil(() => My.GetComponent<PeltaRen.CharacterLoader>().IsFacingRight(), 10));
            Input.SetAxis("Horizontal", 0);
            EngineLoop.Run(10);
            Assert.InRange(MyRt.anchoredPosition.x, 60, 100);

            // ←102 rush (1121006): within its range (level lt.x -200) ahead, I go to the foothold found there
            // (to its middle, as that is ahead) and tell the server where I am now
            Receive(UseSkill(MyUid, 1121006, true), () => server.Received.Exists(r => r.Command == 21));
            var moved = Expect(21).Body();
            // →21 is x then y as floats. x is the foothold's middle (150) and y stays near -400.
            Assert.Equal(150, moved.ReadFloat(), 0);
            Assert.InRange(moved.ReadFloat(), -401, -399);
            Assert.Equal(150, MyRt.anchoredPosition.x, 0);

            // the same skill used by someone else moves only them, and nothing is sent
            Enters("20002", "Other", 300);
            Receive(UseSkill("20002", 1121006, true), () => GyUtils.Instance.FindPlayer("20002").transform.Find("AnimationEffect/PlaySkillEffectAnimate_1121006_0") != null);
            EngineLoop.Run(5);
            // The one →21 is still the one from my own rush.
            Assert.Single(server.Received.FindAll(r => r.Command == 21));
        }
    

        [Fact]
        public void AttackAndSkillKeysHitTheMobsNextToMeThenIWalk()
        {
            EnterGame();
            // two snails standing still (this client does not run the mobs) on each side of me; heaven's hammer learnt,
            // on the Insert key of the quick slot, and the attack on the left Ctrl key (←108)
            Receive(Packet(82), () => !GyUtils.IsMainClient());
            foreach (int index in new[] { 1, 2 })
            {
                // The snails spawn at x 100 and x 200, both at y -400.
                Receive(SpawnMobPacket(index, 100100, (short)(100 * index), -400), () => GyUtils.Instance.FindMob(index) != null);
            }
            Receive(SkillList((1221011, 1)), () => GyUtils.Instance.FindSkillItem(1221011) != null);
            // The type 2 entry puts skill 1221011 on Insert, and the type 0 entry puts the plain
            // attack on LeftControl.
            Receive(Packet(108, (short)2, (sbyte)2, "Insert", "1221011", (sbyte)0, "LeftControl", "KeyConfig.icon.52", "Attack"), () => PeltaRen.GlobalCache.KeyBoardCache.ContainsKey("Insert"));

            // each key tells the server of the attack (skill 0 for the plain one); the replies show damage on both mobs;
            // once the motion is over I walk again
            Transform numbers = MapLoader.Instance.ShowHeadNumberRoot;
            foreach ((KeyCode key, int skillId, sbyte level) in new[] { (KeyCode.LeftControl, 0, (sbyte)0), (KeyCode.Insert, 1221011, (sbyte)1) })
            {
                Press(key);
                // →102 from a key is the skill id then the level. The plain attack sends 0 and 0.
                var use = Expect(102).Body();
                Assert.Equal(skillId, use.ReadInt());
                Assert.Equal(level, use.ReadSByte());
                Assert.True(My.GetComponent<PeltaRen.CharacterLoader>().isAttacking);
                foreach (int index in new[] { 1, 2 })
                {
                    // ←31 starts with the mob index and skill id. Each reply adds one "NoRed"
                    // number, so the count reaches 1 and then 2.
                    Receive(Packet(31, index, skillId, true, true, (sbyte)1, false, 12), () => numbers.Cast<Transform>().Count(n => n.name == "NoRed") == index);
                }
                float x = MyRt.anchoredPosition.x;
                Input.SetAxis("Horizontal", 1);
                // Walking again shows the attack motion has ended.
                Assert.True(RunUntil(() => MyRt.anchoredPosition.x > x + 10, 100));
                Input.SetAxis("Horizontal", 0);
                // The numbers must clear before the next key, or its count would not start from
                // zero.
                Assert.True(RunUntil(() => numbers.childCount == 0, 100));
            }

            // the skill's key cools down (Wz cooltime): a second press sends nothing
            Assert.NotNull(CharUI.Find("BottomStat/QuickSlot/QuickIconPanel/Insert").GetComponentInChildren<CoolTimeMask>());
            Press(KeyCode.Insert);
            EngineLoop.Run(5);
            // There are two →102, one per key in the loop; the third press sent nothing.
            Assert.Equal(2, server.Received.FindAll(r => r.Command == 102).Count);
        }

        [Fact]
        public void SmokescreenKeepsTheMobsAttackOffMeUntilItsTimeIsOver()
        {
            EnterGame();
            // As main client, this client works out the mob's attack and reports a hit with →277.
            Receive(Packet(81), () => GyUtils.IsMainClient());
            Receive(SpawnMobPacket(3, 2230100, 400, -400), () => GyUtils.Instance.FindMob(3) != null);
            Transform effect = GamePanel.Find("effect");
            Vector3 me = My.transform.position;
            // The last two ints of ←281 place the area at my position, 10 lower.
            DataOutputStream AreaAttack() => Packet(281, 3, "attack2", 100, 100, 0, 10, (int)me.x, (int)me.y - 10);

            // ←102 smokescreen (4221006): its smoke where I stand; the mob's area attack over me hits no one
            Receive(UseSkill(MyUid, 4221006, true), () => effect.Find("Skill_4221006_Tile") != null);
            Receive(AreaAttack(), () => effect.Find("MobSkillAreaWarning_2230100") != null);
            // 20 frames with no →277 show the smoke kept the hit off me.
            EngineLoop.Run(20);
            Assert.DoesNotContain(server.Received, r => r.Command == 277);

            // after its Wz time (10 s) the smoke idles, and the same attack hits me
            Assert.True(RunUntil(() => effect.Find("Skill_4221006_Tile_Idle") != null, 520));
            Receive(AreaAttack(), () => server.Received.Exists(r => r.Command == 277));
            // →277 starts with the uid of the player hit.
            Assert.Equal(MyUid, Expect(277).Body().ReadUTF());
        }

        [Fact]
        public void ComboOrbsTurnOverThePlayerUntilNoneAreLeft()
        {
            EnterGame();
            // ←262: three combo orbs (1111002) over me, turning round
            Receive(Packet(262, MyUid, (sbyte)3), () => My.transform.Find("Skill_1111002_State") != null);
            Transform orbs = My.transform.Find("Skill_1111002_State/state");
            Assert.Equal(3, orbs.childCount);
            EngineLoop.Run(5);
            // A nonzero z angle after 5 frames shows the orbs turn.
            Assert.NotEqual(0, orbs.localEulerAngles.z);

            // none left: they go
            Receive(Packet(262, MyUid, (sbyte)0), () => My.transform.Find("Skill_1111002_State") == null);
        }

        [Fact]
        public void EnergyBarShowsOnceLearntAndFillsAsTheServerSays()
        {
            EnterGame();
            // ←99 with energy charge (5110001) learnt: its bar on the char UI; ←346: 5 of 10 energy
            Receive(SkillList((5110001, 1)), () => CharUI.Find("KeyDownBarPanel") != null);
            Assert.True(CharUI.Find("KeyDownBarPanel").gameObject.activeInHierarchy);
            // ←346 is the current then the max energy as shorts: 5 / 10 gives a fill of 0.5.
            Receive(Packet(346, (short)5, (short)10), () => CharUI.Find("KeyDownBarPanel/Gauge").GetComponent<Image>().fillAmount == 0.5f);
        }
    }
}
