/*
 * Sets up the teleport window. It adds a KeyboardLock, requests the registered maps for useItemId
 * with the server time, and attaches the register, delete and move buttons. Each button points
 * back to this panel for the item id, position and name input. useItemId is read in Start, so it
 * has to be set before the first frame.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class TeleportPanel : MonoBehaviour
    {
        public int useItemId;
        /// <summary>
        /// Sent as a short by the move button ahead of the target.
        /// </summary>
        public short position;
        public InputField inputPlayerName;

        private void Start()
        {
            gameObject.AddComponent<KeyboardLock>();
            inputPlayerName = transform.Find("InputPlayerName").GetComponent<InputField>();
            DataOutputStream os = new DataOutputStream();
            // 241 自动翻墙(玩家已注册的地图),itemId
            os.WriteShort(ChannelCommandConstants.TELEPORT_RELOAD_ALL);
            os.WriteInt(useItemId);
            os.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(os.ToByteArray());
            // Buttons are attached here rather than in the prefab, and each gets this panel so its
            // requests use the same item id.
            transform.Find("BtRegister").gameObject.AddComponent<TeleportBtRegister>().teleportPanel = this;
            transform.Find("BtDelete").gameObject.AddComponent<TeleportBtDelete>().teleportPanel = this;
            transform.Find("BtMove").gameObject.AddComponent<TeleportBtMove>().teleportPanel = this;
            if (GyUtils.isTw)
            {
                transform.Find("bg").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/Teleport.backgrnd");
            }
        }
    }
}
