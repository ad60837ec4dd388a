namespace HotFix_Project
{
    internal class PartyBtWithdraw : BaseButton
    {
        public override void OnClick()
        {
            DataOutputStream dataOutputStream = new DataOutputStream();
            dataOutputStream.WriteShort(137);
            WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
        }
    }

}
