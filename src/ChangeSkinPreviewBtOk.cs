/*
 * Confirms the chosen skin. No selection, or the skin the player already has, brings an alert;
 * otherwise the panel index is sent to the server as an NPC talk reply and the panel is destroyed.
 */
using System;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine;
using BestHTTP.WebSocket;
using Random = UnityEngine.Random;

namespace HotFix_Project
{
    public class ChangeSkinPreviewBtOk : BaseButton
    {
        public ChangeSkinPreviewPanel panel;

        public override void OnClick()
        {
            if (panel.index < 0)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择一个皮肤"));
                return;
            }
            int skin = panel.skins[panel.index];
            // The check reads the player data object, not the preview clone.
            PeltaRen.CharacterLoader character = GyUtils.Instance.FindMyPlayerData().GetComponent<PeltaRen.CharacterLoader>();
            if (skin == character.skin)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("不能选择相同皮肤"));
                return;
            }
            
            DataOutputStream writer88 = new DataOutputStream();
            writer88.WriteShort(ChannelCommandConstants.NPC_MORE_TALK);
            writer88.WriteSByte(1);
            // Sends the position in the list as text, not the skin value itself.
            writer88.WriteUTF(panel.index.ToString());
            writer88.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(writer88.ToByteArray());
            Destroy(transform.parent.gameObject);
        }
    }
}
