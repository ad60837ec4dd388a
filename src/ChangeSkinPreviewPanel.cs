/*
 * Shows a skin-change preview: an NPC node built with npcId, the msg text parsed into the Msg
 * node, and a clone of the player with a candidate skin. npcId and msg must be set before Start
 * reads them, and skins before any button is used. Start attaches the five buttons, which move
 * index through skins and call LoadCharacter to rebuild the clone. Unlike face and hair, skin 0 is
 * a valid choice, so -1 means none chosen.
 */
using System;
using System.Collections.Generic;
using PeltaRen;
using UnityEngine.UI;
using ChineseConverter;
using UnityEngine;
using BestHTTP.WebSocket;
using CodeStage.AntiCheat.ObscuredTypes;
using Random = UnityEngine.Random;

namespace HotFix_Project
{
    public class ChangeSkinPreviewPanel : MonoBehaviour
    {
        public int npcId;
        public string msg;
        public List<int> skins;
        /// <summary>
        /// Position in skins of the skin on show, or -1 for the player's own skin; the buttons keep
        /// it between -1 and skins.Count-1.
        /// </summary>
        public int index;
        public CharacterLoader characterLoaderExCopy;

        private RectTransform rt;

        void Start()
        {
            index = -1;
            rt = transform as RectTransform;

            Transform npcT = rt.Find("Npc");
            GameObject npcObj = GyUtils.Instance.LoadNodeNotImage(npcT);
            PeltaRen.Npc npcEx = npcObj.AddComponent<PeltaRen.Npc>();
            npcEx.id = npcId;
            npcEx.isCopy = true;

            GyUtils.Instance.ParseAllTextColorAndId(msg, rt.Find("Msg"));
            // Passes -1 explicitly to show the player's own skin first, since 0 would select skin
            // 0.
            LoadCharacter(-1);
            rt.Find("BtPrev").gameObject.AddComponent<ChangeSkinPreviewBtPrev>().panel = this;
            rt.Find("BtNext").gameObject.AddComponent<ChangeSkinPreviewBtNext>().panel = this;
            rt.Find("BtOk").gameObject.AddComponent<ChangeSkinPreviewBtOk>().panel = this;
            rt.Find("BtOff").gameObject.AddComponent<ChangeSkinPreviewBtOff>().panel = this;
            rt.Find("BtExit").gameObject.AddComponent<ChangeSkinPreviewBtExit>();
            
            if (GyUtils.isTw)
            {
                GyUtils.ChangeButtonImage_tw(rt.Find("BtPrev").GetComponent<Button>(), "UtilDlgEx_Avatar.BtPrev.normal.0");
                GyUtils.ChangeButtonImage_tw(rt.Find("BtNext").GetComponent<Button>(), "UtilDlgEx_Avatar.BtNext.normal.0");
                GyUtils.ChangeButtonImage_tw(rt.Find("BtOk").GetComponent<Button>(), "KeyConfig.BtOK.normal.0");
                GyUtils.ChangeButtonImage_tw(rt.Find("BtOff").GetComponent<Button>(), "UtilDlgEx_Avatar.BtOff.normal.0");
                GyUtils.ChangeButtonImage_tw(rt.Find("BtExit").GetComponent<Button>(), "UtilDlgEx_Avatar.BtExit.normal.0");
            }
        }

        /// <summary>
        /// Rebuilds the preview clone: clears the Player anchor, creates a new player under it,
        /// reparents it to the anchor's origin and copies face, hair and all equipment from the
        /// local player.
        /// </summary>
        public CharacterLoader LoadCharacter(int skin = -1)
        {
            GyUtils.Instance.DeleteAllChildren(rt.Find("Player"));
            PeltaRen.CharacterLoader myPlayer = GyUtils.Instance.FindMyPlayer().GetComponent<PeltaRen.CharacterLoader>();
            CharacterLoader myPlayerEx = (myPlayer.hotFixEx as CharacterLoader);
            var playerObj = GyUtils.Instance.CreatePlayer("ChangeSkinPreviewPlayer");
            RectTransform playerRt = playerObj.transform as RectTransform;
            playerRt.SetParent(rt.Find("Player"));
            playerRt.localPosition = Vector3.zero;
            PeltaRen.CharacterLoader player = playerObj.GetComponent<PeltaRen.CharacterLoader>();
            CharacterLoader playerEx = player.hotFixEx as CharacterLoader;
            // Any value 0 or above is used as given, so 0 shows skin 0, while -1 falls back to
            // myPlayer.skin.
            player.skin = skin >= 0 ? skin : myPlayer.skin;
            player.face = myPlayer.face;
            player.hair = myPlayer.hair;
            player.cap = myPlayer.cap;
            player.coat = myPlayer.coat;
            player.pants = myPlayer.pants;
            player.shoes = myPlayer.shoes;
            player.weapon = myPlayer.weapon;
            playerEx.longcoat = myPlayerEx.longcoat;
            playerEx.glove = myPlayerEx.glove;
            playerEx.shield = myPlayerEx.shield;
            playerEx.accessoryFrontlet = myPlayerEx.accessoryFrontlet;
            playerEx.accessoryEye = myPlayerEx.accessoryEye;
            playerEx.accessoryEar = myPlayerEx.accessoryEar;
            playerEx.cashCap = myPlayerEx.cashCap;
            playerEx.cashCape = myPlayerEx.cashCape;
            playerEx.cashCoat = myPlayerEx.cashCoat;
            playerEx.cashPants = myPlayerEx.cashPants;
            playerEx.cashShoes = myPlayerEx.cashShoes;
            playerEx.cashWeapon = myPlayerEx.cashWeapon;
            playerEx.cashLongcoat = myPlayerEx.cashLongcoat;
            playerEx.cashGlove = myPlayerEx.cashGlove;
            playerEx.cashShield = myPlayerEx.cashShield;
            playerEx.cashAccessoryFrontlet = myPlayerEx.cashAccessoryFrontlet;
            playerEx.cashAccessoryEye = myPlayerEx.cashAccessoryEye;
            playerEx.cashAccessoryEar = myPlayerEx.cashAccessoryEar;
            playerEx.cashAccessoryNecklace = myPlayerEx.cashAccessoryNecklace;
            
            // Skins get no name lookup, so the label is emptied instead.
            rt.Find("Bar/HairName").GetComponent<Text>().text = "";
            
            characterLoaderExCopy = playerEx;
            return playerEx;
        }
    }
}
