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
                dataOutputStream.WriteShort(190);
                dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }
}
