/*
 * Shows the selected character's attack mode on a UI Text and cycles it on each press. Start reads
 * the mode from the INI store under the character's uid with key "AttackPattern", defaulting to
 * PARTY, while OnPointerDown advances it, writes it back and refreshes the label. The id lives in
 * a static field, so the last loaded or clicked value is shared through AttackPatternId and
 * Instance, and GyUtils.UpdateAttackPatternId is called after each change.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using PeltaRen;

namespace HotFix_Project
{
    class AttackPattern : MonoBehaviour,IPointerDownHandler
    {
        /// <summary>
        /// 属性 
        /// </summary>
        /// <value>The attack pattern identifier.</value>
        public static int AttackPatternId
        {
            get
            {
                return attackPatternId;
            }
            set
            {
                attackPatternId = value;
            }
        }

        /// <summary>
        /// Backing value for AttackPatternId; set by Start from the stored value and by each click.
        /// </summary>
        private static int attackPatternId;

        public const int PEACE = 0;
        public const int PARTY = 1;
        public const int ALL = 2;
        public const int GOOD_EVIL = 3;

        /// <summary>
        /// Set in Awake to the most recently awakened instance.
        /// </summary>
        private static AttackPattern instance;
        public static AttackPattern Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// 攻击模式
        /// </summary>
        public Text tp;

        /// <summary>
        /// tp must be set here before Start or a click writes to it, so the object needs a Text
        /// component on itself.
        /// </summary>
        void Awake()
        {
            tp = gameObject.GetComponent<Text>();
            instance = this;
        }

        void Start()
        {
            IniFile.ReadOrWrite( (INIParser ini) =>
             {
                 // The section is the character uid, so each character keeps its own mode.
                 attackPatternId = ini.ReadValue(GlobalCache.SelectedCharacterUid, "AttackPattern", ((int)HotFix_Project.AttackPattern.PARTY));
                 GyUtils.UpdateAttackPatternId();
                 switch (attackPatternId)
                 {
                     case HotFix_Project.AttackPattern.PEACE:
                         tp.text = "[和平攻击模式]";
                         break;
                     case HotFix_Project.AttackPattern.PARTY:
                         tp.text = "[组队攻击模式]";
                         break;
                     case HotFix_Project.AttackPattern.ALL:
                         tp.text = "[全体攻击模式]";
                         break;
                     case HotFix_Project.AttackPattern.GOOD_EVIL:
                         tp.text = "[善恶攻击模式]";
                         break;
                 }

                 // Runs after the switch, so the converted text replaces the label chosen above.
                 tp.text = GyUtils.S2T(tp.text);
             });
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Incremented before the write so the switch below sees the next mode; from GOOD_EVIL
            // (3) it becomes 4, falls to default and wraps to PEACE (0).
            attackPatternId = attackPatternId + 1;
            IniFile.ReadOrWrite((INIParser ini) =>
             {
                 switch (attackPatternId)
                 {
                     case HotFix_Project.AttackPattern.PEACE:
                         tp.text = "[和平攻击模式]";
                         break;
                     case HotFix_Project.AttackPattern.PARTY:
                         tp.text = "[组队攻击模式]";
                         break;
                     case HotFix_Project.AttackPattern.ALL:
                         tp.text = "[全体攻击模式]";
                         break;
                     case HotFix_Project.AttackPattern.GOOD_EVIL:
                         tp.text = "[善恶攻击模式]";
                         break;
                     default:
                         tp.text = "[和平攻击模式]";
                         attackPatternId = 0;
                         break;
                 }

                 // Saved after the wrap, so the value written is always 0 to 3.
                 ini.WriteValue(GlobalCache.SelectedCharacterUid, "AttackPattern", attackPatternId);
                 GyUtils.UpdateAttackPatternId();
                 tp.text = GyUtils.S2T(tp.text);
             });
        }
    }
}
