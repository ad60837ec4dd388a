/*
 * Jumps the pager to page 1 unless it is already there, rebuilding the page buttons under the
 * parent. Results switch to index 0, one below the page number passed to LoadAuctionShopPages.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PeltaRen;
namespace HotFix_Project
{
    class AuctionShopPageFirst : MonoBehaviour, IPointerDownHandler
    {
        public int totalPages;
        public int currentPageIndex;
        public void OnPointerDown(PointerEventData eventData)
        {
            if (1 == this.currentPageIndex)
            {
                return;
            }
            GyUtils.Instance.PlayResourceAudio("UI/BtMouseClick");
            GyUtils.LoadAuctionShopPages(this.transform.parent, totalPages, 1);
            GyUtils.ChangePageInAuctionShop(0);
        }
    }
}
