/*
 * Jumps to this button's page with no check, even when it is already current. For page 3, it
 * rebuilds the pager around 3 and passes 2 to ChangePageInAuctionShop.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PeltaRen;
namespace HotFix_Project
{
    class AuctionShopPageIndex : MonoBehaviour, IPointerDownHandler
    {
        public int totalPages;
        public int currentPageIndex;
        public void OnPointerDown(PointerEventData eventData)
        {
            GyUtils.Instance.PlayResourceAudio("UI/BtMouseClick");
            GyUtils.LoadAuctionShopPages(this.transform.parent, totalPages, this.currentPageIndex);
            GyUtils.ChangePageInAuctionShop(currentPageIndex - 1);
        }
    }
}
