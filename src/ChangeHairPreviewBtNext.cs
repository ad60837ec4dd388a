/*
 * Steps the hair preview forward one entry and stops at the last; index is raised before the
 * lookup, so from -1 it shows hairs[0].
 */
using System;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine;
using BestHTTP.WebSocket;
using Random = UnityEngine.Random;

namespace HotFix_Project
{
    public class ChangeHairPreviewBtNext : BaseButton
    {
        public ChangeHairPreviewPanel panel;

        public override void OnClick()
        {
            if (panel.index >= panel.hairs.Count - 1)
            {
                return;
            }
            panel.LoadCharacter(panel.hairs[++panel.index]);
        }
    }
}
