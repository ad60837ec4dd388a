/*
 * Handles text submitted from the chat input field. Sends are limited to one every half second,
 * and empty text or text over 50 characters is rejected. A fixed set of @ commands runs locally,
 * and any other text goes to the server on the channel chosen by ChatType.chatTypeId. Start must
 * run first, because it caches the InputField on the wrapped component and starts the coroutine
 * that empties the repeat counter every 60 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using PeltaRen;
using TouchControlsKit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project {
    class PlayerChat {
        /// <summary>
        /// Wrapped component that holds the input field and hosts the coroutines.
        /// </summary>
        private PeltaRen.PlayerChat gyPlayerChat;
        /// <summary>
        /// Time.time before which sends are refused; it starts at 0, so the first attempt passes.
        /// </summary>
        private float nextSendTime = 0;
        /// <summary>
        /// Counts sends of each exact trimmed text since the last clear, which bounds how often the
        /// same text can be repeated.
        /// </summary>
        private readonly Dictionary<string, int> chatContentCount = new Dictionary<string, int>();

        public PlayerChat(PeltaRen.PlayerChat gyPlayerChat) {
            this.gyPlayerChat = gyPlayerChat;
        }

        public void Start() {
            gyPlayerChat.inputField = gyPlayerChat.GetComponent<InputField>();
            gyPlayerChat.StartCoroutine(ClearChatContentCount());
        }

        /// <summary>
        /// Rather than looping, it restarts itself on the same host after each clear, so the
        /// counter resets every 60 seconds for as long as the coroutine chain keeps running.
        /// </summary>
        private IEnumerator ClearChatContentCount() {
            yield return new WaitForSeconds(60);
            chatContentCount.Clear();
            gyPlayerChat.StartCoroutine(ClearChatContentCount());
        }

        public void SendChatContent() {
            float time = Time.time;
            if (time < nextSendTime) {
                GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T("请慢点操作_SendChatContent"), Color.red);
                return ;
            }
            // This is set before any later check, so an attempt that then returns early (no
            // player, empty text, too long) still starts the half-second wait. Example: a call at
            // 10.0 s passes, one at 10.3 s is refused, and one at 10.5 s passes.
            nextSendTime = time + 0.5f;

            GameObject player = GyUtils.Instance.FindMyPlayer();
            if (null == player)
                return ;

            if (!EventSystem.current.alreadySelecting)
                if (Application.isMobilePlatform)
                    EventSystem.current.SetSelectedGameObject(player);

            string chatContent = gyPlayerChat.inputField.text.Trim();
            if (string.IsNullOrEmpty(chatContent))
                return ;

            // The field is cleared before the length check, so over-long text is discarded rather
            // than left in the field for editing.
            gyPlayerChat.inputField.text = "";
#region
            if (chatContent.Length > 50) {
                GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T("字数过多"), Color.red);
                return ;
            }

            // Commands match only the whole trimmed text. Each command returns without sending to
            // the server or touching the repeat counter.
            switch (chatContent) {
            case "@解卡" :
            case "@jk" :
                NpcHandler.CloseOpenedNpc();
                GlobalCache.ChangeMapLock = false;
                GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T("解卡成功"), Color.green);
                return ;
            case "@清理内存" :
            case "@qlnc" :
                GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T("内存清理中, 请稍后..."), Color.green);
                GyUtils.Gc();
                GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T("内存清理完毕"), Color.green);
                return ;
            case "@快捷" :
            case "@kj" :
                GyUtils.OpenNpc(9900004);
                return ;
            case "@优化":
            case "@yh":
                // This is refused while the player's hp is 0 or below.
                if (player.GetComponent<CharacterBean>().characterStatsBean.hp <= 0) {
                    GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T("请先复活"), Color.red);
                    return ;
                }
                GyDenamicSpriteAtlas.Pack();
                return ;
            case "@gj":
                GameObject charUiGameObject;
                // GameObject.Find("TCK") is used without a null check, so this case needs an
                // object named TCK in the scene. The panel goes under its _TCKCanvas child when
                // that exists, otherwise under CharUI.
                Transform tck = GameObject.Find("TCK").transform.Find("_TCKCanvas");
                if (null == tck) {
                    charUiGameObject = GameObject.Find("CharUI");
                } else {
                    charUiGameObject = tck.gameObject;
                }
                // The panel is created only if no child named AutoAttackMonsterPanel already
                // exists under the chosen parent.
                if (null == charUiGameObject.transform.Find("AutoAttackMonsterPanel")) {
                    GyUtils.Instance.InstantiateGameObject("Prefabs/UI/AutoAttackMonsterPanel", charUiGameObject).AddComponent<AutoAttackMonsterPanel>();
                }
                return ;
            default :
                // TryGetValue leaves count at 0 for new text. Example: the sixth identical message
                // in one clear cycle finds count 5 and is refused. The counter clears on a fixed
                // 60-second cycle, so the limit applies per window rather than per rolling minute.
                int count = 0;
                chatContentCount.TryGetValue(chatContent, out count);
                if (5 <= count) {
                    GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T("同样的内容一分钟不能超过5次"), Color.red);
                    return ;
                }
                chatContentCount[chatContent] = ++count;
                SendChat(chatContent);
                return ;
            }
            #endregion
        }

        /// <summary>
        /// This static method skips the throttle, length and repeat checks. Each packet is a short
        /// command code, the UTF text, then a long from GetServerOnOpenTime. Whisper also writes
        /// ChatType.whisperPlayerName before the text. Any id outside 0 to 4 sends nothing.
        /// </summary>
        public static void SendChat(string chatContent) {
            #region
            switch (ChatType.chatTypeId) {
            case 0 :
                var dos1 = new DataOutputStream();
                dos1.WriteShort(ChannelCommandConstants.PLAYER_CHAT);
                dos1.WriteUTF(chatContent);
                dos1.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos1.ToByteArray());
                return ;
            case 1 :
                var dos2 = new DataOutputStream();
                dos2.WriteShort(ChannelCommandConstants.PARTY_CHAT);
                dos2.WriteUTF(chatContent);
                dos2.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos2.ToByteArray());
                return ;
            case 2 :
                var dos3 = new DataOutputStream();
                dos3.WriteShort(ChannelCommandConstants.WHISPER_CHAT);
                dos3.WriteUTF(ChatType.whisperPlayerName);
                dos3.WriteUTF(chatContent);
                dos3.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos3.ToByteArray());
                return ;
            case 3 :
                var dos4 = new DataOutputStream();
                dos4.WriteShort(ChannelCommandConstants.GUILD_CHAT);
                dos4.WriteUTF(chatContent);
                dos4.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos4.ToByteArray());
                return ;
            case 4 :
                var dos5 = new DataOutputStream();
                dos5.WriteShort(ChannelCommandConstants.FRIEND_CHAT);
                dos5.WriteUTF(chatContent);
                dos5.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos5.ToByteArray());
                return ;
            }
        #endregion
        }
    }
}
