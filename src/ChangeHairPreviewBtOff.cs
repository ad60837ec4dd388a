/*
 * Returns the preview to the player's own hair, since LoadCharacter treats 0 as no choice, and
 * resets the selection to -1.
 */
using System;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine;
using BestHTTP.WebSocket;
using Random = UnityEngine.Random;

namespace HotFix_Project
{
    public class ChangeHairPreviewBtOff : BaseButton
    {
        public ChangeHairPreviewPanel panel;

        public override void OnClick()
        {
            panel.LoadCharacter(0);
            panel.index = -1;
        }
    }
}
