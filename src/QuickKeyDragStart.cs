using UnityEngine;

namespace HotFix_Project
{
    /// <summary>
    /// 已设置的快捷键格子: 标记为可拖动, 按下和放下由 GlobalClickHandler 处理(→111)
    /// </summary>
    public class QuickKeyDragStart : MonoBehaviour
    {
        private void Awake()
        {
            // Unity throws when this tag is missing from the project's tag list.
            gameObject.tag = "QuickKey";
        }
    }
}
