/*
 * Tells single presses from double presses on an equipped item's icon. A first press schedules a
 * single click after 0.5, and a second press within that window cancels it. A single click starts
 * a drag by placing a half-transparent copy of the icon on the UI canvas. The copy gets a
 * FollowMouseMove carrying the equip id and slot position from the icon's ShowEquipDetail, plus an
 * EquipUndress that treats the next press as the drop.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace HotFix_Project
{
    class EquipUndressClick : MonoBehaviour,IPointerDownHandler
    {
        private UnityEvent singleClick;
        private UnityEvent doubleClick;
        private float interval;
        private float firstClicked;
        private float secondClicked;
        /// <summary>
        /// The pending single-click run, kept so that a double press can stop it.
        /// </summary>
        private Coroutine coroutine;

        private GameObject me;
        private PeltaRen.ShowEquipDetail showEquipDetail;

        // Start is called before the first frame update
        void Start()
        {
            me = gameObject;
            singleClick = new UnityEvent();
            doubleClick = new UnityEvent();
            interval = 0.5f;

            showEquipDetail = me.GetComponent<PeltaRen.ShowEquipDetail>();

            singleClick.AddListener(SingleClick);
            doubleClick.AddListener(DoubleClick);
        }

        private void SingleClick()
        {
            coroutine = null;

            // Only one drag runs at a time: if a dragging clone is already under the pointer, no
            // new one is made.
            RectTransform itemClickRectTransform = GyUtils.Instance.GetClickRectTransformByTagName("DraggingItem",false);

            if (null != itemClickRectTransform)
            {
                return;
            }

            GyUtils.Instance.PlayResourceAudio("UI/DragStart");
            //物品贴图
            Image itemImage = me.GetComponent<Image>();
            GameObject canvas;
            // On mobile and in the editor, the clone goes on the touch-control canvas, is scaled
            // by 2, and has its z reset to 0; other platforms use UICanvas.
            if (Application.isMobilePlatform || Application.isEditor)
            {
                canvas = GameObject.Find("TCK/_TCKCanvas");
            }
            else
            {
                canvas = GameObject.Find("UICanvas");
            }
            GameObject itemCloneObject = GyUtils.Instance.LoadImageNode(canvas);
            RectTransform itemCloneRectTransform = itemCloneObject.transform as RectTransform;
            itemCloneRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            itemCloneRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            itemCloneRectTransform.pivot = new Vector2(0.5f, 0.5f);
            itemCloneObject.name = "DraggingItem";
            itemCloneObject.tag = "DraggingItem";
            Image itemCloneImage = itemCloneObject.GetComponent<Image>();
            itemCloneImage.sprite = itemImage.sprite;
            itemCloneImage.color = new Color(1f, 1f, 1f, .5f);
            itemCloneImage.SetNativeSize();

            if (Application.isMobilePlatform || Application.isEditor)
            {
                itemCloneObject.transform.localScale = new Vector3(2, 2, 2);
            }

            FollowMouseMove followMouseMove = itemCloneObject.AddComponent<FollowMouseMove>();

            //记录下父节点的ITEM ID
            Vector3 originalPosition = me.transform.position;

            if (Application.isMobilePlatform || Application.isEditor)
            {
                originalPosition.z = 0;
            }

            followMouseMove.originalPosition = originalPosition;
            followMouseMove.originalPosition = originalPosition;
            // EquipUndress later reads these values to build its move request.
            followMouseMove.id = showEquipDetail.equipId;
            followMouseMove.position = showEquipDetail.position;

            itemCloneObject.AddComponent<EquipUndress>();

        }

        private void DoubleClick()
        {
            // A double press does nothing except cancel the pending single click, so no drag
            // starts.
            if (null != coroutine)
            {
                GyUtils.Instance.StopCoroutine(coroutine);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            //这里两次点击间隔够短足够短时，双击之前的单击也会生效，以防这种情况发生，应该双击后stop单击的执行
            secondClicked = UnityEngine.Time.realtimeSinceStartup;
            // firstClicked is not updated on a double press, so any further press within 0.5 of
            // that first press also counts as a double.
            if ((secondClicked - firstClicked) < interval)
            {
                doubleClick.Invoke();
            }
            else
            {
                firstClicked = secondClicked;
                coroutine = GyUtils.Instance.StartDelayExecute(() => {
                    singleClick.Invoke();
                }, interval);
            }

        }
    }
}
