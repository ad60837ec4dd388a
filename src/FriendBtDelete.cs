/*
 * Deletes the friend selected in FriendItem.preClick after the player confirms, sending
 * FRIEND_DELETE followed by that friend's uid. With nothing selected it only shows an alert and
 * sends nothing.
 */
using BestHTTP.WebSocket;
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    /// <summary>
    /// 刪除按鈕
    /// </summary>
    class FriendBtDelete : BaseButton
    {
        public override void OnClick()
        {
            if (null == FriendItem.preClick)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请先选择好友"));
                return;
            }

            string uname = FriendItem.preClick.characterName;

            GyUtils.Instance.AlertBlueConfirm(string.Format(GyUtils.S2T("确定删除好友 {0} 吗?"), uname), delegate (UnityEngine.EventSystems.PointerEventData yes)
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.FRIEND_DELETE);
                // The uid is read from preClick when the player confirms, not when the dialog
                // opened. The name shown in the prompt was captured earlier, at click time.
                dataOutputStream.WriteUTF(FriendItem.preClick.characterUid);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }
}
