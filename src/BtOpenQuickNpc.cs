/*
 * Sends a request to open one fixed NPC when clicked, after closing any NPC already open, and
 * keeps the button non-interactable for one second so repeated clicks cannot send the request
 * again in that time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using PeltaRen;
using BestHTTP.WebSocket;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.IO.Compression;
using UnityEngine;
using ChineseConverter;
using Random = UnityEngine.Random;

namespace HotFix_Project
{
    class BtOpenQuickNpc : BaseButton
    {
        public override void OnClick()
        {
            button.interactable = false;

            int npcId = 9900004;
            // Closes the current NPC before recording the new id, so openedNpcId names the NPC
            // just requested.
            NpcHandler.CloseOpenedNpc();
            NpcHandler.openedNpcId = npcId;
            DataOutputStream writer = new DataOutputStream();
            writer.WriteShort(ChannelCommandConstants.OPEN_NPC);
            writer.WriteInt(npcId);
            writer.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(writer.ToByteArray());

            StartCoroutine(RevertButton());
        }

        IEnumerator RevertButton()
        {
            yield return new WaitForSeconds(1);
            button.interactable = true;
        }
    }
}
