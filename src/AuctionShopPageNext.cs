/*
 * Moves one page forward unless currentPageIndex has reached totalPages. From page 3 of 5, it
 * rebuilds the pager around page 4 and passes 3, the current number unchanged, to
 * ChangePageInAuctionShop.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeltaRen;
namespace HotFix_Project
{
    class AuctionShopPageNext : MonoBehaviour, IPointerDownHandler
    {
        public int totalPages;
        public int currentPageIndex;
        public void OnPointerDown(PointerEventData eventData)
        {
            if (this.currentPageIndex >= this.totalPages) {
                return;
            }
            GyUtils.Instance.PlayResourceAudio("UI/BtMouseClick");
            GyUtils.LoadAuctionShopPages(this.transform.parent, totalPages, this.currentPageIndex + 1);
            GyUtils.ChangePageInAuctionShop(currentPageIndex);

        }
    }
}
