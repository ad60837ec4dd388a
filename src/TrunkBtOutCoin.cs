/*
 * Withdraws coins from the trunk. The prompt is prefilled with the trunk's displayed amount minus
 * its commas, so "1,234,567" becomes "1234567". A parsed number is sent with TRUNK_OUT_COIN and
 * the server open time.
 */
using BestHTTP.WebSocket;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class TrunkBtOutCoin : BaseButton
    {
        public override void OnClick()
        {
            // 倉庫里面的錢數
            Text trunckMesoText = transform.parent.Find("Coin").GetComponent<Text>();

            GyUtils.Instance.AlertBlueInput("取出多少?", delegate (string input)
            {
                // Text that int.TryParse rejects shows the digits-only alert and sends nothing.
                // This includes amounts beyond the int range, such as 3000000000.
                if (int.TryParse(input, out int meso))
                {
                    DataOutputStream dataOutputStream = new DataOutputStream();
                    dataOutputStream.WriteShort(ChannelCommandConstants.TRUNK_OUT_COIN);
                    dataOutputStream.WriteInt(meso);
                    dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                    WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
                }
                else
                {
                    GyUtils.Instance.AlertBlueOK("只能是数字");
                }
            }, null, trunckMesoText.text.Replace(",", ""));
        }
    }
}
