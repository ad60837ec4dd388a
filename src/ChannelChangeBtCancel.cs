/*
 * Cancels a channel change by passing the channel change panel's name to ShowOrHidePanel.
 */
using System;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine;
using BestHTTP.WebSocket;
using Random = UnityEngine.Random;

namespace HotFix_Project
{
    class ChannelChangeBtCancel : BaseButton
    {
        public override void OnClick()
        {
            GyUtils.Instance.ShowOrHidePanel("ChannelChangePanel");
        }
    }
}
