/*
 * Fades the screen and, once the fade's callback runs, sends the exit-auction-shop command with
 * the server time.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    class AuctionShopButtonExit : BaseButton
    {
        public override void OnClick()
        {
            GyUtils.Instance.FadeIn(() =>
            {
                DataOutputStream dataOut = new DataOutputStream();
                dataOut.WriteShort(ChannelCommandConstants.EXIT_AUCTION_SHOP);
                dataOut.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOut.ToByteArray());
            });
        }
    }
}
