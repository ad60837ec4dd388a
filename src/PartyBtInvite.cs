/*
 * Asks for a player name and sends a party invitation for it, with a short client-side cooldown
 * between sends.
 */
using UnityEngine;

namespace HotFix_Project
{
    internal class PartyBtInvite : BaseButton
    {
        /// <summary>
        /// Static, so the cooldown is shared by every invite button. It holds the earliest
        /// Time.time at which a new invite is accepted.
        /// </summary>
        private static float prevClickTime;

        public override void OnClick()
        {
            // The cooldown starts only when a name is submitted. A send at Time.time 10 blocks
            // clicks until 13, and a click at exactly 13 passes because the test is strict.
            if (prevClickTime > Time.time)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请不要操作过快"));
                return;
            }

            GyUtils.Instance.AlertBlueInput(GyUtils.S2T("请输入玩家名称"), playerName =>
            {
                //客户端防止刷包
                prevClickTime = Time.time + 3;
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.PARTY_INVITE);
                //邀请玩家的角色名
                dataOutputStream.WriteUTF(playerName);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }
}
