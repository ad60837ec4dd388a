/*
 * Builds the rows of a shop-style item list for one category tab (Equip, Consume, Install or Etc),
 * turning each slotted item in the player's lists into a row with an icon, a name and a price.
 * Each tab wraps a PeltaRen component that holds the scroll content, the player data and the tab's
 * name, and the name picks which list is shown. All tabs share two static fields: the tab now
 * shown and one pending delayed refresh. Start must run first so the content and player data are
 * set; clicks then switch tabs and rebuild, and RefreshInventory rebuilds the selected tab after a
 * short delay. Icons, names and prices arrive through callbacks, so a row may fill in after it is
 * created.
 */
using System;
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class ChangeShopItemsPanelContent
    {
        /// <summary>
        /// The one pending delayed rebuild, shared by all tabs so that repeated refresh requests
        /// collapse into one; it is set back to null when the rebuild has run.
        /// </summary>
        static Coroutine refreshCoroutine;
        /// <summary>
        /// The tab whose rows are shown; OnPointerDown reads it to turn off the old tab's
        /// highlight, and RefreshInventory rebuilds it.
        /// </summary>
        public static ChangeShopItemsPanelContent selectedTab;
        /// <summary>
        /// The wrapped component, which carries the scroll view, the content parent, the player
        /// data and the tab name; every method here reads its state from it.
        /// </summary>
        PeltaRen.ChangeShopItemsPanelContent gyChangeShopItemsPanelContent;
        public ChangeShopItemsPanelContent(PeltaRen.ChangeShopItemsPanelContent gyChangeShopItemsPanelContent)
        {
            this.gyChangeShopItemsPanelContent = gyChangeShopItemsPanelContent;
        }

        /// <summary>
        /// Fills content and characterBean, which ChangeContent needs, so this has to run before
        /// any rebuild. Only the tab named "Equip" marks itself selected and builds its rows, which
        /// makes it the tab shown first.
        /// </summary>
        void Start()
        {
            // The rows' parent is taken from the ScrollRect on scrollView, so new rows land inside
            // the scrolling area.
            var scrollRect = gyChangeShopItemsPanelContent.scrollView.GetComponent<ScrollRect>();
            gyChangeShopItemsPanelContent.content = scrollRect.content;

            // ChangeContent reads the item lists from this object each time it rebuilds.
            gyChangeShopItemsPanelContent.characterBean = GyUtils.Instance.FindMyPlayerData();
            if ("Equip" == gyChangeShopItemsPanelContent.name)
            {
                selectedTab = this;
                ChangeContent();
            }
        }

        /// <summary>
        /// Debounces refreshes: each call stops the pending one and schedules a new one, so three
        /// calls within the 0.2 delay give a single rebuild after the last call. The selected tab
        /// is read when the delay ends, not when the call is made.
        /// </summary>
        public static void RefreshInventory()
        {
            if (refreshCoroutine != null)
            {
                GyUtils.Instance.StopCoroutine(refreshCoroutine);
            }
            // The returned coroutine handle is kept so the next call can stop it before it runs.
            refreshCoroutine = GyUtils.Instance.StartDelayExecute(() =>
            {
                if (selectedTab != null)
                {
                    selectedTab.ChangeContent();
                }
                // Clearing the field once the rebuild has run keeps a later call from stopping a
                // coroutine that has already finished.
                refreshCoroutine = null;
            }, 0.2f);
        }

        /// <summary>
        /// Clicking the tab already shown returns early, so it neither rebuilds nor plays the
        /// sound. Otherwise the old tab's "Selected" child is hidden and its "Normal" child shown,
        /// the reverse is done on this tab, and the rows are rebuilt.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (this == selectedTab)
            {
                return;
            }
            selectedTab.gyChangeShopItemsPanelContent.transform.Find("Selected").gameObject.SetActive(false);
            selectedTab.gyChangeShopItemsPanelContent.transform.Find("Normal").gameObject.SetActive(true);

            gyChangeShopItemsPanelContent.transform.Find("Selected").gameObject.SetActive(true);
            gyChangeShopItemsPanelContent.transform.Find("Normal").gameObject.SetActive(false);

            // CurrentPage is static on the PeltaRen class, so one page name is kept for all tabs,
            // and it now takes this tab's name.
            PeltaRen.ChangeShopItemsPanelContent.CurrentPage = gyChangeShopItemsPanelContent.name;

            ChangeContent();
            GyUtils.Instance.PlayResourceAudio("UI/Tab");
            // Updated last, after the old tab's highlight has been turned off through the previous
            // value.
            selectedTab = this;
        }

        /// <summary>
        /// Rebuilds the list from scratch: detail panels are closed, every row under content is
        /// deleted and the item selection is cleared before new rows are added, so no open panel or
        /// selection is left pointing at a removed row. The tab name picks the item list, and each
        /// item whose position lies outside 1 to the category's max slot is skipped.
        /// </summary>
        public void ChangeContent()
        {
            if (null == gyChangeShopItemsPanelContent)
            {
                return;
            }
            GyUtils.Instance.CloseAllDetailPanel();
            GyUtils.Instance.DeleteAllChildren(gyChangeShopItemsPanelContent.content, true);
            ShopItem.selectedItems.Clear();
            switch (gyChangeShopItemsPanelContent.name)
            {
                case "Equip":
                    short equipMaxSlot = ItemMaxSlotBean.equipMaxSlot;
                    foreach (PeltaRen.ItemEquipBean itemEquipBean in gyChangeShopItemsPanelContent.characterBean.itemEquipList)

                    {
                        short position = itemEquipBean.position;
                        // With a max slot of 24, positions 1 through 24 are shown, while 0,
                        // negative values and 25 or more are skipped.
                        if (position <= 0 || position > equipMaxSlot)
                        {
                            continue;
                        }
                        // The prefab carries PeltaRen.ShopItem. DestroyImmediate removes it at
                        // once, not at the end of the frame as Destroy would, before the Button
                        // and the hot-fix ShopItem are added to the same object.
                        GameObject shopItem = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"), gyChangeShopItemsPanelContent.content);
                        UnityEngine.Object.DestroyImmediate(shopItem.GetComponent<PeltaRen.ShopItem>());
                        shopItem.AddComponent<UnityEngine.UI.Button>();
                        shopItem.AddComponent<ShopItem>();

                        Transform imageNode = shopItem.transform.Find("Icon");
                        // The detail component gets the id and slot of the equipment this icon
                        // stands for.
                        PeltaRen.ShowEquipDetail showEquipDetail = imageNode.gameObject.AddComponent<PeltaRen.ShowEquipDetail>();
                        int equipId = itemEquipBean.equipId;
                        showEquipDetail.equipId = equipId;
                        showEquipDetail.position = position;
                        GyUtils gyUtils = GyUtils.Instance;
                        string itemType = gyUtils.GetItemType(equipId);
                        // The id is zero-padded to eight digits and its first four digits name the
                        // folder: for id 1302000, fileName is "01302000" and prefix is "0130",
                        // giving "/Item/{itemType}/0130/01302000.info.icon.png".
                        string fileName = equipId.ToString().PadLeft(8, '0');
                        string prefix = fileName.Substring(0, 4);

                        string spritePath = $"/Item/{itemType}/{prefix}/{fileName}.info.icon.png";
                        // Ids that IsEquip accepts switch to the character path, where the padded
                        // id names a folder, for example
                        // "/Character/{equipType}/01302000/info.icon.png".
                        if (gyUtils.IsEquip(equipId))
                        {
                            string equipType = gyUtils.GetEquipType(equipId);
                            spritePath = $"/Character/{equipType}/{fileName}/info.icon.png";
                        }

                        // The sprite arrives through a callback. If the tab was rebuilt in the
                        // meantime, the row has been deleted, and Unity's null check on imageNode
                        // makes the callback return instead of touching a destroyed object.
                        // SetNativeSize then sizes the image to the sprite.
                        gyUtils.GetImage(spritePath, (sprite) =>
                        {
                            if (!imageNode)
                            {
                                return;
                            }
                            UnityEngine.UI.Image image = imageNode.GetComponent<Image>();
                            image.sprite = sprite;
                            image.SetNativeSize();
                        });

                        gyUtils.GetItemNameById(equipId, (itemName) =>
                        {
                            if (!imageNode)
                            {
                                return;
                            }
                            // The name label is looked up under the row at "Detail/ItemName" only
                            // when the callback fires.
                            Text text = shopItem.transform.Find("Detail/ItemName").GetComponent<Text>();
                            text.text = itemName;
                        });

                        gyUtils.GetItemPriceById(equipId, (price) =>
                        {
                            if (!imageNode)
                            {
                                return;
                            }
                            Text text = shopItem.transform.Find("Detail/Price").GetComponent<Text>();
                            // "N0" prints the price with group separators and no decimals, so
                            // 1234567 becomes "1,234,567" under a culture that groups with commas.
                            // A currency label, picked by GyUtils.isTw and passed through
                            // GyUtils.S2T, follows after a space.
                            text.text = $"{price.ToString("N0")}{GyUtils.S2T($" {(GyUtils.isTw ? "枫币" : "金币")}")}";
                        });

                        // 装备高亮
                        GyUtils.ShowBorderLight(itemEquipBean, imageNode.parent, (borderImageRectTransform)=>
                        {
                            // The border is placed at (1, -1) and sized 36 by 36 inside the icon's
                            // parent.
                            borderImageRectTransform.anchoredPosition = new Vector2(1f, -1f);
                            borderImageRectTransform.sizeDelta = new Vector2(36f, 36f);
                        });
                        // 装备的外发光
                        GyUtils.ShowOutLight(itemEquipBean, imageNode.GetComponent<UnityEngine.UI.Image>());
                        // 装备的流光
                        GyUtils.ShowFlowLight(itemEquipBean, imageNode.GetComponent<UnityEngine.UI.Image>());
                        // The background colour image gets the same offset and size as the border,
                        // so the two line up behind the icon.
                        GyUtils.ShowBgColor(itemEquipBean, imageNode.parent, (bgImageRectTransform) =>
                        {
                            bgImageRectTransform.anchoredPosition = new Vector2(1f, -1f);
                            bgImageRectTransform.sizeDelta = new Vector2(36f, 36f);
                        });
                    }
                    break;
                case "Consume":
                    // Consumables follow the Equip steps, adding a quantity badge and an expire
                    // value.
                    short consumeMaxSlot = ItemMaxSlotBean.consumeMaxSlot;

                    foreach (PeltaRen.ItemConsumeBean itemConsumeBean in gyChangeShopItemsPanelContent.characterBean.itemConsumeList)
                    {
                        short position = itemConsumeBean.position;
                        if (position <= 0 || position > consumeMaxSlot)
                        {
                            continue;
                        }

                        GameObject shopItem = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"), gyChangeShopItemsPanelContent.content);
                        UnityEngine.Object.DestroyImmediate(shopItem.GetComponent<PeltaRen.ShopItem>());
                        shopItem.AddComponent<UnityEngine.UI.Button>();
                        shopItem.AddComponent<ShopItem>();

                        GameObject imageNode = shopItem.transform.Find("Icon").gameObject;
                        // A badge is drawn only when the quantity is not 1: a single item shows
                        // none, and a stack of 50 shows one.
                        if (1 != itemConsumeBean.quantity)
                        {
                            GyUtils.Instance.ShowQuantity(imageNode.transform, itemConsumeBean.quantity);
                        }
                        int itemId = itemConsumeBean.itemId;
                        // Besides the id and slot, the expire value is set on the component's
                        // hot-fix counterpart, reached by casting hotFixEx.
                        PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                        showItemDetail.itemId = itemId;
                        showItemDetail.position = position;
                        (showItemDetail.hotFixEx as ShowItemDetail).expire = itemConsumeBean.expire;
                        GyUtils gyUtils = GyUtils.Instance;
                        string itemType = gyUtils.GetItemType(itemId);
                        string fileName = itemId.ToString().PadLeft(8, '0');
                        string prefix = fileName.Substring(0, 4);

                        string spritePath = $"/Item/{itemType}/{prefix}/{fileName}.info.icon.png";
                        if (gyUtils.IsEquip(itemId))
                        {
                            string equipType = gyUtils.GetEquipType(itemId);
                            spritePath = $"/Character/{equipType}/{fileName}/info.icon.png";
                        }

                        gyUtils.GetImage(spritePath, (sprite) =>
                        {
                            if (!imageNode)
                            {
                                return;
                            }
                            UnityEngine.UI.Image image = imageNode.GetComponent<Image>();
                            image.sprite = sprite;
                            image.SetNativeSize();
                        });

                        gyUtils.GetItemNameById(itemId, (itemName) =>
                        {
                            Text text = shopItem.transform.Find("Detail/ItemName").GetComponent<Text>();
                            text.text = itemName;
                        });

                        gyUtils.GetItemPriceById(itemId, (price) =>
                        {
                            Text text = shopItem.transform.Find("Detail/Price").GetComponent<Text>();
                            text.text = $"{price.ToString("N0")}{GyUtils.S2T($" {(GyUtils.isTw ? "枫币" : "金币")}")}";
                        });
                    }
                    break;
                // Install items are built the same way as Consume, reading itemInstallList and
                // installMaxSlot.
                case "Install":
                    short installMaxSlot = ItemMaxSlotBean.installMaxSlot;

                    foreach (PeltaRen.ItemInstallBean itemInstallBean in gyChangeShopItemsPanelContent.characterBean.itemInstallList)
                    {
                        short position = itemInstallBean.position;
                        if (position <= 0 || position > installMaxSlot)
                        {
                            continue;
                        }

                        GameObject shopItem = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"), gyChangeShopItemsPanelContent.content);
                        UnityEngine.Object.DestroyImmediate(shopItem.GetComponent<PeltaRen.ShopItem>());
                        shopItem.AddComponent<UnityEngine.UI.Button>();
                        shopItem.AddComponent<ShopItem>();

                        GameObject imageNode = shopItem.transform.Find("Icon").gameObject;
                        if (1 != itemInstallBean.quantity)
                        {
                            GyUtils.Instance.ShowQuantity(imageNode.transform, itemInstallBean.quantity);
                        }
                        int itemId = itemInstallBean.itemId;
                        PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                        showItemDetail.itemId = itemId;
                        showItemDetail.position = position;
                        (showItemDetail.hotFixEx as ShowItemDetail).expire = itemInstallBean.expire;
                        GyUtils gyUtils = GyUtils.Instance;
                        string itemType = gyUtils.GetItemType(itemId);
                        string fileName = itemId.ToString().PadLeft(8, '0');
                        string prefix = fileName.Substring(0, 4);

                        string spritePath = $"/Item/{itemType}/{prefix}/{fileName}.info.icon.png";
                        if (gyUtils.IsEquip(itemId))
                        {
                            string equipType = gyUtils.GetEquipType(itemId);
                            spritePath = $"/Character/{equipType}/{fileName}/info.icon.png";
                        }

                        gyUtils.GetImage(spritePath, (sprite) =>
                        {
                            if (!imageNode)
                            {
                                return;
                            }
                            UnityEngine.UI.Image image = imageNode.GetComponent<Image>();
                            image.sprite = sprite;
                            image.SetNativeSize();
                        });

                        gyUtils.GetItemNameById(itemId, (itemName) =>
                        {
                            Text text = shopItem.transform.Find("Detail/ItemName").GetComponent<Text>();
                            text.text = itemName;
                        });

                        gyUtils.GetItemPriceById(itemId, (price) =>
                        {
                            Text text = shopItem.transform.Find("Detail/Price").GetComponent<Text>();
                            text.text = $"{price.ToString("N0")}{GyUtils.S2T($" {(GyUtils.isTw ? "枫币" : "金币")}")}";
                        });
                    }
                    break;
                // Etc items are built the same way as Consume, reading itemEtcList and etcMaxSlot.
                // Here the name and price callbacks also check imageNode before writing to the
                // row.
                case "Etc":
                    short etcMaxSlot = ItemMaxSlotBean.etcMaxSlot;

                    foreach (PeltaRen.ItemEtcBean itemEtcBean in gyChangeShopItemsPanelContent.characterBean.itemEtcList)
                    {
                        short position = itemEtcBean.position;
                        if (position <= 0 || position > etcMaxSlot)
                        {
                            continue;
                        }

                        GameObject shopItem = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"), gyChangeShopItemsPanelContent.content);
                        UnityEngine.Object.DestroyImmediate(shopItem.GetComponent<PeltaRen.ShopItem>());
                        shopItem.AddComponent<UnityEngine.UI.Button>();
                        shopItem.AddComponent<ShopItem>();

                        GameObject imageNode = shopItem.transform.Find("Icon").gameObject;
                        if (1 != itemEtcBean.quantity)
                        {
                            GyUtils.Instance.ShowQuantity(imageNode.transform, itemEtcBean.quantity);
                        }
                        int itemId = itemEtcBean.itemId;
                        PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                        showItemDetail.itemId = itemId;
                        showItemDetail.position = position;
                        (showItemDetail.hotFixEx as ShowItemDetail).expire=itemEtcBean.expire;
                        GyUtils gyUtils = GyUtils.Instance;
                        string itemType = gyUtils.GetItemType(itemId);
                        string fileName = itemId.ToString().PadLeft(8, '0');
                        string prefix = fileName.Substring(0, 4);
                        string spritePath = $"/Item/{itemType}/{prefix}/{fileName}.info.icon.png";
                        if (gyUtils.IsEquip(itemId))
                        {
                            string equipType = gyUtils.GetEquipType(itemId);
                            spritePath = $"/Character/{equipType}/{fileName}/info.icon.png";
                        }

                        gyUtils.GetImage(spritePath, (sprite) =>
                        {
                            if (!imageNode)
                            {
                                return;
                            }
                            UnityEngine.UI.Image image = imageNode.GetComponent<Image>();
                            image.sprite = sprite;
                            image.SetNativeSize();
                        });

                        gyUtils.GetItemNameById(itemId, (itemName) =>
                        {
                            if (!imageNode)
                            {
                                return;
                            }
                            Text text = shopItem.transform.Find("Detail/ItemName").GetComponent<Text>();
                            text.text = itemName;
                        });

                        gyUtils.GetItemPriceById(itemId, (price) =>
                        {
                            if (!imageNode)
                            {
                                return;
                            }
                            Text text = shopItem.transform.Find("Detail/Price").GetComponent<Text>();
                            text.text = $"{price.ToString("N0")}{GyUtils.S2T($" {(GyUtils.isTw ? "枫币" : "金币")}")}";
                        });
                    }
                    break;
                case "Pet":

                    break;
                case "Cash":

                    break;
                default:
                    break;
            }
        }

    }
}
