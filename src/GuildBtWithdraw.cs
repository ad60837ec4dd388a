/*
 * Asks for confirmation, then sends a bare GUILD_WITHDRAW command with no payload. A three-second
 * cooldown is stored in this class's static field and starts only when the confirm callback runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class GuildBtWithdraw : BaseButton
    {
        private static float prevClickTime = 0;

        public override void OnClick()
        {
            // Checks the cooldown before the confirmation dialog opens.
            if(prevClickTime > Time.time)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请不要操作过快"));
                return;
            }
            
            GyUtils.Instance.AlertBlueConfirm(GyUtils.isTw ? GyUtils.S2T("确定退出公会吗?") : "确定退出家族吗?", (PointerEventData eventData) =>
            {
                // The command carries nothing but its code, so the server must know the sender
                // from the connection.
                prevClickTime = Time.time + 3.0f;
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.GUILD_WITHDRAW);
                WebSocketChannelClient.Send(dos.ToByteArray());
            });
        }
    }
}
