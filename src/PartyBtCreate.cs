/*
 * Sends a party creation request made of the PARTY_CREATE command code followed by the long
 * returned by GyUtils.GetServerOnOpenTime.
 */
namespace HotFix_Project
{
    internal class PartyBtCreate : BaseButton
    {
        public override void OnClick()
        {
            DataOutputStream dataOutputStream = new DataOutputStream();
            dataOutputStream.WriteShort(ChannelCommandConstants.PARTY_CREATE);
            dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
        }
    }
}
