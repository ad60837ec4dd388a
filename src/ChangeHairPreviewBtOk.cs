/*
 * Confirms the chosen hair. No selection, or the player's current hair, brings an alert; otherwise
 * the panel index is sent to the server as an NPC talk reply and the panel closes.
 */
using PeltaRen;
using BestHTTP.WebSocket;

namespace HotFix_Project
{
    public class ChangeHairPreviewBtOk : BaseButton
    {
        public ChangeHairPreviewPanel panel;

        public override void OnClick()
        {
            if (panel.index < 0)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择一个发型"));
                return;
            }
            // Compared against the player data object, not against the preview clone.
            int hair = panel.hairs[panel.index];
            PeltaRen.CharacterLoader character = GyUtils.Instance.FindMyPlayerData().GetComponent<PeltaRen.CharacterLoader>();
            if (hair == character.hair)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("不能选择相同发型"));
                return;
            }
            
            DataOutputStream writer88 = new DataOutputStream();
            writer88.WriteShort(ChannelCommandConstants.NPC_MORE_TALK);
            writer88.WriteSByte(1);
            // Sends the position in the list as text, not the hair id.
            writer88.WriteUTF(panel.index.ToString());
            writer88.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(writer88.ToByteArray());
            Destroy(transform.parent.gameObject);
        }
    }
}
