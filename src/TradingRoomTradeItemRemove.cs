/*
 * Sends a trade-item-remove command carrying itemUid as soon as the pointer goes down on this
 * object, on press rather than release; itemUid must be set by whoever adds the component.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeltaRen;


namespace HotFix_Project
{
    /**
     * 在交易窗口内给取消物品
     */
    class TradingRoomTradeItemRemove : MonoBehaviour, IPointerDownHandler
    {
        public string itemUid;
        public void OnPointerDown(PointerEventData eventData)
        {
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.TRADE_ITEM_REMOVE);
            dos.WriteUTF(itemUid);
            WebSocketChannelClient.Send(dos.ToByteArray());
        }
    }
}
