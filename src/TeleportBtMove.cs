/*
 * Sends one of two teleport requests and closes the panel. A typed player name wins and moves to
 * that player; otherwise the selected registered map is used by its uid. Both requests carry the
 * panel's item id and position before the target string. With neither a name nor a selection, it
 * only shows an alert.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    class TeleportBtMove : BaseButton
    {
        public TeleportPanel teleportPanel;

        protected override void Start()
        {
            base.Start();
            // When GyUtils.isTw is set, the button's images come from the UI_tw folder.
            if (GyUtils.isTw)
            {
                GyUtils.ChangeButtonImage_tw(button, "Teleport.BtMove.normal.0", "UI_tw/UIWindow/");
            }
        }

        public override void OnClick()
        {
            DataOutputStream os = new DataOutputStream();
            // Trimming means a name of only spaces counts as empty and falls through to the map
            // selection.
            string inputName = teleportPanel.inputPlayerName.text.Trim();
            if (!string.IsNullOrEmpty(inputName))
            {
                // 按玩家名字找
                Destroy(teleportPanel.gameObject);
                os.WriteShort(ChannelCommandConstants.TELEPORT_MOVE_TO_PLAYER);
                // itemId
                os.WriteInt(teleportPanel.useItemId);
                // 0洛米亚城，1自己已注册的地图
                os.WriteShort(teleportPanel.position);
                os.WriteUTF(inputName);
                WebSocketChannelClient.Send(os.ToByteArray());
                return;
            }
            // 选择已注册的地图名
            TeleportItem item = TeleportItem.selected;
            if (null != TeleportItem.selected)
            {
                Destroy(teleportPanel.gameObject);
                string uid = item.uid;
                // 245 传送至已注册的map
                os.WriteShort(ChannelCommandConstants.TELEPORT_MOVE_TO_MAP);
                // itemId
                os.WriteInt(teleportPanel.useItemId);
                // 0洛米亚城，1自己已注册的地图
                os.WriteShort(teleportPanel.position);
                os.WriteUTF(uid);
                WebSocketChannelClient.Send(os.ToByteArray());
                return;
            }
            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请输入玩家名称或选择要传送的地图"));
        }
    }
}
