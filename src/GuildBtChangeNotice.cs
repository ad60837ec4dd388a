/*
 * Prompts for a new guild notice and sends it to the channel server. The message is the
 * GUILD_CHANGE_NOTICE command, the entered text and the server open time, guarded by a
 * three-second cooldown kept in a static field of this class.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class GuildBtChangeNotice : BaseButton
    {
        private static float prevClickTime = 0;

        public override void OnClick()
        {
            // While Time.time is still below the stored deadline, the click only shows a warning.
            if(prevClickTime > Time.time)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请不要操作过快"));
                return;
            }
            
            GyUtils.Instance.AlertBlueInput(GyUtils.S2T("请输入公告内容"), (string notice) =>
            {
                // The cooldown starts only when the input callback runs, so opening the prompt
                // alone does not lock the button.
                prevClickTime = Time.time + 3.0f;
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.GUILD_CHANGE_NOTICE);
                dos.WriteUTF(notice);
                dos.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos.ToByteArray());
            });
        }
    }
}
