/*
 * Switches the chat input to whispering the selected party member by setting the target name and
 * chat type id 2. Nothing is sent to the server here.
 */
namespace HotFix_Project
{
    internal class PartyBtWhisper : BaseButton
    {
        public override void OnClick()
        {
            PartyItem selectedPartyItem = PartyItem.preClick;
            if (null == selectedPartyItem)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择一个组员"));
                return;
            }

            ChatType.whisperPlayerName = selectedPartyItem.characterName;
            ChatType.chatTypeId = 2;
            ChatType.t.text = selectedPartyItem.characterName;
        }
    }

}
