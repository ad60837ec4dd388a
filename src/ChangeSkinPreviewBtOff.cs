/*
 * Returns the preview to the player's own skin by passing -1, since LoadCharacter counts 0 as a
 * real skin, and clears the selection.
 */
using System;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine;
using BestHTTP.WebSocket;
using Random = UnityEngine.Random;

namespace HotFix_Project
{
    public class ChangeSkinPreviewBtOff : BaseButton
    {
        public ChangeSkinPreviewPanel panel;

        public override void OnClick()
        {
            panel.LoadCharacter(-1);
            panel.index = -1;
        }
    }
}
