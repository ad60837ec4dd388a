/*
 * Sends a PARTY_INVITE for the guild member selected through GuildItem.preClick. Unlike the other
 * member actions it sends the character name, not the uid. There is no confirmation step, and a
 * three-second cooldown is kept per class.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class GuildBtPartyInvite : BaseButton
    {
        private static float prevClickTime = 0;
        
        public override void OnClick()
        {
            // A click while the deadline is still ahead only warns.
            if(prevClickTime > Time.time)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请不要操作过快"));
                return;
            }
            
            GuildItem selectedPartyItem = GuildItem.preClick;
            if (null == selectedPartyItem)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.isTw ? GyUtils.S2T("请先选择一个公会成员") : "请先选择一个家族成员");
                return;
            }

            // There is no dialog here, so the cooldown starts at once, right before the send.
            prevClickTime = Time.time + 3.0f;
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.PARTY_INVITE);
            dos.WriteUTF(selectedPartyItem.characterName);
            WebSocketChannelClient.Send(dos.ToByteArray());
        }
    }
}
