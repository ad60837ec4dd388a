/*
 * Marks one inventory item at a time as selected. The static selectedItem is shared by every
 * instance, so pressing an item removes the highlight child from the previous one. It then adds a
 * new highlight node, and the node's sprite is filled in once the image loads.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeltaRen;


namespace HotFix_Project
{
    class AuctionShopInventoryItem : MonoBehaviour, IPointerDownHandler
    {
        private static AuctionShopInventoryItem selectedItem;
        public static AuctionShopInventoryItem SelectedItem { get { return selectedItem; } }
        public IItem item; 

        public void OnPointerDown(PointerEventData eventData)
        {
            if (this == selectedItem)
            {
                return;
            }
            if (null != selectedItem)
            {
                Transform img = selectedItem.transform.Find("ItemActiveIcon");
                if (null != img)
                {
                    UnityEngine.GameObject.Destroy(img.gameObject);
                }
            }
            selectedItem = this;
            var activeIcon = GyUtils.Instance.LoadImageNode(this.transform, "ItemActiveIcon");
            GyUtils.Instance.RectTransformCenter(activeIcon);
            // The sprite arrives in a callback. Unity's == treats a destroyed object as null, so
            // if this highlight was destroyed before the image loaded, the callback does nothing.
            GyUtils.Instance.GetImage("/UI/UIWindow/Item.activeIcon.png", sprite => 
            {
                if(null == activeIcon)
                {
                    return;
                }
                var img = activeIcon.GetComponent<Image>();
                img.sprite = sprite;
                img.SetNativeSize();
                img.raycastTarget = false;
            });

        }

    }
}
