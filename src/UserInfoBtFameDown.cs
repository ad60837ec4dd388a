/*
 * Fame-down button of the user info panel: on click it sends a fame-down command with the uid that
 * UserInfoPanel set; the client adds no cooldown or confirmation.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    /**
     * 减人气
     */
    class UserInfoBtFameDown : BaseButton
    {

        public string uid; //被操作的UID

        public override void OnClick()
        {
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.FAME_DOWN);
            dos.WriteUTF(uid);
            WebSocketChannelClient.Send(dos.ToByteArray());
        }
    }
}
