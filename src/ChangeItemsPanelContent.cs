/*
 * Rebuilds the character's inventory grid for the selected tab. It wraps a
 * PeltaRen.ChangeItemsPanelContent tab component whose GameObject name ("Equip", "Consume",
 * "Install", "Etc", "Pet", "Cash") picks the item list to show. A tab press swaps the
 * Selected/Normal visuals, stores the tab name in the shared static
 * PeltaRen.ChangeItemsPanelContent.CurrentPage, and calls ChangeContent. RefreshInventory lets
 * other code ask for a rebuild of that current tab after a short delay, and bursts of such
 * requests collapse into one. ChangeContent clears the scroll view content, creates one empty box
 * per slot, then fills boxes from the player's item list. It loads sprites asynchronously, and the
 * callbacks tolerate their nodes being destroyed first.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    /// <summary>
    /// A plain class, not a MonoBehaviour, so Unity does not call Start or OnPointerDown on it by
    /// itself; they run only when invoked from outside, and all scene access goes through the
    /// wrapped tab component.
    /// </summary>
    class ChangeItemsPanelContent
    {
        /// <summary>
        /// Debounce window for RefreshInventory, in the units StartDelayExecute takes: calls closer
        /// together than this collapse into one rebuild.
        /// </summary>
        public const float refreshDelay = 0.2f;
        /// <summary>
        /// Shared by every instance. It holds the pending delayed refresh so a newer call can
        /// cancel it, and it is reset to null once that refresh has run.
        /// </summary>
        private static Coroutine refreshCoroutine;

        /// <summary>
        /// The scene tab this wrapper acts for. Its name selects the case in ChangeContent, and its
        /// transform is the anchor for finding sibling tabs and the items content.
        /// </summary>
        private PeltaRen.ChangeItemsPanelContent gyChangeItemsPanelContent;

        public ChangeItemsPanelContent(PeltaRen.ChangeItemsPanelContent gyChangeItemsPanelContent)
        {
            this.gyChangeItemsPanelContent = gyChangeItemsPanelContent;
        }

        private void Start()
        {
           
            // Of all the tabs, only the one named Equip builds the grid at start; the others wait
            // for a press.
            if ("Equip" == gyChangeItemsPanelContent.name)
            {
                ChangeContent();
            }

        }
        /// <summary>
        /// Schedules a rebuild of the tab named by CurrentPage. Example: calls at 0.00, 0.05 and
        /// 0.10 stop the first two pending runs, so only one rebuild happens, about 0.2 after the
        /// last call.
        /// </summary>
        public static void RefreshInventory()
        {
            if (null != refreshCoroutine)
            {
                GyUtils.Instance.StopCoroutine(refreshCoroutine);
            }

            refreshCoroutine = GyUtils.Instance.StartDelayExecute(() =>
            {
                // CharUI is looked up when the delay ends, not when the refresh is scheduled; if
                // it is absent then, the refresh is skipped.
                GameObject CharUI = GameObject.Find("CharUI");
                if(null != CharUI)
                {
                    // The tab is found by the path CharItemsPanel/Tab/<CurrentPage>, so a tab
                    // GameObject's name must equal its page string.
                    CharUI.transform.Find("CharItemsPanel/Tab/" + PeltaRen.ChangeItemsPanelContent.CurrentPage).GetComponent<PeltaRen.ChangeItemsPanelContent>().ChangeContent();
                }
                // Cleared inside the callback so the next call does not try to stop a coroutine
                // that has already finished.
                refreshCoroutine = null;
            }, refreshDelay);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Pressing the tab that is already selected returns early, so there is no rebuild and
            // no sound.
            if (gyChangeItemsPanelContent.name == PeltaRen.ChangeItemsPanelContent.CurrentPage)
            {
                return;
            }

            //切换TAB
            string preTabName = PeltaRen.ChangeItemsPanelContent.CurrentPage;

            // The previous tab is found by name as a sibling under the same parent, so CurrentPage
            // must be read before it is overwritten below. The Selected and Normal children are
            // always toggled as a pair.
            gyChangeItemsPanelContent.transform.parent.Find(preTabName).Find("Selected").gameObject.SetActive(false);
            gyChangeItemsPanelContent.transform.parent.Find(preTabName).Find("Normal").gameObject.SetActive(true);
            gyChangeItemsPanelContent.transform.Find("Selected").gameObject.SetActive(true);
            gyChangeItemsPanelContent.transform.Find("Normal").gameObject.SetActive(false);

            // Written before ChangeContent runs, so RefreshInventory and EquipUndress, which both
            // read CurrentPage, see the new tab.
            PeltaRen.ChangeItemsPanelContent.CurrentPage = gyChangeItemsPanelContent.name;

            ChangeContent();

            GyUtils.Instance.PlayResourceAudio("UI/Tab");

        }

        /// <summary>
        /// Rebuilds the whole grid on every call instead of updating slots in place. Each case
        /// creates maxSlot boxes first and then fills the occupied ones, so the order of the boxes
        /// defines the slot numbers.
        /// </summary>
        public void ChangeContent()
        {
            //因为切换的时候可能会关闭物品详情页，导致按钮一直停留在下拉状态，这边做下处理，直接全部关闭
            GyUtils.Instance.CloseAllDetailPanel();


            // Goes up two levels, from the tab to the panel holding both the Tab row and
            // ItemsPanel, then down to the scroll view's content node.
            Transform itemsContent = gyChangeItemsPanelContent.transform.parent.parent.Find("ItemsPanel/InventoryScrollView/Viewport/Content");

            //先删除之前所有的物品
            GyUtils.Instance.DeleteAllChildren(itemsContent, true);

            //生成物品框
            GameObject itemInventoryBoxPrefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ItemPanelInventoryBox.prefab");

            CharacterBean characterBean = GyUtils.Instance.FindMyPlayerData();

            // If player data is not available yet, the grid has already been cleared above and
            // stays empty. The method calls itself again after a delay of 1 and keeps retrying
            // this way until the data appears.
            if(null == characterBean)
            {
                //这里会出现物品解析会在主角解析之前se，所以这里延时处理，这样主角能解析到
                GyUtils.Instance.StartDelayExecute(() =>
                {
                    ChangeContent();
                }, 1);
                return;
            }

            // Every case sets maxSlot before using it. A tab name that matches no case leaves the
            // grid empty after the clearing above.
            short maxSlot;
            switch (gyChangeItemsPanelContent.name)
            {
                case "Equip":
                    maxSlot = ItemMaxSlotBean.equipMaxSlot;
                    for (int i=0,len= maxSlot; i < len; ++i)
                    {
                        // Creates one box per slot even when the list holds fewer items, so empty
                        // slots stay visible.
                        GameObject itemInventoryBox = GyUtils.Instance.InstantiateGameObject(itemInventoryBoxPrefab, itemsContent);

                        // Boxes keep the name "0" unless an item below renames them to its item
                        // id.
                        itemInventoryBox.name = "0";
                        // The tag lets EquipUndress find the grid box under the pointer when a
                        // dragged equip is dropped.
                        itemInventoryBox.tag = "InventoryGridBox";

                        //背景框
                        MapLoader.inventorySpriteAtlas.GetImage("/UI/UIWindow/Item.backgrnd.box.png", (sprite) =>
                        {
                            // The sprite arrives asynchronously. Unity's overloaded null check
                            // also catches a box destroyed by a later rebuild before this callback
                            // ran.
                            if (null == itemInventoryBox)
                            {
                                return;
                            }
                            Image itemInventoryBoxImage = itemInventoryBox.GetComponent<Image>();
                            itemInventoryBoxImage.sprite = sprite;
                            itemInventoryBoxImage.SetNativeSize();
                        });
                    }

                    foreach(ItemEquipBean itemEquipBean in characterBean.itemEquipList)
                    {
                        short position = itemEquipBean.position;
                        // Positions are 1-based, and entries at 0, below 0 or above maxSlot get no
                        // icon. Example: with maxSlot 24, position 24 maps to child 23 and
                        // position 25 is skipped.
                        if (position <= 0 || position > maxSlot)
                        {
                            continue;
                        }

                        // This index assumes the content holds exactly the boxes just created, in
                        // creation order.
                        Transform parentSlotNode = itemsContent.GetChild(position-1);

                        GameObject imageNode = GyUtils.Instance.LoadImageNode(parentSlotNode);

                        //居中
                        GyUtils.Instance.RectTransformCenter(imageNode);

                        imageNode.name = position.ToString();

                        int itemId = itemEquipBean.equipId;
                        // The slot box takes the raw item id as its name before the remap below,
                        // while the icon node is named by position.
                        parentSlotNode.name = itemId.ToString();

                        // From here on, itemId is the remapped id, used for the detail component
                        // and the icon path.
                        itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);

                        // The engine-side component keeps its HotFix_Project counterpart in
                        // hotFixEx, which is cast below to set the suit-panel flag.
                        PeltaRen.ShowEquipDetail showEquipDetail = imageNode.AddComponent<PeltaRen.ShowEquipDetail>();
                        showEquipDetail.equipId = itemId;
                        showEquipDetail.position = position;
                        (showEquipDetail.hotFixEx as ShowEquipDetail).isShowSuitPanel = true;

                        imageNode.AddComponent<EquipDressClick>();

                        // Example: id 1302000 pads to "01302000", so the icon path becomes
                        // /Character/<equipType>/01302000/info.icon.png.
                        string itemIdOfString = itemId.ToString().PadLeft(8, '0');
                        string prefixFileName = itemIdOfString.Substring(0, 4);
                        string equipType = GyUtils.Instance.GetEquipType(itemId);


                        string iconFilePath = "/Character/" + equipType + "/" + itemIdOfString + "/info.icon.png";

                        MapLoader.inventorySpriteAtlas.GetImage(iconFilePath, (sprite) =>
                        {
                            // !imageNode uses Unity's destroyed-object check, so a rebuild or tab
                            // switch before the sprite loads just drops the result.
                            if (!imageNode)
                            {
                                return;
                            }
                            Image inventoryImage = imageNode.GetComponent<Image>();
                            inventoryImage.sprite = sprite;
                            inventoryImage.SetNativeSize();
                        });

                        //显示边框光效
                        GyUtils.ShowBorderLight(itemEquipBean, parentSlotNode, (borderImageRectTransform)=> {
                            // For equip slots, the border image is forced to 32x32; the background
                            // image gets the same size below.
                            borderImageRectTransform.sizeDelta = new Vector2(32, 32);
                        });
                        //显示外光效
                        GyUtils.ShowOutLight(itemEquipBean, imageNode.GetComponent<Image>());
                        //显示流光效果
                        GyUtils.ShowFlowLight(itemEquipBean, imageNode.GetComponent<Image>());
                        //显示背景光效
                        GyUtils.ShowBgColor(itemEquipBean, parentSlotNode, (bgImageRectTransform) => {
                            bgImageRectTransform.sizeDelta = new Vector2(32, 32);
                        });

                    }

                    break;
                case "Consume":
                    // Consume mirrors Equip's box creation but fills from itemConsumeList with the
                    // item detail and click components.
                    maxSlot = ItemMaxSlotBean.consumeMaxSlot;
                    for (int i = 0, len = maxSlot; i < len; ++i)
                    {
                        GameObject itemInventoryBox = GyUtils.Instance.InstantiateGameObject(itemInventoryBoxPrefab, itemsContent);

                        itemInventoryBox.name = "0";
                        itemInventoryBox.tag = "InventoryGridBox";

                        //背景框
                        MapLoader.inventorySpriteAtlas.GetImage("/UI/UIWindow/Item.backgrnd.box.png", (sprite) =>
                        {
                            if (null == itemInventoryBox)
                            {
                                return;
                            }
                            Image itemInventoryBoxImage = itemInventoryBox.GetComponent<Image>();
                            itemInventoryBoxImage.sprite = sprite;
                            itemInventoryBoxImage.SetNativeSize();
                        });
                    }

                    foreach (ItemConsumeBean itemConsumeBean in characterBean.itemConsumeList)
                    {
                        short position = itemConsumeBean.position;
                        if (position <= 0 || position > maxSlot)
                        {
                            continue;
                        }

                        Transform parentSlotNode = itemsContent.GetChild(position - 1);

                        GameObject imageNode = GyUtils.Instance.LoadImageNode(parentSlotNode);

                        //居中
                        GyUtils.Instance.RectTransformCenter(imageNode);

                        // A quantity label is added only when the stack count is not 1, so counts
                        // of 0 or above 1 both show a label.
                        if (1 != itemConsumeBean.quantity)
                        {
                            GyUtils.Instance.ShowQuantity(imageNode.transform, itemConsumeBean.quantity);
                        }

                        int itemId = itemConsumeBean.itemId;
                        parentSlotNode.name = itemId.ToString();

                        imageNode.name = position.ToString();

                        // As in the equip case, the slot keeps the raw id while the detail
                        // component and icon use the remapped one.
                        itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);
                        PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                        showItemDetail.itemId = itemId;
                        showItemDetail.position = position;

                        ShowItemDetail showItemDetailEx = showItemDetail.hotFixEx as ShowItemDetail;
                        //添加额外属性，道具是否过期
                        showItemDetailEx.expire = itemConsumeBean.expire;
                        showItemDetailEx.itemUid = itemConsumeBean.uid;

                        imageNode.AddComponent<ItemClick>();

                        string itemType = GyUtils.Instance.GetItemType(itemId);
                        // Example: id 2000000 pads to "02000000" with prefix "0200", giving
                        // /Item/<itemType>/0200/02000000.info.icon.png.
                        string itemIdOfString = itemId.ToString().PadLeft(8, '0');
                        string itemIdPrefx = itemIdOfString.Substring(0, 4);

                        string iconFilePath = "/Item/" + itemType + "/" + itemIdPrefx + "/" + itemIdOfString + ".info.icon.png";
                        MapLoader.inventorySpriteAtlas.GetImage(iconFilePath, (sprite) =>
                        {
                            if (!imageNode)
                            {
                                return;
                            }
                            Image inventoryImage = imageNode.GetComponent<Image>();
                            inventoryImage.sprite = sprite;
                            inventoryImage.SetNativeSize();

                        });
                    
                    }

                    break;
                case "Install":
                    // Install matches Consume except that no quantity label is ever shown.
                    maxSlot = ItemMaxSlotBean.installMaxSlot;
                    for (int i = 0, len = maxSlot; i < len; ++i)
                    {
                        GameObject itemInventoryBox = GyUtils.Instance.InstantiateGameObject(itemInventoryBoxPrefab, itemsContent);

                        itemInventoryBox.name = "0";
                        itemInventoryBox.tag = "InventoryGridBox";

                        //背景框
                        MapLoader.inventorySpriteAtlas.GetImage("/UI/UIWindow/Item.backgrnd.box.png", (sprite) =>
                        {
                            if (null == itemInventoryBox)
                            {
                                return;
                            }
                            Image itemInventoryBoxImage = itemInventoryBox.GetComponent<Image>();
                            itemInventoryBoxImage.sprite = sprite;
                            itemInventoryBoxImage.SetNativeSize();

                        });
                    }


                    foreach (ItemInstallBean itemInstallBean in characterBean.itemInstallList)
                    {
                        short position = itemInstallBean.position;
                        if (position <= 0 || position > maxSlot)
                        {
                            continue;
                        }
                        Transform parentSlotNode = itemsContent.GetChild(position - 1);

                        GameObject imageNode = GyUtils.Instance.LoadImageNode(parentSlotNode);

                        //居中
                        GyUtils.Instance.RectTransformCenter(imageNode);

                        int itemId = itemInstallBean.itemId;
                        parentSlotNode.name = itemId.ToString();

                        imageNode.name = position.ToString();

                        itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);

                        PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                        showItemDetail.itemId = itemId;
                        showItemDetail.position = position;

                        ShowItemDetail showItemDetailEx = showItemDetail.hotFixEx as ShowItemDetail;
                        //添加额外属性，道具是否过期
                        showItemDetailEx.expire = itemInstallBean.expire;
                        showItemDetailEx.itemUid = itemInstallBean.uid;

                        imageNode.AddComponent<ItemClick>();

                        string itemType = GyUtils.Instance.GetItemType(itemId);
                        string itemIdOfString = itemId.ToString().PadLeft(8, '0');
                        string itemIdPrefx = itemIdOfString.Substring(0, 4);

                        string iconFilePath = "/Item/" + itemType + "/" + itemIdPrefx + "/" + itemIdOfString + ".info.icon.png";

                        MapLoader.inventorySpriteAtlas.GetImage(iconFilePath, (sprite) =>
                        {
                            if (!imageNode)
                            {
                                return;
                            }
                            Image inventoryImage = imageNode.GetComponent<Image>();
                            inventoryImage.sprite = sprite;
                            inventoryImage.SetNativeSize();

                        });
                    }

                    break;
                case "Etc":
                    // Etc matches Consume, reading itemEtcList and showing a quantity label for
                    // counts other than 1.
                    maxSlot = ItemMaxSlotBean.etcMaxSlot;

                    for (int i = 0, len = maxSlot; i < len; ++i)
                    {
                        GameObject itemInventoryBox = GyUtils.Instance.InstantiateGameObject(itemInventoryBoxPrefab, itemsContent);

                        itemInventoryBox.name = "0";
                        itemInventoryBox.tag = "InventoryGridBox";

                        //背景框
                        MapLoader.inventorySpriteAtlas.GetImage("/UI/UIWindow/Item.backgrnd.box.png", (sprite) =>
                        {
                            if (null == itemInventoryBox)
                            {
                                return;
                            }
                            Image itemInventoryBoxImage = itemInventoryBox.GetComponent<Image>();
                            itemInventoryBoxImage.sprite = sprite;
                            itemInventoryBoxImage.SetNativeSize();
                        });
                    }


                    foreach (ItemEtcBean itemEtcBean in characterBean.itemEtcList)
                    {
                        short position = itemEtcBean.position;
                        if (position <= 0 || position > maxSlot)
                        {
                            continue;
                        }
                        Transform parentSlotNode = itemsContent.GetChild(position - 1);

                        GameObject imageNode = GyUtils.Instance.LoadImageNode(parentSlotNode);

                        //居中
                        GyUtils.Instance.RectTransformCenter(imageNode);

                        if (1 != itemEtcBean.quantity)
                        {
                            GyUtils.Instance.ShowQuantity(imageNode.transform, itemEtcBean.quantity);
                        }

                        int itemId = itemEtcBean.itemId;
                        parentSlotNode.name = itemId.ToString();

                        imageNode.name = position.ToString();

                        itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);
                        PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                        showItemDetail.itemId = itemId;
                        showItemDetail.position = position;

                        ShowItemDetail showItemDetailEx = showItemDetail.hotFixEx as ShowItemDetail;
                        //添加额外属性，道具是否过期
                        showItemDetailEx.expire = itemEtcBean.expire;
                        showItemDetailEx.itemUid = itemEtcBean.uid;

                        imageNode.AddComponent<ItemClick>();

                        string itemType = GyUtils.Instance.GetItemType(itemId);
                        string itemIdOfString = itemId.ToString().PadLeft(8, '0');
                        string itemIdPrefx = itemIdOfString.Substring(0, 4);

                        string iconFilePath = "/Item/" + itemType + "/" + itemIdPrefx + "/" + itemIdOfString + ".info.icon.png";
                        MapLoader.inventorySpriteAtlas.GetImage(iconFilePath, (sprite) =>
                        {
                            if (!imageNode)
                            {
                                return;
                            }
                            Image inventoryImage = imageNode.GetComponent<Image>();
                            inventoryImage.sprite = sprite;
                            inventoryImage.SetNativeSize();

                        });
                    }

                    break;

                // Pet and Cash share one grid: both use cashMaxSlot and itemCashList, so pets
                // appear among the cash items.
                case "Pet":
                case "Cash":
                    maxSlot = ItemMaxSlotBean.cashMaxSlot;
                    for (int i = 0, len = maxSlot; i < len; ++i)
                    {
                        GameObject itemInventoryBox = GyUtils.Instance.InstantiateGameObject(itemInventoryBoxPrefab, itemsContent);

                        itemInventoryBox.name = "0";
                        itemInventoryBox.tag = "InventoryGridBox";

                        //背景框
                        MapLoader.inventorySpriteAtlas.GetImage("/UI/UIWindow/Item.backgrnd.box.png", (sprite) =>
                        {
                            if (null == itemInventoryBox)
                            {
                                return;
                            }
                            Image itemInventoryBoxImage = itemInventoryBox.GetComponent<Image>();
                            itemInventoryBoxImage.sprite = sprite;
                            itemInventoryBoxImage.SetNativeSize();
                        });
                    }

                    foreach (ItemCashBean itemCashBean in characterBean.itemCashList)
                    {
                        short position = itemCashBean.position;
                        if (position <= 0 || position > maxSlot)
                        {
                            continue;
                        }
                        Transform parentSlotNode = itemsContent.GetChild(position - 1);

                        GameObject imageNode = GyUtils.Instance.LoadImageNode(parentSlotNode);

                        //居中
                        GyUtils.Instance.RectTransformCenter(imageNode);

                        if (1 != itemCashBean.quantity)
                        {
                            GyUtils.Instance.ShowQuantity(imageNode.transform, itemCashBean.quantity);
                        }

                        int itemId = itemCashBean.itemId;
                        parentSlotNode.name = itemId.ToString();

                        imageNode.name = position.ToString();

                        itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);
                        PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                        showItemDetail.itemId = itemId;
                        showItemDetail.position = position;

                        ShowItemDetail showItemDetailEx = showItemDetail.hotFixEx as ShowItemDetail;
                        //添加额外属性，道具是否过期
                        showItemDetailEx.expire = itemCashBean.expire;
                        showItemDetailEx.itemUid = itemCashBean.uid;

                        imageNode.AddComponent<ItemClick>();

                        string itemType = GyUtils.Instance.GetItemType(itemId);
                        string itemIdOfString = itemId.ToString().PadLeft(8, '0');
                        string itemIdPrefx = itemIdOfString.Substring(0, 4);

                        string iconFilePath = "/Item/" + itemType + "/" + itemIdPrefx + "/" + itemIdOfString + ".info.icon.png";
                        // Pet icons use the unpadded id as the folder, with no 4-digit prefix
                        // directory. Example: 5000000 gives
                        // /Item/<itemType>/5000000/info.icon.png.
                        if (GyUtils.Instance.IsPet(itemId))
                        {
                            iconFilePath = string.Format("/Item/{0}/{1}/info.icon.png", itemType, itemId);
                        }
                        MapLoader.inventorySpriteAtlas.GetImage(iconFilePath, (sprite) =>
                        {
                            if (!imageNode)
                            {
                                return;
                            }
                            Image inventoryImage = imageNode.GetComponent<Image>();
                            inventoryImage.sprite = sprite;
                            inventoryImage.SetNativeSize();

                        });
                    }
                    break;
            }
        }
    }
}
