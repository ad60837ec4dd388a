using UnityEngine;

namespace HotFix_Project
{
    /// <summary>
    /// 技能图标: 标记为可拖动的技能图标, 按下和放下由 GlobalClickHandler 处理(→111)
    /// </summary>
    public class SkillIconDragStart : MonoBehaviour
    {
        private void Awake()
        {
            // The tag is set in Awake, so it is in place before the first frame.
            gameObject.tag = "SkillIcon";
        }
    }
}
