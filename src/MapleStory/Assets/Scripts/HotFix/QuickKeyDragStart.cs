using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    /// <summary>
    /// 快捷键格子: 按下开始拖动, 再次按下放到指向的快捷键格子(→111), 放到格子外则移除(→109/110)
    /// </summary>
    public class QuickKeyDragStart : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            RectTransform quickKey = transform as RectTransform;
            GameObject draggingItem = CreateDraggingItem(quickKey);
            if (null != draggingItem)
            {
                draggingItem.AddComponent<Drop>();
            }
        }

        /// <summary>
        /// 生成跟随鼠标的半透明图标(DraggingItem); 格子没有图标或已经在拖动时返回 null
        /// </summary>
        public static GameObject CreateDraggingItem(RectTransform original)
        {
            Image originalImage = original.GetComponent<Image>();
            if (null == originalImage.sprite || GameObject.FindGameObjectsWithTag("DraggingItem").Length > 0)
            {
                return null;
            }

            GyUtils.Instance.PlayResourceAudio("UI/DragStart");

            GameObject imageGameObject = GyUtils.Instance.LoadImageNode(GameObject.Find("UICanvas"));
            RectTransform rTransform = imageGameObject.transform as RectTransform;
            rTransform.sizeDelta = new Vector2(32, 32);
            rTransform.anchorMin = new Vector2(0.5f, 0.5f);
            rTransform.anchorMax = new Vector2(0.5f, 0.5f);
            rTransform.pivot = new Vector2(0.5f, 0.5f);
            imageGameObject.name = "DraggingItem";
            imageGameObject.tag = "DraggingItem";
            Image image = imageGameObject.GetComponent<Image>();
            image.sprite = originalImage.sprite;
            image.color = new Color(1, 1, 1, 0.5f);
            if (Application.isMobilePlatform || Application.isEditor)
            {
                imageGameObject.transform.localScale = new Vector3(2, 2, 2);
            }

            FollowMouseMove followMouseMove = imageGameObject.AddComponent<FollowMouseMove>();
            followMouseMove.originalGameObject = original;
            followMouseMove.originalPosition = original.position;

            return imageGameObject;
        }

        /// <summary>
        /// 放下: 删除拖动中的图标
        /// </summary>
        public static void DestroyDraggingItems()
        {
            foreach (GameObject draggingItem in GameObject.FindGameObjectsWithTag("DraggingItem"))
            {
                Destroy(draggingItem);
            }
        }

        /// <summary>
        /// 目标格子上已有的快捷键先移除
        /// </summary>
        public static void RemoveQuickKeyAt(RectTransform quickKey)
        {
            if (null == quickKey.GetComponent<Image>().sprite)
            {
                return;
            }
            KeyboardBean keyboardBean;
            GlobalCache.KeyBoardCache.TryGetValue(quickKey.name, out keyboardBean);
            GlobalClickHandler.RemoveQuickKey(quickKey, keyboardBean);
        }

        /// <summary>
        /// 移动快捷键
        /// </summary>
        public static void SendMoveQuickKey(KeyboardBean keyboardBean, string originalName, RectTransform quickKey)
        {
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(111);
            dos.WriteUTF(keyboardBean.systemKeyName);
            dos.WriteUTF(originalName);
            dos.WriteUTF(keyboardBean.keyContent);
            dos.WriteSByte(keyboardBean.keyType);
            dos.WriteUTF(quickKey.name);
            WebSocketChannelClient.Send(dos.ToByteArray());

            GyUtils.Instance.PlayResourceAudio("UI/DragEnd");
        }

        /// <summary>
        /// 拖动中的图标: 再次按下时放下
        /// </summary>
        class Drop : MonoBehaviour, IPointerDownHandler
        {
            public void OnPointerDown(PointerEventData eventData)
            {
                RectTransform original = GetComponent<FollowMouseMove>().originalGameObject;
                DestroyDraggingItems();

                // 移动到移动端的快捷键
                if (GlobalClickHandler.MoveQuickKeyMobile(transform as RectTransform))
                {
                    return;
                }

                KeyboardBean keyboardBean;
                GlobalCache.KeyBoardCache.TryGetValue(original.name, out keyboardBean);

                RectTransform quickKey = GyUtils.Instance.GetClickRectTransformByTagName("QuickKey", false);
                // 拖到格子外: 移除快捷键
                if (null == quickKey)
                {
                    GlobalClickHandler.RemoveQuickKey(original, keyboardBean);
                    return;
                }
                if (quickKey == original || null == keyboardBean)
                {
                    return;
                }
                RemoveQuickKeyAt(quickKey);
                SendMoveQuickKey(keyboardBean, original.name, quickKey);
            }
        }
    }
}
