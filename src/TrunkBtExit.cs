/*
 * Closes the storage window two levels up, clears the opened NPC id and tells the server the
 * storage is closed.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    class TrunkBtExit : BaseButton
    {
        public override void OnClick()
        {
            // Reset first so the NPC can be opened again after the window closes.
            NpcHandler.openedNpcId = 0;
            Destroy(transform.parent.parent.gameObject);
            DataOutputStream os = new DataOutputStream();
            // 344 游戏助手退出挂机
            os.WriteShort(ChannelCommandConstants.CLOSE_TRUNK);
            WebSocketChannelClient.Send(os);
        }
    }
}
