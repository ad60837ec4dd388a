/*
 * Accepts the designed guild mark. It destroys the dialog, which is this button's parent, and
 * sends an NPC_MORE_TALK command with option 1. The payload encodes the five panel selections as
 * one string, followed by the server open time.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    using Object = UnityEngine.Object;
    
    class GuildMakeMarkBtAgree : BaseButton
    {
        public GuildMakeMarkPanel guildMakeMarkPanel = null;
        
        public override void OnClick()
        {
            // Destroy takes effect at the end of the frame, so the panel fields can still be read
            // below.
            Object.Destroy(this.transform.parent.gameObject);
            int bgId = guildMakeMarkPanel.bgId;
            int bgColorId = guildMakeMarkPanel.bgColorId;
            string markType = guildMakeMarkPanel.markType;
            int markId = guildMakeMarkPanel.markId;
            int markColorId = guildMakeMarkPanel.markColorId;

            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.NPC_MORE_TALK);
            dos.WriteSByte(1);
            // Example: bgId 3, bgColorId 1, markType "A", markId 12 and markColorId 2 give
            // "BackGround.00000003.1,Mark.A.00000012.2".
            dos.WriteUTF(string.Format("BackGround.{0:D8}.{1},Mark.{2}.{3:D8}.{4}", bgId, bgColorId, markType, markId, markColorId));
            dos.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }
    }
}
