/*
 * Points chat at the guild member selected through GuildItem.preClick. It sets the whisper name,
 * chat type 2 and the chat label to that member's name, just as the friend whisper button does for
 * friends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class GuildBtWhisper : BaseButton
    {
        public override void OnClick()
        {
            GuildItem selectedPartyItem = GuildItem.preClick;
            if (null == selectedPartyItem)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.isTw ? GyUtils.S2T("请先选择一个公会成员") : "请先选择一个家族成员");
                return;
            }
            ChatType.whisperPlayerName = selectedPartyItem.characterName;
            ChatType.chatTypeId = 2;
            ChatType.t.text = selectedPartyItem.characterName;
        }
    }
}
