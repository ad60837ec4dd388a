/*
 * Shows one listed auction item and tracks which listing is selected. It works like the inventory
 * items but through its own static field, so one listing and one inventory item can be selected at
 * the same time. Start draws the icon with its quantity and detail view, and pressing moves the
 * highlight node to this item.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeltaRen;

namespace HotFix_Project
{
    class AuctionShopSellingItem : MonoBehaviour, IPointerDownHandler
    {
        public static AuctionShopSellingItem selectedItem;
        public IItem item;

        void Start()
        {

            var itemIcon = GyUtils.Instance.LoadImageNode(gameObject);
            GyUtils.Instance.RectTransformCenter(itemIcon);
            GyUtils.ShowIcon(itemIcon, item.GetItemId(), item.GetQuantity(), false);
            GyUtils.ShowEquipOrItemDetail(itemIcon, item);

        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (this == selectedItem)
            {
                return;
            }
            if(null != selectedItem)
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
            // As with inventory items, the Unity null check skips the sprite update when this
            // highlight was destroyed before the image finished loading.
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
