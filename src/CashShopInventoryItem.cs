/*
 * Pressing a cash-shop inventory item asks the server to move it to the bought list, sending the
 * item uid, the item id and the server-synced time. Presses less than 0.5 s after the last
 * accepted one are dropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    /// <summary>
    /// 商城里的背包物品: 点击后移到已购商品栏 (130), 与 CashShopBoughtItem (129) 相反
    /// </summary>
    class CashShopInventoryItem : MonoBehaviour, IPointerDownHandler
    {
        public string itemUid;
        public int itemId;

        /// <summary>
        /// Starts at 0, so presses in the first 0.5 s of play are also dropped.
        /// </summary>
        private float prevClickTime;
        private float clickDuring = 0.5f;

        public void OnPointerDown(PointerEventData eventData)
        {
            float now = Time.time;
            if (now - prevClickTime < clickDuring)
            {
                return;
            }
            prevClickTime = now;
            DataOutputStream dataOutputStream = new DataOutputStream();
            dataOutputStream.WriteShort(ChannelCommandConstants.CASH_SHOP_INVENTORY_ITEM_MOVE_TO_BOUGHT);
            dataOutputStream.WriteUTF(itemUid);
            dataOutputStream.WriteInt(itemId);
            dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
        }
    }
}
