/*
 * Builds the trade window between two players. On start it looks up both players' data by uid,
 * puts the local player on the left and the partner on the right, and clones each one's appearance
 * into the panel. It also labels their names and attaches the coin, reset and trade button
 * behaviours. Chat typed into the panel's input field is trimmed and sent as a trade-chat packet.
 * The static isOpen flag is raised in Start and lowered in OnDestroy; starterUid and receiveUid
 * must be set before Start runs.
 */
using PeltaRen;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace HotFix_Project
{
    /**
     * 交易窗口
     */
    class TradingRoomPanel : MonoBehaviour
    {

        /// <summary>
        /// Shared by all instances; destroying any panel clears it.
        /// </summary>
        static public bool isOpen = false;
        public string starterUid; //交易发起方
        public string receiveUid; //交易接收方

        void OnDestroy()
        {
            isOpen = false;
        }

        void Start()
        {
            isOpen = true;
            var rootNcRectTransform = transform as RectTransform;
            var starterBean = GyUtils.Instance.FindPlayerData(starterUid);
            var receiveBean = GyUtils.Instance.FindPlayerData(receiveUid);
            // If either player's data can't be found, the panel stays empty, though isOpen has
            // already been set above.
            if (null == starterBean || null == receiveBean)
            {
                return;
            }
            CharacterBean leftBean, rightBean;
            // The left side always shows the local player: when the selected character is the
            // starter, the starter goes left; otherwise the receiver does.
            var isStarter = GlobalCache.SelectedCharacterUid == starterUid;
            if (isStarter)
            {
                leftBean = starterBean;
                rightBean = receiveBean;
            }
            else
            {
                leftBean = receiveBean;
                rightBean = starterBean;
            }
            // The second argument is isLeft, so each player is placed on the side chosen above.
            LoadCharacter(starterBean.gameObject, isStarter);
            LoadCharacter(receiveBean.gameObject, !isStarter);
            rootNcRectTransform.Find("Left/PlayerName").GetComponent<Text>().text = leftBean.characterName;
            rootNcRectTransform.Find("Right/PlayerName").GetComponent<Text>().text = rightBean.characterName;

            // Only the left side, the local player, gets the coin button.
            rootNcRectTransform.Find("Left/BtCoin").gameObject.AddComponent<TradingRoomTradeMesoUpdate>();

            rootNcRectTransform.Find("BtReset").gameObject.AddComponent<TradingRoomTradeCancel>().tradingRoomPanel = gameObject;
            rootNcRectTransform.Find("BtTrade").gameObject.AddComponent<TradingRoomTradeComplete>();

            InputField tradeInputField = rootNcRectTransform.Find("ChatInputField").gameObject.GetComponent<InputField>();
            // Runs when editing ends; blank or whitespace-only text is ignored, and the field is
            // cleared only when a message is sent. The packet is the command short, the UTF text,
            // then the long from GetServerOnOpenTime.
            tradeInputField.onEndEdit.AddListener((string chatContent) =>
            {
                chatContent = chatContent.Trim();
                if ("" == chatContent)
                {
                    return;
                }
                tradeInputField.text = "";
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.TRADE_CHAT);
                dos.WriteUTF(chatContent);
                dos.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos.ToByteArray());
            });
        }

        /**
         * playerNode: 服务器发送过来的玩家garbage对象
         * */
        private void LoadCharacter(GameObject playerNode, bool isLeft)
        {
            // Copies the look of the server-provided player object onto a newly created player
            // under Left/Player or Right/Player, named from starterUid when isLeft and from
            // receiveUid otherwise. Both objects need a CharacterLoader whose hotFixEx is also a
            // CharacterLoader.
            PeltaRen.CharacterLoader idleCharacterLoader = playerNode.GetComponent<PeltaRen.CharacterLoader>();
            CharacterLoader idleHotFixEx = idleCharacterLoader.hotFixEx as CharacterLoader;

            GameObject go = GyUtils.Instance.CreatePlayer("TradingRoomPlayer_" + (isLeft ? starterUid : receiveUid));
            RectTransform rnc = go.transform as RectTransform;
            rnc.SetParent(isLeft ? transform.Find("Left/Player") : transform.Find("Right/Player"));
            rnc.localPosition = Vector3.zero;
            PeltaRen.CharacterLoader newChar = go.GetComponent<PeltaRen.CharacterLoader>();
            if (!isLeft)
            {
                rnc.localEulerAngles = new Vector3(0, 180, 0); //对面玩家的方向需要翻转180度
            }
            CharacterLoader newChar_HotFixEx = newChar.hotFixEx as CharacterLoader;
            // Base slots are set on the loader itself; long coat, glove, shield, accessory and all
            // cash slots go through its hotFixEx.
            newChar.skin = idleCharacterLoader.skin;
            newChar.face = idleCharacterLoader.face;
            newChar.hair = idleCharacterLoader.hair;
            newChar.cap = idleCharacterLoader.cap;
            newChar.coat = idleCharacterLoader.coat;
            newChar.pants = idleCharacterLoader.pants;
            newChar.shoes = idleCharacterLoader.shoes;
            newChar.weapon = idleCharacterLoader.weapon;
            newChar_HotFixEx.longcoat = idleHotFixEx.longcoat;
            newChar_HotFixEx.glove = idleHotFixEx.glove;
            newChar_HotFixEx.shield = idleHotFixEx.shield;
            newChar_HotFixEx.accessoryFrontlet = idleHotFixEx.accessoryFrontlet;
            newChar_HotFixEx.accessoryEye = idleHotFixEx.accessoryEye;
            newChar_HotFixEx.accessoryEar = idleHotFixEx.accessoryEar;
            newChar_HotFixEx.cashCap = idleHotFixEx.cashCap;
            newChar_HotFixEx.cashCape = idleHotFixEx.cashCape;
            newChar_HotFixEx.cashCoat = idleHotFixEx.cashCoat;
            newChar_HotFixEx.cashPants = idleHotFixEx.cashPants;
            newChar_HotFixEx.cashShoes = idleHotFixEx.cashShoes;
            newChar_HotFixEx.cashWeapon = idleHotFixEx.cashWeapon;
            newChar_HotFixEx.cashLongcoat = idleHotFixEx.cashLongcoat;
            newChar_HotFixEx.cashGlove = idleHotFixEx.cashGlove;
            newChar_HotFixEx.cashShield = idleHotFixEx.cashShield;
            newChar_HotFixEx.cashAccessoryFrontlet = idleHotFixEx.cashAccessoryFrontlet;
            newChar_HotFixEx.cashAccessoryEye = idleHotFixEx.cashAccessoryEye;
            newChar_HotFixEx.cashAccessoryEar = idleHotFixEx.cashAccessoryEar;
            newChar_HotFixEx.cashAccessoryNecklace = idleHotFixEx.cashAccessoryNecklace;
        }

    }
}
