/*
 * Drives the trunk window. Start attaches the buttons and tabs to the panel's child nodes, shows
 * an NPC and a copy of the player's character, and sends RELOAD_TRUNK_ITEM_LIST.
 * ReLoadInTrunkItemList rebuilds the left list from the player's four item lists, keeping only
 * entries whose position is 30000, while TrunkTab fills the right side. The player data, the left
 * list content and both coin listeners live in static fields, so each new panel's Awake or Start
 * replaces what an earlier panel stored.
 */
using BestHTTP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeltaRen;

namespace HotFix_Project
{
    class TrunkPanel : MonoBehaviour
    {
        /// <summary>
        /// Set in Start from the player's data. ReLoadInTrunkItemList does nothing while this is
        /// null.
        /// </summary>
        private static CharacterBean characterBean;
        /// <summary>
        /// Content transform of Left/Scroll View, set in Start. Each reload destroys its children
        /// and refills it.
        /// </summary>
        public static RectTransform leftItemList;

        /// <summary>
        /// Read once in Start, where it is copied onto the Npc component added to Left/Npc.
        /// </summary>
        public int npcId;

        /// <summary>
        /// Its handler writes each new value into Right/Coin, formatted with thousands separators.
        /// </summary>
        private static ValueChangeListener<long> playerMesoChange;

        public static ValueChangeListener<long> PlayerMesoChange
        {
            get { return playerMesoChange; }
        }

        /// <summary>
        /// Its handler writes each new value into Left/Coin, the text that TrunkBtOutCoin reads as
        /// the trunk's amount.
        /// </summary>
        private static ValueChangeListener<long> trunkMesoChange;

        public static ValueChangeListener<long> TrunkMesoChange
        {
            get { return trunkMesoChange; }
        }

        void Awake()
        {
            // The handlers capture root so they can tell whether this panel still exists. Unity
            // makes a destroyed GameObject compare equal to null, so a change reported after the
            // panel is gone is ignored rather than touching a dead transform.
            GameObject root = gameObject;

            // A fresh listener is created on every Awake, so the static property only reaches this
            // panel's handler. Handlers attached to an earlier panel's listener are no longer
            // reached through it.
            playerMesoChange = new ValueChangeListener<long>();
            playerMesoChange.OnVariableChange += delegate(long newValue)
            {
                if (null == root)
                {
                    return;
                }
                // N0 adds group separators, so 1234567 shows as "1,234,567" under a culture using
                // commas. TrunkBtOutCoin removes those commas before using the text as a default.
                root.transform.Find("Right/Coin").GetComponent<Text>().text = newValue.ToString("N0");
            };

            trunkMesoChange = new ValueChangeListener<long>();
            trunkMesoChange.OnVariableChange += delegate(long newValue)
            {
                if (null == root)
                {
                    return;
                }
                root.transform.Find("Left/Coin").GetComponent<Text>().text = newValue.ToString("N0");
            };
        }

        void Start()
        {
            RectTransform panel = (RectTransform)transform;

            // On mobile or in the editor, the panel is moved under the TCK canvas, placed at the
            // world origin and scaled to 1.5 on every axis.
            if (Application.isMobilePlatform || Application.isEditor)
            {
                panel.SetParent(GameObject.Find("TCK/_TCKCanvas").transform);
                panel.position = Vector3.zero;
                panel.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            }

            GyUtils.AddBigBackgroundLock(gameObject);

            // The NPC image node gets a copied Npc component carrying this panel's npcId.
            PeltaRen.Npc npc = GyUtils.Instance.LoadNodeNotImage(panel.Find("Left/Npc")).AddComponent<PeltaRen.Npc>();
            npc.id = npcId;
            npc.isCopy = true;

            Transform tabRoot = panel.Find("Right/Tab");
            // Every child of Right/Tab becomes a TrunkTab. Whichever tab has its Selected child
            // active fills the right list in its own Start.
            for (int i = 0, j = tabRoot.childCount; i < j; i++)
            {
                tabRoot.GetChild(i).gameObject.AddComponent<TrunkTab>();
            }

            panel.Find("Left/BtExit").gameObject.AddComponent<TrunkBtExit>();
            panel.Find("Left/BtGet").gameObject.AddComponent<TrunkBtGet>();
            panel.Find("Left/BtOutCoin").gameObject.AddComponent<TrunkBtOutCoin>();
            panel.Find("Right/BtPut").gameObject.AddComponent<TrunkBtPut>();
            panel.Find("Right/BtInCoin").gameObject.AddComponent<TrunkBtInCoin>();

            // characterBean and leftItemList are both assigned before the reload request is sent.
            // So ReLoadInTrunkItemList has what it needs whenever it is called after this point.
            characterBean = GyUtils.Instance.FindMyPlayerData();

            leftItemList = panel.Find("Left/Scroll View").GetComponent<ScrollRect>().content;

            DataOutputStream dataOutputStream = new DataOutputStream();
            dataOutputStream.WriteShort(ChannelCommandConstants.RELOAD_TRUNK_ITEM_LIST);
            dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dataOutputStream.ToByteArray());

            // Copies the player's ActionOffset subtree into Right/Player, then overwrites the
            // copy's local rotation.
            GameObject playerCopy = Instantiate(characterBean.transform.Find("ActionOffset").gameObject, panel.Find("Right/Player"));
            playerCopy.transform.localRotation = new Quaternion(0, 0, 0, 0);

            // The coin text is set directly from meso here because the listener handlers only run
            // when a change is reported.
            transform.Find("Right/Coin").GetComponent<Text>().text = characterBean.meso.ToString("N0");
        }

        /// <summary>
        /// 重新加载箱子左边的物品列表
        /// </summary>
        public static void ReLoadInTrunkItemList()
        {
            // Both guards return early until Start has stored the player data and the list
            // content, so an early call builds nothing.
            if (null == characterBean)
            {
                return;
            }
            if (null == leftItemList)
            {
                return;
            }

            // Old rows are removed first, so repeated reloads do not stack duplicate rows.
            GyUtils.Instance.DeleteAllChildren(leftItemList, true);

            // 装备
            foreach (ItemEquipBean itemEquipBean in characterBean.itemEquipList)
            {
                // Equipment, consume, install and etc lists are scanned in that order with the
                // same rule. Only entries whose position equals 30000 get a row, so the left list
                // shows them grouped by kind in that order.
                short slot = itemEquipBean.position;

                if (30000 != slot)
                {
                    continue;
                }

                // Each row is a new ShopItem prefab instance placed under leftItemList.
                GameObject shopItem = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"), leftItemList);
                Transform imageNode = shopItem.transform.Find("Icon");
                PeltaRen.ShowEquipDetail showEquipDetail = imageNode.gameObject.AddComponent<PeltaRen.ShowEquipDetail>();

                int thisEquipId = itemEquipBean.equipId;
                // The whole bean is handed to ShowEquipDetail, so the row keeps the equipment's
                // uid and equipId.
                showEquipDetail.itemEquipBean = itemEquipBean;

                string itemType = GyUtils.Instance.GetItemType(thisEquipId);
                // Ids are padded to eight digits, and the first four form a folder. For example,
                // 2000000 gives "02000000" and "/Item/<type>/0200/02000000.info.icon.png". An
                // equipment id instead uses "/Character/<equipType>/02000000/info.icon.png".
                string itemIdStr = thisEquipId.ToString().PadLeft(8, '0');
                string prefixStr = itemIdStr.Substring(0, 4);
                string filename = "/Item/" + itemType + "/" + prefixStr + "/" + itemIdStr + ".info.icon.png";
                if (GyUtils.Instance.IsEquip(thisEquipId))
                {
                    string equipType = GyUtils.Instance.GetEquipType(thisEquipId);
                    filename = "/Character/" + equipType + "/" + itemIdStr + "/info.icon.png";
                }
                GyUtils.Instance.GetImage(filename, delegate (Sprite sprite)
                {
                    // The icon arrives through a callback, and a later reload may have destroyed
                    // this row by then. The destroyed-object check stops the write in that case.
                    if (!imageNode)
                    {
                        return;
                    }

                    Image image = imageNode.GetComponent<Image>();
                    image.sprite = sprite;
                    image.SetNativeSize();
                });

                GyUtils.Instance.GetItemNameById(thisEquipId, delegate (string itemName)
                {
                    if (!imageNode)
                    {
                        return;
                    }
                    shopItem.transform.Find("Detail/ItemName").GetComponent<Text>().text = itemName;
                });

                // The price text of the shared shop prefab is blanked, since these rows have no
                // price.
                shopItem.transform.Find("Detail/Price").GetComponent<Text>().text = "";
            }

            // 消耗品
            foreach (ItemConsumeBean itemConsumeBean in characterBean.itemConsumeList)
            {
                short slot = itemConsumeBean.position;

                if (30000 != slot)
                {
                    continue;
                }

                GameObject shopItem = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"), leftItemList);
                GameObject imageNode = shopItem.transform.Find("Icon").gameObject;
                // A count is drawn only when quantity is not 1, so single items show no number.
                if (1 != itemConsumeBean.quantity)
                {
                    GyUtils.Instance.ShowQuantity(imageNode.transform, itemConsumeBean.quantity);
                }

                int thisItemId = itemConsumeBean.itemId;
                PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                showItemDetail.itemId = thisItemId;
                showItemDetail.position = slot;
                // Copies expire and uid onto the hot-fix ShowItemDetail attached to this row's
                // icon.
                ShowItemDetail temp = showItemDetail.hotFixEx as ShowItemDetail;
                temp.expire = itemConsumeBean.expire;
                temp.itemUid = itemConsumeBean.uid;

                string itemType = GyUtils.Instance.GetItemType(thisItemId);
                string itemIdStr = thisItemId.ToString().PadLeft(8, '0');
                string prefixStr = itemIdStr.Substring(0, 4);
                string filename = "/Item/" + itemType + "/" + prefixStr + "/" + itemIdStr + ".info.icon.png";
                if (GyUtils.Instance.IsEquip(thisItemId))
                {
                    string equipType = GyUtils.Instance.GetEquipType(thisItemId);
                    filename = "/Character/" + equipType + "/" + itemIdStr + "/info.icon.png";
                }
                GyUtils.Instance.GetImage(filename, delegate (Sprite sprite)
                {
                    if (!imageNode)
                    {
                        return;
                    }

                    Image image = imageNode.GetComponent<Image>();
                    image.sprite = sprite;
                    image.SetNativeSize();
                });

                GyUtils.Instance.GetItemNameById(thisItemId, delegate (string itemName)
                {
                    shopItem.transform.Find("Detail/ItemName").GetComponent<Text>().text = itemName;
                });

                shopItem.transform.Find("Detail/Price").GetComponent<Text>().text = "";
            }

            // 设置道具
            foreach (ItemInstallBean itemInstallBean in characterBean.itemInstallList)
            {
                short slot = itemInstallBean.position;

                if (30000 != slot)
                {
                    continue;
                }

                // Builds install rows with the same steps as the consume loop above, from
                // itemInstallList.
                GameObject shopItem = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"), leftItemList);
                GameObject imageNode = shopItem.transform.Find("Icon").gameObject;
                if (1 != itemInstallBean.quantity)
                {
                    GyUtils.Instance.ShowQuantity(imageNode.transform, itemInstallBean.quantity);
                }

                int thisItemId = itemInstallBean.itemId;
                PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                showItemDetail.itemId = thisItemId;
                showItemDetail.position = slot;
                ShowItemDetail temp = showItemDetail.hotFixEx as ShowItemDetail;
                temp.expire = itemInstallBean.expire;
                temp.itemUid = itemInstallBean.uid;

                string itemType = GyUtils.Instance.GetItemType(thisItemId);
                string itemIdStr = thisItemId.ToString().PadLeft(8, '0');
                string prefixStr = itemIdStr.Substring(0, 4);
                string filename = "/Item/" + itemType + "/" + prefixStr + "/" + itemIdStr + ".info.icon.png";
                if (GyUtils.Instance.IsEquip(thisItemId))
                {
                    string equipType = GyUtils.Instance.GetEquipType(thisItemId);
                    filename = "/Character/" + equipType + "/" + itemIdStr + "/info.icon.png";
                }
                GyUtils.Instance.GetImage(filename, delegate (Sprite sprite)
                {
                    if (!imageNode)
                    {
                        return;
                    }

                    Image image = imageNode.GetComponent<Image>();
                    image.sprite = sprite;
                    image.SetNativeSize();
                });

                GyUtils.Instance.GetItemNameById(thisItemId, delegate (string itemName)
                {
                    shopItem.transform.Find("Detail/ItemName").GetComponent<Text>().text = itemName;
                });

                shopItem.transform.Find("Detail/Price").GetComponent<Text>().text = "";
            }

            // 其他
            foreach (ItemEtcBean itemEtcBean in characterBean.itemEtcList)
            {
                short slot = itemEtcBean.position;
                if (30000 != slot)
                {
                    continue;
                }

                // Builds etc rows with the same steps, from itemEtcList. Here the name callback is
                // also guarded against a destroyed row.
                GameObject shopItem = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"), leftItemList);
                GameObject imageNode = shopItem.transform.Find("Icon").gameObject;
                if (1 != itemEtcBean.quantity)
                {
                    GyUtils.Instance.ShowQuantity(imageNode.transform, itemEtcBean.quantity);
                }

                int thisItemId = itemEtcBean.itemId;
                PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                showItemDetail.itemId = thisItemId;
                showItemDetail.position = slot;
                ShowItemDetail temp = showItemDetail.hotFixEx as ShowItemDetail;
                temp.expire = itemEtcBean.expire;
                temp.itemUid = itemEtcBean.uid;

                string itemType = GyUtils.Instance.GetItemType(thisItemId);
                string itemIdStr = thisItemId.ToString().PadLeft(8, '0');
                string prefixStr = itemIdStr.Substring(0, 4);
                string filename = "/Item/" + itemType + "/" + prefixStr + "/" + itemIdStr + ".info.icon.png";
                if (GyUtils.Instance.IsEquip(thisItemId))
                {
                    string equipType = GyUtils.Instance.GetEquipType(thisItemId);
                    filename = "/Character/" + equipType + "/" + itemIdStr + "/info.icon.png";
                }
                GyUtils.Instance.GetImage(filename, delegate (Sprite sprite)
                {
                    if (!imageNode)
                    {
                        return;
                    }

                    Image image = imageNode.GetComponent<Image>();
                    image.sprite = sprite;
                    image.SetNativeSize();
                });

                GyUtils.Instance.GetItemNameById(thisItemId, delegate (string itemName)
                {
                    if (!imageNode)
                    {
                        return;
                    }
                    shopItem.transform.Find("Detail/ItemName").GetComponent<Text>().text = itemName;
                });

                shopItem.transform.Find("Detail/Price").GetComponent<Text>().text = "";
            }
        }
    }
}
