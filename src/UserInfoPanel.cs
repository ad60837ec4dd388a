/*
 * Fills the player info window for the player whose uid is set before Start. It clones that
 * player's look into the Player node, copies the name label, and shows level, job and fame. It
 * wires the action buttons and lists equipment with icons, names and quality effects. When the uid
 * is the local player's own, the party, trade and fame buttons are disabled instead of given
 * behaviours. Each equipment row's icon path is built from its item id and the sprite is loaded
 * through a callback from the inventory sprite atlas.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace HotFix_Project
{
    public class UserInfoPanel : MonoBehaviour
    {

        public string uid;

        void Start()
        {
            // Missing player data leaves the panel as instantiated.
            var characterBean = GyUtils.Instance.FindPlayerData(uid);
            if (null == characterBean)
            {
                return;
            }

            var rootNcRectTransform = transform as RectTransform;

            // On mobile the close and fame buttons are scaled up by a factor of two.
            if (Application.isMobilePlatform)
            {
                rootNcRectTransform.Find("KeyConfig.BtClose.normal.0").localScale *= 2;
                rootNcRectTransform.Find("BtFameUp").localScale *= 2;
                rootNcRectTransform.Find("BtFameDown").localScale *= 2;
            }

            GameObject rightPlayerObj = LoadCharacter(characterBean.gameObject);
            // The player's CharacterName child is copied under the cloned figure so the panel
            // shows the same name label.
            GyUtils.Instance.InstantiateGameObject(characterBean.transform.Find("CharacterName").gameObject, rightPlayerObj);

            if (uid == GlobalCache.SelectedCharacterUid)
            {
                rootNcRectTransform.Find("BtPartyInvite").GetComponent<Button>().interactable = false;
                rootNcRectTransform.Find("BtTradeInvite").GetComponent<Button>().interactable = false;
                rootNcRectTransform.Find("BtFameUp").GetComponent<Button>().interactable = false;
                rootNcRectTransform.Find("BtFameDown").GetComponent<Button>().interactable = false;
            }
            else
            {
                // Party invite receives the character name; the trade and fame buttons receive the
                // uid.
                rootNcRectTransform.Find("BtPartyInvite").gameObject.AddComponent<UserInfoBtPartyInvite>().characterName = characterBean.characterName;
                rootNcRectTransform.Find("BtTradeInvite").gameObject.AddComponent<UserInfoBtTradeInvite>().uid = uid;
                rootNcRectTransform.Find("BtFameUp").gameObject.AddComponent<UserInfoBtFameUp>().uid = uid;
                rootNcRectTransform.Find("BtFameDown").gameObject.AddComponent<UserInfoBtFameDown>().uid = uid;
            }
            // Added in both branches, so the equipment view can be toggled when viewing oneself
            // too.
            rootNcRectTransform.Find("BtItem").gameObject.AddComponent<UserInfoBtItem>();
            rootNcRectTransform.Find("Level").GetComponent<Text>().text = characterBean.level.ToString();
            rootNcRectTransform.Find("Job").GetComponent<Text>().text = GyUtils.GetCharacterJobName(characterBean.jobId);
            rootNcRectTransform.Find("Fame").GetComponent<Text>().text = characterBean.fame.ToString();
            // Copies the character name to the system clipboard and confirms with an alert.
            rootNcRectTransform.Find("BtCopyPlayerName").GetComponent<Button>().onClick.AddListener(() =>
            {
                GUIUtility.systemCopyBuffer = characterBean.characterName;
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("复制成功"), null);
            });

            RectTransform equippedViewviewRtf = rootNcRectTransform.Find("EquippedScrollView").GetComponent<ScrollRect>().content; //装备列表
            foreach (ItemEquipBean itemEquipBean in characterBean.itemEquipList)
            {
                // Entries with position 0 or above are skipped; only negative positions are listed
                // in this view.
                if (itemEquipBean.position >= 0)
                {
                    continue;
                }
                var itemEquipBeanEx = itemEquipBean.hotFixEx as ItemEquipBeanEx;
                int itemId = itemEquipBean.equipId;
                GameObject shopItemPrefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab");
                GameObject shopItemObj = GyUtils.Instance.InstantiateGameObject(shopItemPrefab, equippedViewviewRtf);
                Transform imageNode = shopItemObj.transform.Find("Icon");
                string itemType = GyUtils.Instance.GetItemType(itemId); //ItemType目录名
                // Example: id 1302000 pads to 01302000, prefix 0130, giving
                // /Item/<type>/0130/01302000.info.icon.png.
                string itemIdStr = itemId.ToString().PadLeft(8, '0'); //itemId，并前补0补到位数=8
                string itemIdPrefix = itemIdStr.Substring(0, 4); //道具id FFFFxxxx 的前部分匹配的文件夹
                string url = "/Item/" + itemType + "/" + itemIdPrefix + "/" + itemIdStr + ".info.icon.png";
                // Equip items switch to a character path. If GetWzItemInfoOutlinkId calls back
                // before returning, the linked id replaces the folder; for example, link 1302001
                // gives /Character/<type>/01302001/info.icon.png. A callback arriving after
                // GetImage below has already received the url changes nothing.
                if (GyUtils.Instance.IsEquip(itemId))
                {
                    string equipType = GyUtils.Instance.GetEquipType(itemId);
                    url = "/Character/" + equipType + "/" + itemIdStr + "/info.icon.png";
                    GyUtils.GetWzItemInfoOutlinkId(itemId, (linkId) =>
                    {
                        url = $"/Character/{equipType}/{linkId:D8}/info.icon.png"; ;
                    });
                    imageNode.gameObject.AddComponent<PeltaRen.ShowEquipDetail>().itemEquipBean = itemEquipBean;
                }
                // The check on imageNode covers the row being destroyed before the sprite arrives;
                // otherwise the icon takes the sprite's native size.
                MapLoader.inventorySpriteAtlas.GetImage(url, (sprite) =>
                {
                    if (null == imageNode)
                    {
                        return;
                    }
                    Image image = imageNode.GetComponent<Image>();
                    image.sprite = sprite;
                    image.SetNativeSize();
                });
                Text skillNameText = shopItemObj.transform.Find("Detail/ItemName").gameObject.GetComponent<Text>();
                string itemNameStr = "";
                // The name appears only if GetItemNameById calls back before returning; otherwise
                // the label stays empty.
                GyUtils.Instance.GetItemNameById(itemId, (itemName) =>
                {
                    itemNameStr = itemName;
                });
                skillNameText.text = itemNameStr;
                Text skillDescText = shopItemObj.transform.Find("Detail/Price").GetComponent<Text>();
                skillDescText.text = "";
                // Border light and background color both get a 36 by 36 frame offset by (1, -1) in
                // the icon's parent; outline and flow light go on the icon image itself.
                GyUtils.ShowBorderLight(itemEquipBeanEx, imageNode.parent, (borderImageRectTransform) =>
                {
                    borderImageRectTransform.anchoredPosition = new Vector2(1.0f, -1.0f);
                    borderImageRectTransform.sizeDelta = new Vector2(36f, 36f);
                }, 2f);
                GyUtils.ShowOutLight(itemEquipBeanEx, imageNode.GetComponent<Image>(), 0.1f);
                GyUtils.ShowFlowLight(itemEquipBeanEx, imageNode.GetComponent<Image>());
                GyUtils.ShowBgColor(itemEquipBeanEx, imageNode.parent, (borderImageRectTransform) =>
                {
                    borderImageRectTransform.anchoredPosition = new Vector2(1.0f, -1.0f);
                    borderImageRectTransform.sizeDelta = new Vector2(36f, 36f);
                });
            }
        }

        /**
         * playerNode: 服务器发送过来的玩家garbage对象
         * */
        private GameObject LoadCharacter(GameObject playerNode)
        {
            // Same appearance copy as the trade window, for one figure named UserInfoPlayer under
            // the Player node; the new object is returned so the caller can attach the name label.
            PeltaRen.CharacterLoader idleCharacterLoader = playerNode.GetComponent<PeltaRen.CharacterLoader>();
            CharacterLoader idleHotFixEx = idleCharacterLoader.hotFixEx as CharacterLoader;

            GameObject go = GyUtils.Instance.CreatePlayer("UserInfoPlayer");
            RectTransform rnc = go.transform as RectTransform;
            rnc.SetParent(transform.Find("Player"));
            rnc.localPosition = Vector3.zero;
            PeltaRen.CharacterLoader newChar = go.GetComponent<PeltaRen.CharacterLoader>();
            CharacterLoader newChar_HotFixEx = newChar.hotFixEx as CharacterLoader;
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
            return go;
        }

    }
}
