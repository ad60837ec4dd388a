/*
 * Fills the right-hand list of the trunk window with the player's inventory, one tab at a time.
 * Each tab is named after an item kind. The static selectedTab remembers the active tab, so
 * OnPointerDown can swap highlights and RefreshInventory can redraw it. ChangeContent clears the
 * list and adds a ShopItem row for each item whose position lies between 1 and the kind's maximum
 * slot, loading icon and name through callbacks. The rows carry ShowEquipDetail or ShowItemDetail
 * components, which TrunkBtPut reads to find the item to store.
 */
using BestHTTP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeltaRen;

namespace HotFix_Project
{
    class TrunkTab : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Shared by all tabs. It is set in Start for the preselected tab and on each pointer-down
        /// that switches tabs.
        /// </summary>
        public static TrunkTab selectedTab;
        /// <summary>
        /// Resolved relative to this tab: its parent is Tab, whose parent is Right, and
        /// Right/Scroll View holds the list.
        /// </summary>
        private ScrollRect rightScrollRect;
        /// <summary>
        /// The player's data, fetched once in Start. Later refreshes read this same object's lists.
        /// </summary>
        private CharacterBean characterBean;

        void Start()
        {
            rightScrollRect = transform.parent.parent.Find("Scroll View").GetComponent<ScrollRect>();

            characterBean = GyUtils.Instance.FindMyPlayerData();

            // Only a tab whose Selected child is active in the layout claims selectedTab here. If
            // several are active, the last one to run Start wins.
            GameObject selected = transform.Find("Selected").gameObject;
            if (selected.activeSelf)
            {
                selectedTab = this;
                ChangeContent();
            }
        }

        /// <summary>
        /// Redraws the currently selected tab's list. It does nothing until some tab has become
        /// selected.
        /// </summary>
        public static void RefreshInventory()
        {
            if (null == selectedTab)
            {
                return;
            }
            selectedTab.ChangeContent();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Pressing the tab that is already selected returns early, so there is no rebuild and
            // no sound.
            if (this == selectedTab)
            {
                return;
            }

            // Relies on selectedTab being set. It hides the previous tab's Selected node and shows
            // its Normal node before this tab is highlighted.
            selectedTab.transform.Find("Selected").gameObject.SetActive(false);
            selectedTab.transform.Find("Normal").gameObject.SetActive(true);

            transform.Find("Selected").gameObject.SetActive(true);
            transform.Find("Normal").gameObject.SetActive(false);

            // The list is rebuilt before selectedTab changes. ChangeContent only uses this
            // instance's name and fields, so that order does not change which items appear.
            ChangeContent();

            GyUtils.Instance.PlayResourceAudio("UI/Tab");

            selectedTab = this;
        }

        /// <summary>
        /// Rebuilds rightScrollRect.content for the item kind named by this GameObject. Any name
        /// other than Equip, Consume, Install or Etc leaves the list empty after clearing.
        /// </summary>
        public void ChangeContent()
        {
            // Detail panels are closed first, then every existing row in the right list is
            // destroyed.
            GyUtils.Instance.CloseAllDetailPanel();
            GyUtils.Instance.DeleteAllChildren(rightScrollRect.content, true);

            int maxSlot;
            switch (name)
            {
                case "Equip":
                    maxSlot = ItemMaxSlotBean.equipMaxSlot;
                    foreach (ItemEquipBean itemEquipBean in characterBean.itemEquipList)
                    {
                        // For example, if equipMaxSlot were 24, positions 1 to 24 are listed.
                        // Position 0, negative positions and the 30000 that TrunkPanel lists on
                        // the left are all skipped.
                        short slot = itemEquipBean.position;
                        // 按slot位置判断該道具是否放置在背包栏中(按id判断不精確,按type判断更精確)
                        if (slot <= 0 || slot > maxSlot)
                        {
                            continue;
                        }

                        // Each item that passes gets a new ShopItem row, and rows appear in list
                        // order, not slot order.
                        GameObject shopItem = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"), rightScrollRect.content);
                        Transform imageNode = shopItem.transform.Find("Icon");
                        PeltaRen.ShowEquipDetail showEquipDetail = imageNode.gameObject.AddComponent<PeltaRen.ShowEquipDetail>();

                        int thisEquipId = itemEquipBean.equipId;
                        // The bean kept here supplies the uid and equipId that TrunkBtPut sends
                        // when this item is stored.
                        showEquipDetail.itemEquipBean = itemEquipBean;

                        string itemType = GyUtils.Instance.GetItemType(thisEquipId);
                        // For example, 1302000 is padded to "01302000", giving folder "0130".
                        // Equipment ids switch to the /Character/ path below.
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
                            // The sprite may arrive after another tab switch has destroyed this
                            // row. The destroyed-object check then skips the write.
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

                        // The price text of the shared shop prefab is blanked, since inventory
                        // rows have no price.
                        shopItem.transform.Find("Detail/Price").GetComponent<Text>().text = "";
                    }
                    break;
                case "Consume":
                    // Consume, install and etc use the same range check against their own maximum.
                    // They build rows with ShowItemDetail instead of ShowEquipDetail.
                    maxSlot = ItemMaxSlotBean.consumeMaxSlot;
                    foreach (ItemConsumeBean itemConsumeBean in characterBean.itemConsumeList)
                    {
                        short slot = itemConsumeBean.position;
                        if (slot <= 0 || slot > maxSlot)
                        {
                            continue;
                        }

                        GameObject shopItem = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"), rightScrollRect.content);
                        GameObject imageNode = shopItem.transform.Find("Icon").gameObject;
                        // A count is drawn only when quantity is not 1, so single items show no
                        // number.
                        if (1 != itemConsumeBean.quantity)
                        {
                            GyUtils.Instance.ShowQuantity(imageNode.transform, itemConsumeBean.quantity);
                        }

                        int thisItemId = itemConsumeBean.itemId;
                        PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                        showItemDetail.itemId = thisItemId;
                        showItemDetail.position = slot;
                        // TrunkBtPut casts this same hotFixEx back and reads itemUid from it. The
                        // uid must be set here for the row to be storable.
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
                    break;

                case "Install":
                    // Install items follow the consume steps, limited by installMaxSlot.
                    maxSlot = ItemMaxSlotBean.installMaxSlot;
                    foreach (ItemInstallBean itemInstallBean in characterBean.itemInstallList)
                    {
                        short slot = itemInstallBean.position;
                        if (slot <= 0 || slot > maxSlot)
                        {
                            continue;
                        }

                        GameObject shopItem = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"), rightScrollRect.content);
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
                    break;

                case "Etc":
                    // Etc items follow the same steps, limited by etcMaxSlot. Here the name
                    // callback is also guarded against a destroyed row.
                    maxSlot = ItemMaxSlotBean.etcMaxSlot;
                    foreach (ItemEtcBean itemEtcBean in characterBean.itemEtcList)
                    {
                        short slot = itemEtcBean.position;
                        if (slot <= 0 || slot > maxSlot)
                        {
                            continue;
                        }

                        GameObject shopItem = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"), rightScrollRect.content);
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
                    break;
            }
        }
    }
}
