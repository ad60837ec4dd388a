/*
 * Reset button of the trade window: on click it sends a trade-cancel command with no payload and
 * destroys the panel assigned to tradingRoomPanel, without waiting for a reply.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeltaRen;


namespace HotFix_Project
{
    /**
     * 取消交易
     */
    class TradingRoomTradeCancel : BaseButton
    {
        public GameObject tradingRoomPanel;

        public override void OnClick()
        {
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.TRADE_CANCEL);
            WebSocketChannelClient.Send(dos.ToByteArray());

            Destroy(tradingRoomPanel);
        }
    }
}
