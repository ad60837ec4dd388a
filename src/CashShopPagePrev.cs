/*
 * On click, goes back one page in the cash shop and rebuilds the page strip and item list around
 * the new page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    class CashShopPagePrev : MonoBehaviour, IPointerDownHandler
    {

        public int totalPages;
        public int currentPageIndex;

        public HashSet<CashShopItemBean> cashShopItemBeans;


        public void OnPointerDown(PointerEventData eventData)
        {

            // Page 1 or lower has no previous page, so the click is ignored.
            if (currentPageIndex <= 1)
            {

                return;
            }


            GameObject cashShopCanvas = GameObject.Find("/CashShopCanvas");
            if (null == cashShopCanvas)
            {

                return;
            }


            GyUtils.Instance.PlayResourceAudio("UI/BtMouseClick");



            // Example: page 3 reloads the strip and the items for page 2.
            GyUtils.LoadCashShopPages(cashShopCanvas.transform.Find("Panel/CashShopPanel/Pages"), totalPages, currentPageIndex - 1, cashShopItemBeans);


            GyUtils.ChangePageInCashShop(currentPageIndex - 1, cashShopItemBeans);
        }
    }
}
