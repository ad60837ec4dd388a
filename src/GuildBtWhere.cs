/*
 * Sends GUILD_WHERE with the uid of the guild member selected through GuildItem.preClick. It has
 * no cooldown, so every click with a selection sends a request, and with no selection it only
 * shows an alert.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class GuildBtWhere : BaseButton
    {
        public override void OnClick()
        {
            GuildItem selectedPartyItem = GuildItem.preClick;
            if (null == selectedPartyItem)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.isTw ? GyUtils.S2T("请先选择一个公会成员") : "请先选择一个家族成员");
                return;
            }

            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.GUILD_WHERE);
            dos.WriteUTF(selectedPartyItem.characterUid);
            WebSocketChannelClient.Send(dos.ToByteArray());
        }
    }
}
