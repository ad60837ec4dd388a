/*
 * Steps the face preview forward one entry and stops at the last; index is raised before the
 * lookup, so from -1 it shows faces[0].
 */
using System;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine;
using BestHTTP.WebSocket;
using Random = UnityEngine.Random;

namespace HotFix_Project
{
    class ChangeFacePreviewBtNext : BaseButton
    {
        public ChangeFacePreviewPanel panel;

        public override void OnClick()
        {
            if (panel.index >= panel.faces.Count - 1)
            {
                return;
            }
            panel.LoadCharacter(panel.faces[++panel.index]);
        }
    }
}
