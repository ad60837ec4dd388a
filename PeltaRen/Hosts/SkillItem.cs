/*
 * Forwards Start, pointer enter and exit, and ReloadSkillLevel to a hot-fix SkillItem object built
 * in Awake around this component, so that object reads the row's fields and UI nodes from here.
 * Until Awake has run, hotFixEx is still null.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeltaRen
{
    /// <summary>One row of the skill window (prefab Prefabs/Skill/SkillItem); hosts HotFix_Project.SkillItem.</summary>
    public class SkillItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public object hotFixEx;
        public int skillId;
        /// <summary>
        /// Held as an sbyte, so the level can only range from -128 to 127.
        /// </summary>
        public sbyte skillLevel;
        public Image skillIcon;
        public Text skillNameNode;
        public Text skillLevelNode;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.SkillItem", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }

        public void OnPointerEnter(PointerEventData eventData) => HotFix.Call(hotFixEx, "OnPointerEnter", eventData);

        public void OnPointerExit(PointerEventData eventData) => HotFix.Call(hotFixEx, "OnPointerExit", eventData);

        /// <summary>Shows skillLevel in the row.</summary>
        public void ReloadSkillLevel() => HotFix.Call(hotFixEx, "ReloadSkillLevel");
    }
}
