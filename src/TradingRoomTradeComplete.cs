/*
 * Trade button of the trade window: on click it makes the button non-interactable, then sends a
 * trade-complete command followed by the long from GetServerOnOpenTime.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeltaRen;


namespace HotFix_Project
{
    /**
     * 完成交易
     */
    class TradingRoomTradeComplete : BaseButton
    {

        public override void OnClick()
        {
            button.interactable = false;
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.TRADE_COMPLETE);
            dos.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

    }
}
