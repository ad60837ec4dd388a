/*
 * Asks the server to prepare a switch to the selected channel, and leaves the button disabled
 * until the object is enabled again.
 */
using System;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine;
using BestHTTP.WebSocket;
using Random = UnityEngine.Random;

namespace HotFix_Project
{
    class ChannelChangeBtChange : BaseButton
    {
        public override void OnClick()
        {
            button.interactable = false;
            
            // -1 is sent when no item, or no channel info, is selected.
            short channelId = -1;
            if (null != ChannelChangeItem.selected && null != ChannelChangeItem.selected.channelInfo)
            {
                channelId = ChannelChangeItem.selected.channelInfo.channelId;
            }
            DataOutputStream writer256 = new DataOutputStream();
            writer256.WriteShort(ChannelCommandConstants.PRE_CHANGE_CHANNEL);
            writer256.WriteShort(channelId);
            writer256.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(writer256.ToByteArray());
        }

        /// <summary>
        /// Re-enabling in OnEnable lets the button work again each time it is shown; the null check
        /// covers a button that is not yet assigned.
        /// </summary>
        void OnEnable()
        {
            if (null == button)
            {
                return;
            }
            button.interactable = true;
        }
    }
}
