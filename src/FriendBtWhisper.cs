/*
 * Points chat at the friend picked in the friend list. It reads the shared FriendItem.preClick
 * selection and alerts and stops when nothing is picked. Otherwise it sets the whisper name, chat
 * type 2 and the chat label to that friend's name.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class FriendBtWhisper : BaseButton
    {
        public override void OnClick()
        {
            FriendItem selectedItem = FriendItem.preClick;
            if (null == selectedItem)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择一个好友"));
                return;
            }
            ChatType.whisperPlayerName = selectedItem.characterName;
            ChatType.chatTypeId = 2;
            ChatType.t.text = selectedItem.characterName;
        }
    }
}
