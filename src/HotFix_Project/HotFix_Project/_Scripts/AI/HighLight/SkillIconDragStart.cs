using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    /// <summary>
    /// 技能图标: 按下开始拖动, 再次按下放到指向的快捷键格子(→111, 移动端快捷键存本地)
    /// </summary>
    public class SkillIconDragStart : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            GameObject draggingItem = QuickKeyDragStart.CreateDraggingItem(transform as RectTransform);
            if (null != draggingItem)
            {
                draggingItem.AddComponent<Drop>();
            }
        }

        /// <summary>
        /// 拖动中的图标: 再次按下时放下
        /// </summary>
        class Drop : MonoBehaviour, IPointerDownHandler
        {
            public void OnPointerDown(PointerEventData eventData)
            {
                RectTransform original = GetComponent<FollowMouseMove>().originalGameObject;
                QuickKeyDragStart.DestroyDraggingItems();

                // 移动技能到移动端的快捷键
                if (GlobalClickHandler.MoveSkillIconToQuickKeyMobile(transform as RectTransform))
                {
                    return;
                }

                RectTransform quickKey = GyUtils.Instance.GetClickRectTransformByTagName("QuickKey", false);
                if (null == quickKey)
                {
                    return;
                }
                QuickKeyDragStart.RemoveQuickKeyAt(quickKey);

                PeltaRen.SkillItem skillItem = original.GetComponentInParent<PeltaRen.SkillItem>();
                KeyboardBean keyboardBean = new KeyboardBean()
                {
                    systemKeyName = quickKey.name,
                    keyContent = skillItem.skillId.ToString(),
                    keyType = 2
                };
                QuickKeyDragStart.SendMoveQuickKey(keyboardBean, original.name, quickKey);
            }
        }
    }
}
