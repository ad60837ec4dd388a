/*
 * Sends a request to pass party leadership to the member selected in the party list, or shows an
 * alert when no member is selected.
 */
namespace HotFix_Project
{
    internal class PartyBtChangeBoss : BaseButton
    {
        public override void OnClick()
        {
            PartyItem selectedPartyItem = PartyItem.preClick;
            if (null == selectedPartyItem)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请先选择组员"));
                return;
            }

            // Message layout: a short command code, followed by the member's character name as
            // UTF.
            DataOutputStream dataOutputStream = new DataOutputStream();
            dataOutputStream.WriteShort(ChannelCommandConstants.PARTY_CHANGE_BOSS);
            dataOutputStream.WriteUTF(selectedPartyItem.characterName);
            WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
        }
    }

}
