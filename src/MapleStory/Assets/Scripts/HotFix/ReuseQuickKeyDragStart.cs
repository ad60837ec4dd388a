using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    /// <summary>
    /// 未使用的系统键格子: 按下开始拖动, 再次按下放到指向的快捷键格子(→112)
    /// </summary>
    public class ReuseQuickKeyDragStart : MonoBehaviour, IPointerDownHandler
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

                RectTransform quickKey = GyUtils.Instance.GetClickRectTransformByTagName("QuickKey", false);
                KeyboardBean keyboardBean;
                if (null == quickKey || !GlobalConstants.KEYBOARD_BASE.TryGetValue(original.name, out keyboardBean))
                {
                    return;
                }
                QuickKeyDragStart.RemoveQuickKeyAt(quickKey);

                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(112);
                dos.WriteUTF(keyboardBean.systemKeyName);
                dos.WriteUTF(quickKey.name);
                WebSocketChannelClient.Send(dos.ToByteArray());

                GyUtils.Instance.PlayResourceAudio("UI/DragEnd");
            }
        }
    }
}
