/*
 * Steps the hair preview back one entry; at index 0 or -1 it does nothing, so Prev never returns
 * to the player's own hair.
 */
using System;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine;
using BestHTTP.WebSocket;
using Random = UnityEngine.Random;

namespace HotFix_Project
{
    public class ChangeHairPreviewBtPrev : BaseButton
    {
        public ChangeHairPreviewPanel panel;

        public override void OnClick()
        {
            if (panel.index <= 0)
            {
                return;
            }
            panel.LoadCharacter(panel.hairs[--panel.index]);
        }
    }
}
