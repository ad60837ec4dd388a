/*
 * Handles a click on a cash-shop page button. It plays the click sound and calls LoadCashShopPages
 * on this button's parent, which already shows page 1. It then switches to currentPageIndex only
 * when that is another page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    class CashShopPageIndex : MonoBehaviour, IPointerDownHandler
    {

        public int totalPages;
        public int currentPageIndex;

        public HashSet<CashShopItemBean> cashShopItemBeans;


        public void OnPointerDown(PointerEventData eventData)
        {
            GyUtils.Instance.PlayResourceAudio("UI/BtMouseClick");

            GyUtils.LoadCashShopPages(this.transform.parent, totalPages, currentPageIndex, cashShopItemBeans);

            // 第1页已由 LoadCashShopPages 显示
            if (1 != currentPageIndex)
            {
                GyUtils.ChangePageInCashShop(currentPageIndex, cashShopItemBeans);
            }
        }
    }
}
