/*
 * Confirms the chosen face. No selection, or a face equal to the player's current one, brings an
 * alert; otherwise the panel index goes to the server as an NPC talk reply and the panel closes.
 */
using PeltaRen;
using UnityEngine;
using BestHTTP.WebSocket;

namespace HotFix_Project
{
    class ChangeFacePreviewBtOk : BaseButton
    {
        public ChangeFacePreviewPanel panel;

        public override void OnClick()
        {
            if (panel.index < 0)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择一个脸型"));
                return;
            }
            int face = panel.faces[panel.index];
            PeltaRen.CharacterLoader character = GyUtils.Instance.FindMyPlayerData().GetComponent<PeltaRen.CharacterLoader>();
            if (face == character.face)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("不能选择相同脸型"));
                return;
            }
            
            DataOutputStream writer88 = new DataOutputStream();
            writer88.WriteShort(ChannelCommandConstants.NPC_MORE_TALK);
            writer88.WriteSByte(1);
            // Sends the position in the list as text, not the face id.
            writer88.WriteUTF(panel.index.ToString());
            writer88.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(writer88.ToByteArray());
            Destroy(transform.parent.gameObject);
        }
    }
}
