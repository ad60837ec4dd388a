/*
 * Fame-up button of the user info panel: on click it sends a fame-up command with the uid that
 * UserInfoPanel set; the client adds no cooldown or confirmation.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    /**
     * 加人气
     */
    class UserInfoBtFameUp : BaseButton
    {

        public string uid; //被操作的UID

        public override void OnClick()
        {
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.FAME_UP);
            dos.WriteUTF(uid);
            WebSocketChannelClient.Send(dos.ToByteArray());
        }
    }
}
