/*
 * Cash shop category tabs: each Text node is one tab, named with a numeric category id, and
 * selecting it shows that category's items as pages of ten. The static prevClickTabKind holds the
 * selected tab's Text and is shared by all tabs, so selecting one un-bolds the previous one. The
 * first sibling selects itself on Start without sound. Hovering turns an unselected tab black, and
 * leaving turns it white.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

namespace HotFix_Project
{
    class CashShopTabKind : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public RectTransform cashShopCanvas;
        /// <summary>
        /// Text of the selected tab, shared by every instance. It is compared by reference to
        /// ignore repeat clicks and hovers on the selected tab.
        /// </summary>
        public static Text prevClickTabKind;
        Text thisTabKind;
        RectTransform rt;
        String nodeName;


        private void Start()
        {
            thisTabKind = gameObject.GetComponent<Text>();
            thisTabKind.color = Color.white;
            rt = transform as RectTransform;
            nodeName = gameObject.name;
            if (rt.GetSiblingIndex() == 0)
            {
                OnPointerDown(false);
            }
            else
            {
                thisTabKind.fontStyle = FontStyle.Normal;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            OnPointerDown(true);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnPointerEnter();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnPointerExit();
        }


        private void OnPointerDown(bool isPlayAudio = true)
        {
            if (prevClickTabKind == thisTabKind)
            {
                return;
            }
            // Null only before any tab has been selected.
            if (null != prevClickTabKind)
            {
                prevClickTabKind.fontStyle = FontStyle.Normal;
            }
            // Only a real click plays the sound and resets the colour, which hovering may have
            // left black.
            if (isPlayAudio)
            {
                GyUtils.Instance.PlayResourceAudio("UI/BtMouseClick");
                thisTabKind.color = Color.white;
            }
            prevClickTabKind = thisTabKind;
            thisTabKind.fontStyle = FontStyle.Bold;
            LoadCashItemByTabKindId();
        }

        void LoadCashItemByTabKindId()
        {
            // The node name must parse as a short, or Int16.Parse throws; the result is the key
            // into CashShopHandler.cashShopItems.
            short tabKindId = Int16.Parse(nodeName);
            Transform itemParentNode = cashShopCanvas.Find("Panel/CashShopPanel/ItemsPanel");
            GyUtils.Instance.DeleteAllChildren(itemParentNode, true);
            Transform pageParentNode = cashShopCanvas.Find("Panel/CashShopPanel/Pages");
            GyUtils.Instance.DeleteAllChildren(pageParentNode, true);
            HashSet<CashShopItemBean> set;
            bool hasFaceAccessory = CashShopHandler.cashShopItems.TryGetValue(tabKindId, out set);
            // Without an entry, tab "0" shows the HowTo panel and any other tab shows NoItem. An
            // entry with an empty set also shows NoItem, but still goes on to load zero pages.
            if (!hasFaceAccessory)
            {
                if ("0" == nodeName)
                {
                    cashShopCanvas.Find("Panel/CashShopPanel/HowTo").gameObject.SetActive(true);
                    cashShopCanvas.Find("Panel/CashShopPanel/NoItem").gameObject.SetActive(false);
                }
                else
                {
                    cashShopCanvas.Find("Panel/CashShopPanel/HowTo").gameObject.SetActive(false);
                    cashShopCanvas.Find("Panel/CashShopPanel/NoItem").gameObject.SetActive(true);
                }
                return;
            }
            if (set.Count > 0)
            {
                cashShopCanvas.Find("Panel/CashShopPanel/HowTo").gameObject.SetActive(false);
                cashShopCanvas.Find("Panel/CashShopPanel/NoItem").gameObject.SetActive(false);
            }
            else
            {
                cashShopCanvas.Find("Panel/CashShopPanel/HowTo").gameObject.SetActive(false);
                cashShopCanvas.Find("Panel/CashShopPanel/NoItem").gameObject.SetActive(true);
            }
            int totalItemCount = set.Count;
            // Ceiling of count / 10: 25 items give 2 full pages plus 1 for the remaining 5, so 3
            // pages, with page 1 shown first.
            int count = totalItemCount / 10;
            if ((totalItemCount % 10) > 0)
            {
                count++;
            }
            GyUtils.LoadCashShopPages(pageParentNode, count, 1, set);
        }

        private void OnPointerEnter()
        {
            if (prevClickTabKind == thisTabKind)
            {
                return;
            }
            thisTabKind.color = Color.black;
        }

        private void OnPointerExit()
        {
            thisTabKind.color = Color.white;
        }
    }
}
