/*
 * Sends a friend request for a typed name. Clicking opens a text prompt, and when the prompt hands
 * back a name the callback writes FRIEND_ADD and then that name, and sends the bytes over the
 * channel.
 */
using BestHTTP.WebSocket;
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    /// <summary>
    /// 添加按钮
    /// </summary>
    class FriendBtAdd : BaseButton
    {
        public override void OnClick()
        {
            GyUtils.Instance.AlertBlueInput(GyUtils.S2T("请输入名称"), delegate (string invitedPlayerName)
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.FRIEND_ADD);
                dataOutputStream.WriteUTF(invitedPlayerName);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }
}
