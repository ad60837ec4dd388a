/*
 * Trade-invite button: sends a trade-invite command carrying the viewed player's uid as set by
 * UserInfoPanel. It has its own static three-second cooldown, separate from the party button's,
 * shared by every instance; clicks inside the window only show a warning.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    /**
     * 交易邀请
     */
    class UserInfoBtTradeInvite : BaseButton
    {

        static float prevClickTime = 0.0f;
        public string uid; //邀请方的UID

        public override void OnClick()
        {
            if (prevClickTime > Time.time)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请不要操作过快"), null);
                return;
            }
            prevClickTime = Time.time + 3.0f;

            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.TRADE_INVITE);
            dos.WriteUTF(uid);
            WebSocketChannelClient.Send(dos.ToByteArray());
        }
    }
}
