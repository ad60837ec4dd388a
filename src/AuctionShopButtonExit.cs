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
                dataOut.WriteShort(191);
                dataOut.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOut.ToByteArray());
            });
        }
    }
}
