/*
 * Sends a request to leave the party. The message carries only the PARTY_WITHDRAW command code and
 * no other data.
 */
namespace HotFix_Project
{
    internal class PartyBtWithdraw : BaseButton
    {
        public override void OnClick()
        {
            DataOutputStream dataOutputStream = new DataOutputStream();
            dataOutputStream.WriteShort(ChannelCommandConstants.PARTY_WITHDRAW);
            WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
        }
    }

}
