/*
 * Party-invite button: sends a party-invite command carrying the target's character name rather
 * than a uid. A static time limit gives a three-second cooldown shared by every instance, so
 * opening a new panel doesn't reset it. Example: a click at time 10 blocks until 13, and a click
 * at 12 only shows a warning.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    /**
     * 组队邀请
     */
    class UserInfoBtPartyInvite : BaseButton
    {

        static float prevClickTime = 0.0f;
        public string characterName;

        public override void OnClick()
        {
            if (prevClickTime > Time.time)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请不要操作过快"), null);
                return;
            }
            prevClickTime = Time.time + 3.0f;

            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.PARTY_INVITE);
            dos.WriteUTF(characterName);
            WebSocketChannelClient.Send(dos.ToByteArray());
        }
    }
}
