/*
 * Each press moves the chat mode on to the next of five values and updates the label. The mode is
 * held in statics so other code can read it or set it. Whisper is skipped while no whisper target
 * is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project {
    /// <summary>
    /// 聊天方式: 点击切换 全部/组队/悄悄话/家族/好友, PlayerChat.SendChat 按 chatTypeId 发送
    /// </summary>
    class ChatType : MonoBehaviour, IPointerDownHandler {
        public static int chatTypeId; // 0 全部, 1 组队, 2 悄悄话, 3 家族, 4 好友
        public static string whisperPlayerName = "";
        /// <summary>
        /// Shared label, assigned in Awake; SetChatType needs an awakened ChatType before it is
        /// called.
        /// </summary>
        public static Text t;

        void Awake() {
            t = GetComponentInChildren<Text>();
            chatTypeId = 0;
            t.text = GetLabel(chatTypeId);
        }

        public void OnPointerDown(PointerEventData eventData) {
            // 4 wraps to 0. From mode 1 with an empty whisper name, the next mode is 3 instead of
            // 2.
            int id = (chatTypeId + 1) % 5;
            if (2 == id && string.IsNullOrEmpty(whisperPlayerName)) { // 没有悄悄话对象时跳过
                id = 3;
            }
            SetChatType(id);
            GyUtils.Instance.PlayResourceAudio("UI/BtMouseClick");
        }

        /// <summary>设置聊天方式(点击或聊天键)</summary>
        public static void SetChatType(int id) {
            chatTypeId = id;
            t.text = GetLabel(id);
        }

        private static string GetLabel(int id) {
            switch (id) {
            case 1 :
                return GyUtils.S2T("组队");
            case 2 :
                return whisperPlayerName;
            case 3 :
                return GyUtils.isTw ? GyUtils.S2T("公会") : "家族";
            case 4 :
                return GyUtils.S2T("好友");
            default :
                return GyUtils.S2T("全部");
            }
        }
    }
}
