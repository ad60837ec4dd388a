/*
 * After the fade-in finishes, sends the enter-auction-shop request: the command as a short, then
 * the server open time as a long.
 */
using PeltaRen;

namespace HotFix_Project
{
    class EnterAuctionShop : BaseButton
    {
        public override void OnClick()
        {


            GyUtils.Instance.FadeIn(() =>
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.ENTER_AUCTION_SHOP);
                dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }
}
