/*
 * Sends a teleport-register request carrying only the panel's item id, with no local checks.
 */
using PeltaRen;

namespace HotFix_Project
{
    class TeleportBtRegister : BaseButton
    {
        public TeleportPanel teleportPanel;

        public override void OnClick()
        {
            DataOutputStream os = new DataOutputStream();
            // 242 注册传送地址
            os.WriteShort(ChannelCommandConstants.TELEPORT_REGISTER);
            os.WriteInt(teleportPanel.useItemId);
            WebSocketChannelClient.Send(os.ToByteArray());
        }
    }
}
