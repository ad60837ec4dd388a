/*
 * Prompts for a player name and sends a GUILD_INVITE command with that name and the server open
 * time. A three-second cooldown is kept in a static field that only this button class shares.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class GuildBtInvite : BaseButton
    {
        private static float prevClickTime = 0;

        public override void OnClick()
        {
            // A click before the stored deadline only warns and sends nothing.
            if(prevClickTime > Time.time)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请不要操作过快"));
                return;
            }
            
            GyUtils.Instance.AlertBlueInput(GyUtils.S2T("请输入玩家名称"), (string playerName) =>
            {
                // The deadline is set inside the callback, so the cooldown begins when the invite
                // is actually sent.
                prevClickTime = Time.time + 3.0f;
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.GUILD_INVITE);
                dos.WriteUTF(playerName);
                dos.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos.ToByteArray());
            });
        }
    }
}
