/*
 * Shows one purchased cash-shop item as a centred icon. A pointer press sends the server a request
 * to move that item into the inventory, carrying its uid, its item id and the server open time.
 */
using UnityEngine;

namespace HotFix_Project
{
    using UnityEngine.EventSystems;

    class CashShopBoughtItem : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// This field is shared by every instance. It holds the uid of the last accepted press and
        /// is set before the request goes out.
        /// </summary>
        public static string prevClickItemUid;

        public string itemUid;
        public int itemId;
        public int quantity;

        private float prevClickTime;
        private float clickDuring;
        
        private void Start()
        {
            clickDuring = 0.5f;
            var imgNode = GyUtils.Instance.LoadImageNode(gameObject);
            GyUtils.Instance.RectTransformCenter(imgNode);
            GyUtils.ShowIcon(imgNode, itemId, 1, false);
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            float now = Time.time;
            // This debounce is per instance, with clickDuring at 0.5. Presses at 1.0 and 1.3
            // seconds send only once. prevClickTime starts at 0, so a press while Time.time is
            // under 0.5 is dropped.
            if (now - prevClickTime < clickDuring)
            {
                return;
            }
            prevClickTime = now;
            prevClickItemUid = itemUid;
            DataOutputStream dataOutputStream = new DataOutputStream();
            dataOutputStream.WriteShort(ChannelCommandConstants.CASH_SHOP_BOUGHT_ITEM_MOVE_TO_INVENTORY);
            dataOutputStream.WriteUTF(itemUid);
            dataOutputStream.WriteInt(itemId);
            dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
        }
    }
}
