/*
 * Asks for confirmation and then sends a teleport-delete request for the row selected in the
 * teleport list, along with the panel's item id.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    class TeleportBtDelete : BaseButton
    {
        public TeleportPanel teleportPanel;

        public override void OnClick()
        {
            TeleportItem item = TeleportItem.selected;
            // With no selection only an alert is shown and nothing is sent.
            if (null == TeleportItem.selected)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择要删除的地图"));
                return;
            }
            // mapId is captured now, so the request uses the map chosen at click time even if the
            // selection changes before confirming.
            int mapId = item.mapId;
            GyUtils.Instance.AlertBlueConfirm(string.Format(GyUtils.S2T("确定删除地图 {0} 吗?"), item.mapName.text), delegate (PointerEventData yes)
            {
                DataOutputStream os = new DataOutputStream();
                // 243删除传送地址
                os.WriteShort(ChannelCommandConstants.TELEPORT_DELETE);
                // itemId
                os.WriteInt(teleportPanel.useItemId);
                // mapId
                os.WriteInt(mapId);
                WebSocketChannelClient.Send(os.ToByteArray());
            });
        }
    }
}
