/*
 * Sends a party invite to the selected friend by name, with a three-second cooldown between sends.
 * A click during the cooldown, or with no friend selected, only shows an alert.
 */
using BestHTTP.WebSocket;
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    /// <summary>
    /// 組隊按鈕
    /// </summary>
    class FriendBtParty : BaseButton
    {
        /// <summary>
        /// 上次点击时间
        /// </summary>
        private static float prevClickTime;
        public override void OnClick()
        {
            if (prevClickTime > Time.time)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请不要操作过快"));
                return;
            }

            FriendItem selected = FriendItem.preClick;
            if (null == selected)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请先选择一个好友"));
                return;
            }

            // The cooldown starts only after both checks pass. For example, a send at Time.time 10
            // blocks clicks until 13. Because the field is static, the cooldown covers every
            // instance of this button.
            prevClickTime = Time.time + 3;

            DataOutputStream dataOutputStream = new DataOutputStream();
            dataOutputStream.WriteShort(ChannelCommandConstants.PARTY_INVITE);
            dataOutputStream.WriteUTF(selected.characterName);
            WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
        }
    }
}
