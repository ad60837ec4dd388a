/*
 * Each instance sits on one auction-shop inventory tab, named Equip, Consume, Install, Etc, Pet or
 * Cash, and rebuilds the shared item grid when its tab becomes current. The static currentPage
 * records the shown tab for all tabs. Clicking another tab swaps the Selected/Normal visuals,
 * updates currentPage and repopulates the grid. Other code can call the static
 * RefreshInventory(byte) for a delayed redraw of the tab at child index itemTypeId - 1; a newer
 * request cancels a pending one. Building the grid clears it, creates one empty box per slot, and
 * fills box position - 1 with each item's icon, detail handler and effects.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using PeltaRen;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace HotFix_Project
{
    class ChangeAuctionShopInventoryPanelContent : MonoBehaviour, IPointerDownHandler
    {

        /// <summary>
        /// Handle of the pending delayed refresh, or null; at most one is pending, and the handle
        /// is cleared when it runs.
        /// </summary>
        private static Coroutine refreshCoroutine;

        /* 当前的 页 (使用 static 全局共享) ("Equip", "Consume", "Install", "Etc", "Pet", "Cash") */
        private static string currentPage = "Equip";

        /// <summary>
        /// Cached in Start; nodeName is the GameObject name, compared with currentPage to find the
        /// active tab.
        /// </summary>
        private GameObject thisGameObject;
        private RectTransform rt;

        private string nodeName;


        private void Start()
        {
            nodeName = name;
            thisGameObject = gameObject;

            rt = transform as RectTransform;
            // Only the tab whose name matches currentPage (Equip after a reset) builds the grid on
            // start.
            if (currentPage == nodeName)
            {
                this.ChangeContent();
            }
        }

        private void OnDestroy()
        {
            // Any tab being destroyed resets the shared page, so the next opened shop starts on
            // Equip.
            currentPage = "Equip";
        }


        public void OnPointerDown(PointerEventData eventData)
        {

            // Clicking the tab that is already shown does nothing.
            if (nodeName == currentPage)
            {

                return;
            }

            this.RefreshInventory(true);
        }






        /**
     * 刷新 拍卖场中的背包.
     * (使用 延迟 0.2 秒的方式, 再刷新, 解决卸载装备时, 刷新背包后栏位未被清空的问题.)
     */
        public static void RefreshInventory(byte itemTypeId)
        {

            // Debounce: two calls within 0.2 s leave only the later one to run.
            if (null != refreshCoroutine)
            {

                // Stopped on GyUtils.Instance because that is where the coroutine was started.
                PeltaRen.GyUtils.Instance.StopCoroutine(refreshCoroutine);
            }

            refreshCoroutine = GyUtils.Instance.StartDelayExecute(() =>
            {

                // If the shop was closed during the delay, nothing is redrawn, but the handle is
                // still cleared.
                GameObject auctionShopCanvas = GameObject.Find("/AuctionShopCanvas");

                if (null != auctionShopCanvas)
                {


                    /* 刷新 [背包] */
                    Transform inventoryTransform = auctionShopCanvas.transform.Find("Panel/PlayerInventory/Tab").GetChild(itemTypeId - 1);

                    // itemTypeId is 1-based: 1 picks the first tab. false skips the tab sound for
                    // this automatic redraw.
                    inventoryTransform.GetComponent<ChangeAuctionShopInventoryPanelContent>().RefreshInventory(false);
                }

                refreshCoroutine = null;

            }, 0.2f);
        }







        /**
         * 刷新 [背包]
         */
        public void RefreshInventory(bool isPlayChangeTabAudio = true)
        {


            // Read before currentPage is overwritten below, so the previous tab's visuals can be
            // reset.
            string currentNodeName = currentPage;


            GameObject previousNodeSelected = thisGameObject.transform.parent.Find(currentNodeName).Find("Selected").gameObject;
            previousNodeSelected.SetActive(false);

            GameObject previousNodeNormal = thisGameObject.transform.parent.Find(currentNodeName).Find("Normal").gameObject;
            previousNodeNormal.SetActive(true);


            // When this tab is also the previous one, the Selected node is switched off above and
            // back on here, so it ends up selected.
            GameObject currentNodeSelected = thisGameObject.transform.Find("Selected").gameObject;
            currentNodeSelected.SetActive(true);

            GameObject currentNodeNormal = thisGameObject.transform.Find("Normal").gameObject;
            currentNodeNormal.SetActive(false);


            currentPage = nodeName;
            this.ChangeContent();

            if (isPlayChangeTabAudio)
            {

                GyUtils.Instance.PlayResourceAudio("UI/Tab");
            }
        }




        /// <summary>
        /// Rebuilds the grid for this tab from the player's data; the item lists are read through
        /// FindMyPlayerData.
        /// </summary>
        private void ChangeContent()
        {

            // Open detail panels are closed before the boxes they describe are destroyed.
            GyUtils.Instance.CloseAllDetailPanel();

            Transform parentNode = rt.parent.parent.Find("ItemsPanel/InventoryScrollView/Viewport/Content");
            GyUtils.Instance.DeleteAllChildren(parentNode, true);

            const string spriteResource = "Assets/Editor/HotFixResources/Prefabs/UI/CashShop/CashShopInventoryBox.prefab";
            // One box prefab serves every tab.
            GameObject gameObject = GyResourceManager.LoadAsset<GameObject>(spriteResource);




            short maxSlot = 0;
            CharacterBean characterBean = GyUtils.Instance.FindMyPlayerData();


            string nodeName = this.nodeName;


            switch (nodeName)
            {


                case "Equip":

                    maxSlot = ItemMaxSlotBean.equipMaxSlot;
                    // One empty box per slot, so an item's slot number maps directly to a child
                    // index.
                    for (int index = 0, length = maxSlot; index < length; index++)
                    {

                        GyUtils.Instance.InstantiateGameObject(gameObject, parentNode);
                    }



                    // 查背包
                    foreach (ItemEquipBean itemEquipBean in characterBean.itemEquipList)
                    {

                        GameObject imageNode;
                        short position = itemEquipBean.position;
                        // Positions outside 1..maxSlot are skipped; otherwise GetChild would go
                        // out of range.
                        if (position <= 0 || position > maxSlot)
                        {

                            continue;
                        }

                        // Position is 1-based: position 1 is child 0.
                        Transform grid = parentNode.GetChild(position - 1);

                        imageNode = GyUtils.Instance.LoadImageNode(grid);
                        GyUtils.Instance.RectTransformCenter(imageNode);

                        // The image is named after its slot and the box after the raw id, before
                        // that id is converted below.
                        imageNode.name = position.ToString();

                        int itemId = itemEquipBean.equipId;

                        grid.name = itemId.ToString();
                        // The converted id drives the detail panel, the icon path and the cash
                        // badge.
                        itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);


                        PeltaRen.ShowEquipDetail showEquipDetail = imageNode.AddComponent<PeltaRen.ShowEquipDetail>();
                        showEquipDetail.equipId = itemId;
                        showEquipDetail.position = position;


                        imageNode.AddComponent<AuctionShopInventoryItem>().item = itemEquipBean;


                        // Padded to eight digits, e.g. 1302000 becomes "01302000".
                        string itemIdStr = itemId.ToString().PadLeft(8, '0');
                        string prefix = itemIdStr.Substring(0, 4);
                        string equipType = GyUtils.Instance.GetEquipType(itemId);
                        // E.g. /Character/{equipType}/01302000/info.icon.png.
                        string equipPath = "/Character/" + equipType + "/" + itemIdStr + "/info.icon.png";



                        // The icon loads asynchronously; the destroyed-object check covers a grid
                        // rebuilt before the sprite arrives.
                        GyUtils.Instance.GetImage(equipPath, (Sprite sprite) =>
                        {

                            if (!imageNode)
                            {

                                return;
                            }

                            Image image = imageNode.GetComponent<Image>();
                            image.sprite = sprite;
                            image.SetNativeSize();
                        });



                        ShowShaderOrCashItemFlag(grid, itemId);

                        // Border and background are sized 32x32 to fit the box.
                        GyUtils.ShowBorderLight(itemEquipBean, grid, (RectTransform borderImageRectTransform) =>
                        {

                            borderImageRectTransform.sizeDelta = new Vector2(32, 32);

                        }, 1f);

                        GyUtils.ShowOutLight(itemEquipBean, imageNode.GetComponent<Image>(), 0.1f);
                        GyUtils.ShowFlowLight(itemEquipBean, imageNode.GetComponent<Image>());


                        GyUtils.ShowBgColor(itemEquipBean, grid, (RectTransform bgImageRectTransform) =>
                        {

                            bgImageRectTransform.sizeDelta = new Vector2(32, 32);
                        });
                    }

                    break;


                case "Consume":

                    // Consume, Etc and Cash/Pet follow the Equip pattern, but they show a quantity
                    // label and set an expire time on ShowItemDetail.
                    maxSlot = ItemMaxSlotBean.consumeMaxSlot;
                    for (int index = 0, length = maxSlot; index < length; index++)
                    {

                        GyUtils.Instance.InstantiateGameObject(gameObject, parentNode);
                    }



                    // 查背包
                    foreach (ItemConsumeBean itemConsumeBean in characterBean.itemConsumeList)
                    {

                        GameObject imageNode;
                        short position = itemConsumeBean.position;
                        if (position <= 0 || position > maxSlot)
                        {

                            continue;
                        }

                        Transform grid = parentNode.GetChild(position - 1);

                        imageNode = GyUtils.Instance.LoadImageNode(grid);
                        GyUtils.Instance.RectTransformCenter(imageNode);

                        // A quantity of 1 shows no label.
                        if (1 != itemConsumeBean.quantity)
                        {

                            GyUtils.Instance.ShowQuantity(imageNode.transform, itemConsumeBean.quantity);
                        }

                        int itemId = itemConsumeBean.itemId;
                        grid.name = itemId.ToString();
                        imageNode.name = position.ToString();

                        itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);


                        PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                        showItemDetail.itemId = itemId;
                        showItemDetail.position = position;
                        (showItemDetail.hotFixEx as ShowItemDetail).expire = itemConsumeBean.expire;


                        imageNode.AddComponent<AuctionShopInventoryItem>().item = itemConsumeBean;



                        string itemType = GyUtils.Instance.GetItemType(itemId);
                        string itemIdStr = itemId.ToString().PadLeft(8, '0');
                        string prefix = itemIdStr.Substring(0, 4);
                        // E.g. id 2000000 gives /Item/{itemType}/0200/02000000.info.icon.png,
                        // grouped by the first four padded digits.
                        string itemPath = "/Item/" + itemType + "/" + prefix + "/" + itemIdStr + ".info.icon.png";



                        GyUtils.Instance.GetImage(itemPath, (Sprite sprite) =>
                        {

                            if (!imageNode)
                            {

                                return;
                            }

                            Image image = imageNode.GetComponent<Image>();
                            image.sprite = sprite;
                            image.SetNativeSize();
                        });


                        ShowShaderOrCashItemFlag(grid, itemId);
                    }

                    break;


                case "Install":

                    // Install items get no quantity label.
                    maxSlot = ItemMaxSlotBean.installMaxSlot;
                    for (int index = 0, length = maxSlot; index < length; index++)
                    {

                        GyUtils.Instance.InstantiateGameObject(gameObject, parentNode);
                    }



                    // 查背包
                    foreach (ItemInstallBean itemInstallBean in characterBean.itemInstallList)
                    {

                        GameObject imageNode;
                        short position = itemInstallBean.position;
                        if (position <= 0 || position > maxSlot)
                        {

                            continue;
                        }

                        Transform grid = parentNode.GetChild(position - 1);

                        imageNode = GyUtils.Instance.LoadImageNode(grid);
                        GyUtils.Instance.RectTransformCenter(imageNode);

                        int itemId = itemInstallBean.itemId;
                        grid.name = itemId.ToString();
                        imageNode.name = position.ToString();

                        itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);


                        PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                        showItemDetail.itemId = itemId;
                        showItemDetail.position = position;
                        (showItemDetail.hotFixEx as ShowItemDetail).expire = itemInstallBean.expire;


                        imageNode.AddComponent<AuctionShopInventoryItem>().item = itemInstallBean;



                        string itemType = GyUtils.Instance.GetItemType(itemId);
                        string itemIdStr = itemId.ToString().PadLeft(8, '0');
                        string prefix = itemIdStr.Substring(0, 4);
                        string itemPath = "/Item/" + itemType + "/" + prefix + "/" + itemIdStr + ".info.icon.png";



                        GyUtils.Instance.GetImage(itemPath, (Sprite sprite) =>
                        {

                            if (!imageNode)
                            {

                                return;
                            }

                            Image image = imageNode.GetComponent<Image>();
                            image.sprite = sprite;
                            image.SetNativeSize();
                        });


                        ShowShaderOrCashItemFlag(grid, itemId);
                    }

                    break;


                case "Etc":

                    // Etc items are laid out the same way as Consume.
                    maxSlot = ItemMaxSlotBean.etcMaxSlot;
                    for (int index = 0, length = maxSlot; index < length; index++)
                    {

                        GyUtils.Instance.InstantiateGameObject(gameObject, parentNode);
                    }



                    // 查背包
                    foreach (ItemEtcBean itemEtcBean in characterBean.itemEtcList)
                    {

                        GameObject imageNode;
                        short position = itemEtcBean.position;
                        if (position <= 0 || position > maxSlot)
                        {

                            continue;
                        }

                        Transform grid = parentNode.GetChild(position - 1);

                        imageNode = GyUtils.Instance.LoadImageNode(grid);
                        GyUtils.Instance.RectTransformCenter(imageNode);

                        if (1 != itemEtcBean.quantity)
                        {

                            GyUtils.Instance.ShowQuantity(imageNode.transform, itemEtcBean.quantity);
                        }

                        int itemId = itemEtcBean.itemId;
                        grid.name = itemId.ToString();
                        imageNode.name = position.ToString();

                        itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);



                        PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                        showItemDetail.itemId = itemId;
                        showItemDetail.position = position;
                        (showItemDetail.hotFixEx as ShowItemDetail).expire = itemEtcBean.expire;


                        imageNode.AddComponent<AuctionShopInventoryItem>().item = itemEtcBean;



                        string itemType = GyUtils.Instance.GetItemType(itemId);
                        string itemIdStr = itemId.ToString().PadLeft(8, '0');
                        string prefix = itemIdStr.Substring(0, 4);
                        string itemPath = "/Item/" + itemType + "/" + prefix + "/" + itemIdStr + ".info.icon.png";



                        GyUtils.Instance.GetImage(itemPath, (Sprite sprite) =>
                        {

                            if (!imageNode)
                            {

                                return;
                            }

                            Image image = imageNode.GetComponent<Image>();
                            image.sprite = sprite;
                            image.SetNativeSize();
                        });


                        ShowShaderOrCashItemFlag(grid, itemId);
                    }

                    break;


                // Pet and Cash share the cash slot count and the cash item list.
                case "Pet":
                case "Cash":

                    maxSlot = ItemMaxSlotBean.cashMaxSlot;
                    for (int index = 0, length = maxSlot; index < length; index++)
                    {

                        GyUtils.Instance.InstantiateGameObject(gameObject, parentNode);
                    }



                    // 查背包
                    foreach (ItemCashBean itemCashBean in characterBean.itemCashList)
                    {

                        GameObject imageNode;
                        short position = itemCashBean.position;
                        if (position <= 0 || position > maxSlot)
                        {

                            continue;
                        }

                        Transform grid = parentNode.GetChild(position - 1);

                        imageNode = GyUtils.Instance.LoadImageNode(grid);
                        GyUtils.Instance.RectTransformCenter(imageNode);

                        if (1 != itemCashBean.quantity)
                        {

                            GyUtils.Instance.ShowQuantity(imageNode.transform, itemCashBean.quantity);
                        }

                        int itemId = itemCashBean.itemId;
                        grid.name = itemId.ToString();
                        imageNode.name = position.ToString();

                        itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);



                        PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                        showItemDetail.itemId = itemId;
                        showItemDetail.position = position;
                        (showItemDetail.hotFixEx as ShowItemDetail).expire = itemCashBean.expire;


                        imageNode.AddComponent<AuctionShopInventoryItem>().item = itemCashBean;



                        string itemType = GyUtils.Instance.GetItemType(itemId);
                        string itemIdStr = itemId.ToString().PadLeft(8, '0');
                        string prefix = itemIdStr.Substring(0, 4);
                        string itemPath = "/Item/" + itemType + "/" + prefix + "/" + itemIdStr + ".info.icon.png";


                        // 宠物图标和道具不一样.
                        if (GyUtils.Instance.IsPet(itemId))
                        {

                            // Pet icons sit in a folder named by the unpadded id, e.g.
                            // /Item/{itemType}/5000000/info.icon.png.
                            itemPath = $"/Item/{itemType}/{itemId}/info.icon.png";
                        }



                        GyUtils.Instance.GetImage(itemPath, (Sprite sprite) =>
                        {

                            if (!imageNode)
                            {

                                return;
                            }

                            Image image = imageNode.GetComponent<Image>();
                            image.sprite = sprite;
                            image.SetNativeSize();
                        });


                        ShowShaderOrCashItemFlag(grid, itemId);
                    }

                    break;


                // An unknown tab name leaves the grid empty, since it was already cleared above.
                default:

                    break;
            }
        }


        /// <summary>
        /// Adds a cash-item badge on top of a box once IsCashShopItem reports the item as cash;
        /// non-cash items get nothing.
        /// </summary>
        private static void ShowShaderOrCashItemFlag(Transform parentNode, int itemId)
        {


            GyUtils.IsCashShopItem(itemId, (bool isCash) =>
            {

                if (!isCash)
                {

                    return;
                }


                GameObject cashIcon = GyUtils.Instance.LoadImageNode(parentNode);

                GyUtils.Instance.GetImage("/UI/CashShop/CashItem.0.png", (Sprite sprite) =>
                {

                    // The badge may be gone by the time the sprite arrives, e.g. after a rebuild.
                    if (null == cashIcon)
                    {

                        return;
                    }

                    Image image = cashIcon.GetComponent<Image>();
                    image.sprite = sprite;
                    // The badge ignores raycasts so that clicks reach the item image under it.
                    image.raycastTarget = false;
                    image.SetNativeSize();
                });
            });
        }
    }
}
