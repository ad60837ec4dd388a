/*
 * Coin button of the trade window: on click it opens an input prompt, with the prompt text passed
 * through S2T on isTw builds, and sends the entered amount as a 32-bit int in a trade-meso-update
 * packet. Text that int.TryParse rejects, including values outside the int range, shows an alert
 * instead and sends nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeltaRen;


namespace HotFix_Project
{
    /**
     * 交易窗口更新自己的金币
     */
    class TradingRoomTradeMesoUpdate : BaseButton
    {
        public override void OnClick()
        {
            GyUtils.Instance.AlertBlueInput(GyUtils.isTw ? GyUtils.S2T("请输入枫币数量") : "请输入金币数量", (input) =>
            {
                if (int.TryParse(input, out int ret))
                {
                    DataOutputStream dos = new DataOutputStream();
                    dos.WriteShort(ChannelCommandConstants.TRADE_MESO_UPDATE);
                    dos.WriteInt(ret);
                    WebSocketChannelClient.Send(dos.ToByteArray());
                }
                else
                {
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T("只能是数字"), null);
                }
            }, null, null);
        }
    }
}
