using UnityEngine;

namespace HotFix_Project
{
    /// <summary>
    /// 未使用的系统键格子: 标记为可拖动, 按下和放下由 GlobalClickHandler 处理(→112)
    /// </summary>
    public class ReuseQuickKeyDragStart : MonoBehaviour
    {
        private void Awake()
        {
            // Setting the tag in Awake marks the slot as soon as it exists.
            gameObject.tag = "UnusedQuickKey";
        }
    }
}
