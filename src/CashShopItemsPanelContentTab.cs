/*
 * Builds the cash shop's player-inventory grid for whichever inventory tab is selected, and keeps
 * the tabs' Selected/Normal visuals in step. Each tab node carries this component. The static
 * currentPage holds the selected tab's name and is shared by all of them, so a click on one tab
 * can find and deselect the previous one. A click goes through the instance RefreshInventory,
 * which swaps the visuals, updates currentPage and calls ChangeContent to rebuild the grid from
 * the player's item lists. Other code can call the static RefreshInventory overloads, which wait
 * 0.2 seconds and then refresh the tab at a 1-based index without the tab sound.
 */
using PeltaRen;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace HotFix_Project
{
    class ChangeCashShopItemsPanelContent : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Name of the selected tab node, shared by every tab instance. It must match a sibling
        /// node's name, because RefreshInventory looks up the previous tab by it. It starts as
        /// "Equip" so that tab builds its grid in Start.
        /// </summary>
        private static String currentPage = "Equip";
        /// <summary>
        /// 1-based tab index written by ChangeContent (Equip 1, Consume 2, Install 3, Etc 4, Pet
        /// and Cash 5). The parameterless RefreshInventory uses it to find the same tab again as a
        /// child of Tab.
        /// </summary>
        private static byte currentPageIndex = 1;
        /// <summary>
        /// Pending delayed refresh, kept so a new static refresh request can cancel one that has
        /// not run yet.
        /// </summary>
        private static Coroutine refreshCoroutine;

        private GameObject thisGameObject;
        private RectTransform rt;
        private String nodeName;

        /// <summary>
        /// Caches the node name and RectTransform that ChangeContent and RefreshInventory rely on.
        /// Only the tab whose name equals currentPage fills the grid, so opening the panel builds
        /// one tab's content, not one per tab.
        /// </summary>
        private void Start()
        {
            nodeName = gameObject.name;
            thisGameObject = gameObject;
            rt = transform as RectTransform;
            if (currentPage == nodeName)
            {
                ChangeContent();
            }
        }

        /// <summary>
        /// Puts the selection back to "Equip" so that, the next time the tabs are created, the
        /// Equip tab is the one that builds in Start.
        /// </summary>
        private void OnDestroy()
        {
            currentPage = "Equip";
        }

        /// <summary>
        /// Clicking the already selected tab does nothing; any other tab is selected with the tab
        /// sound. The literal true picks the instance bool overload, not the static byte one.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (nodeName == currentPage)
            {
                return;
            }
            RefreshInventory(true);
        }

        /// <summary>
        /// Rebuilds whichever tab was last built, using the index ChangeContent stored.
        /// </summary>
        public static void RefreshInventory()
        {
            RefreshInventory(currentPageIndex);
        }

        /// <summary>
        /// Each call cancels the pending refresh and schedules a new one 0.2 seconds later, so
        /// several calls in quick succession run only the last. itemTypeId is 1-based: 3 selects
        /// child 2 of Panel/PlayerInventory/Tab. If CashShopCanvas is not found when the delay
        /// ends, nothing is refreshed.
        /// </summary>
        public static void RefreshInventory(byte itemTypeId)
        {
            if (null != refreshCoroutine)
            {
                GyUtils.Instance.StopCoroutine(refreshCoroutine);
            }
            refreshCoroutine = GyUtils.Instance.StartDelayExecute(() =>
            {
                GameObject canvas = GameObject.Find("/CashShopCanvas");
                if (null != canvas)
                {
                    Transform canvasTransform = canvas.transform;
                    // Passes false so a refresh started from code does not play the tab sound.
                    canvasTransform.Find("Panel/PlayerInventory/Tab").GetChild(itemTypeId - 1).GetComponent<ChangeCashShopItemsPanelContent>().RefreshInventory(false);
                }
                // Cleared after the work so the next call does not try to stop a coroutine that
                // has already finished.
                refreshCoroutine = null;
            }, 0.2f);
        }

        /// <summary>
        /// The previous tab is switched to Normal before this tab is switched to Selected. When the
        /// previous tab is this tab, as in a static refresh, the second pair of calls undoes the
        /// first and the tab stays selected. currentPage is then set to this tab so the next click
        /// compares against it.
        /// </summary>
        public void RefreshInventory(bool isPlayChangeTabAudio = true)
        {
            String prePage = currentPage;
            thisGameObject.transform.parent.Find(prePage).Find("Selected").gameObject.SetActive(false);
            thisGameObject.transform.parent.Find(prePage).Find("Normal").gameObject.SetActive(true);
            thisGameObject.transform.Find("Selected").gameObject.SetActive(true);
            thisGameObject.transform.Find("Normal").gameObject.SetActive(false);
            currentPage = nodeName;
            ChangeContent();
            if (isPlayChangeTabAudio)
            {
                GyUtils.Instance.PlayResourceAudio("UI/Tab");
            }
        }

        /// <summary>
        /// Clears the grid and fills it for this tab. It creates one empty box per slot of the
        /// tab's capacity, then, for each item in the matching list, puts an icon with detail and
        /// cash-shop item components into box position - 1. An unmatched node name leaves the grid
        /// empty and currentPageIndex unchanged. The grid is found two levels up from this tab, so
        /// the tab must stay at that depth under the inventory panel.
        /// </summary>
        void ChangeContent()
        {
            GyUtils.Instance.CloseAllDetailPanel();
            Transform contentNode = rt.parent.parent.Find("ItemsPanel/InventoryScrollView/Viewport/Content");
            GyUtils.Instance.DeleteAllChildren(contentNode, true);
            GameObject inventoryBoxPrefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/CashShop/CashShopInventoryBox.prefab");
            short itemMaxSlot;
            CharacterBean characterBean = GyUtils.Instance.FindMyPlayerData();
            switch (nodeName)
            {
                case "Equip":
                    currentPageIndex = 1;
                    itemMaxSlot = ItemMaxSlotBean.equipMaxSlot;
                    // Boxes are created first so each child index equals a slot: an item at
                    // position 3 goes to child 2. Positions of 0 or below, or above the slot
                    // count, are skipped.
                    for (int i = 0; i < itemMaxSlot; i++)
                    {
                        GyUtils.Instance.InstantiateGameObject(inventoryBoxPrefab, contentNode);
                    }
                    foreach (ItemEquipBean itemEquipBean in characterBean.itemEquipList)
                    {
                        short position = itemEquipBean.position;
                        if (position > 0 && position <= itemMaxSlot)
                        {
                            Transform inventoryBoxNode = contentNode.GetChild(position - 1);
                            GameObject imageNode = GyUtils.Instance.LoadImageNode(inventoryBoxNode);
                            GyUtils.Instance.RectTransformCenter(imageNode);
                            imageNode.name = position.ToString();

                            // The box is named after the item id as read from the list, before the
                            // id is replaced by GetWzItemInfoOutlinkId. The converted id is what
                            // the detail component, the inventory item and the icon lookup use.
                            int itemId = itemEquipBean.equipId;
                            inventoryBoxNode.name = itemId.ToString();
                            itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);
                            PeltaRen.ShowEquipDetail showEquipDetail = imageNode.AddComponent<PeltaRen.ShowEquipDetail>();
                            showEquipDetail.equipId = itemId;
                            showEquipDetail.position = position;
                            CashShopInventoryItem cashShopInventoryItem = imageNode.AddComponent<CashShopInventoryItem>();
                            cashShopInventoryItem.itemUid = itemEquipBean.uid;
                            cashShopInventoryItem.itemId = itemId;
                            String itemIdStr = itemId.ToString();
                            // The id is left-padded to eight digits for the icon path: 1002140
                            // becomes 01002140, giving
                            // /Character/{equipType}/01002140/info.icon.png.
                            String item8BitIdPrefix = itemIdStr.PadLeft(8, '0');
                            String item8BitIdPrefix1 = item8BitIdPrefix.Substring(0, 4);
                            String equipType = GyUtils.Instance.GetEquipType(itemId);
                            String path = "/Character/" + equipType + "/" + item8BitIdPrefix + "/info.icon.png";
                            GyUtils.Instance.GetImage(path, (Sprite sprite) =>
                            {
                                // The node may be destroyed before the sprite arrives, for
                                // instance when a later ChangeContent clears the grid. Unity's
                                // overloaded bool check catches that, and the sprite is dropped.
                                if (!imageNode)
                                {
                                    return;
                                }
                                Image image = imageNode.GetComponent<Image>();
                                image.sprite = sprite;
                                image.SetNativeSize();
                            });
                            ShowShaderOrCashItemFlag(inventoryBoxNode, itemId);
                            // Only equipment gets the border, outline, flow and background
                            // effects. The border and background images are sized to 32 by 32
                            // inside the box.
                            GyUtils.ShowBorderLight(itemEquipBean, inventoryBoxNode, (RectTransform borderImageRectTransform)=> {
                                borderImageRectTransform.sizeDelta = new Vector2(32, 32);
                            }, 1f);
                            GyUtils.ShowOutLight(itemEquipBean, imageNode.GetComponent<Image>(), 0.1f);
                            GyUtils.ShowFlowLight(itemEquipBean, imageNode.GetComponent<Image>());
                            GyUtils.ShowBgColor(itemEquipBean, inventoryBoxNode, (RectTransform bgImageRectTransform)=> {
                                bgImageRectTransform.sizeDelta = new Vector2(32, 32);
                            });
                        }
                    }
                    break;
                case "Consume":
                    currentPageIndex = 2;
                    itemMaxSlot = ItemMaxSlotBean.consumeMaxSlot;
                    for (int i = 0; i < itemMaxSlot; i++)
                    {
                        GyUtils.Instance.InstantiateGameObject(inventoryBoxPrefab, contentNode);
                    }
                    foreach (ItemConsumeBean itemConsumeBean in characterBean.itemConsumeList)
                    {
                        short position = itemConsumeBean.position;
                        if (position > 0 && position <= itemMaxSlot)
                        {
                            Transform inventoryBoxNode = contentNode.GetChild(position - 1);
                            GameObject imageNode = GyUtils.Instance.LoadImageNode(inventoryBoxNode);
                            GyUtils.Instance.RectTransformCenter(imageNode);
                            // A count is drawn only when the stack is not exactly 1, so single
                            // items show no number.
                            if (1 != itemConsumeBean.quantity)
                            {
                                GyUtils.Instance.ShowQuantity(imageNode.transform, itemConsumeBean.quantity);
                            }
                            int itemId = itemConsumeBean.itemId;
                            inventoryBoxNode.name = itemId.ToString();
                            imageNode.name = position.ToString();
                            itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);
                            // Besides slot and id, the hot-fix side of the detail component
                            // receives the item's expiry.
                            PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                            showItemDetail.itemId = itemId;
                            showItemDetail.position = position;
                            (showItemDetail.hotFixEx as ShowItemDetail).expire = itemConsumeBean.expire;
                            CashShopInventoryItem cashShopInventoryItem = imageNode.AddComponent<CashShopInventoryItem>();
                            cashShopInventoryItem.itemUid = itemConsumeBean.uid;
                            cashShopInventoryItem.itemId = itemId;
                            String itemType = GyUtils.Instance.GetItemType(itemId);
                            String itemIdStr = itemId.ToString();
                            String item8BitIdPrefix = itemIdStr.PadLeft(8, '0');
                            String item8BitIdPrefix1 = item8BitIdPrefix.Substring(0, 4);
                            // Item icons use the first four of the eight padded digits as a
                            // folder: id 2000001 gives 02000001, folder 0200 and file
                            // 02000001.info.icon.png.
                            String path = "/Item/" + itemType + "/" + item8BitIdPrefix1 + "/" + item8BitIdPrefix + ".info.icon.png";
                            GyUtils.Instance.GetImage(path, (Sprite sprite) =>
                            {
                                if (!imageNode)
                                {
                                    return;
                                }
                                Image image = imageNode.GetComponent<Image>();
                                image.sprite = sprite;
                                image.SetNativeSize();
                            });
                            ShowShaderOrCashItemFlag(inventoryBoxNode, itemId);
                        }
                    }
                    break;
                // Same steps as Consume with its own slot count and list, except that no quantity
                // label is ever drawn here.
                case "Install":
                    currentPageIndex = 3;
                    itemMaxSlot = ItemMaxSlotBean.installMaxSlot;
                    for (int i = 0; i < itemMaxSlot; i++)
                    {
                        GyUtils.Instance.InstantiateGameObject(inventoryBoxPrefab, contentNode);
                    }
                    foreach (ItemInstallBean itemInstallBean in characterBean.itemInstallList)
                    {
                        short position = itemInstallBean.position;
                        if (position > 0 && position <= itemMaxSlot)
                        {
                            Transform inventoryBoxNode = contentNode.GetChild(position - 1);
                            GameObject imageNode = GyUtils.Instance.LoadImageNode(inventoryBoxNode);
                            GyUtils.Instance.RectTransformCenter(imageNode);
                            int itemId = itemInstallBean.itemId;
                            inventoryBoxNode.name = itemId.ToString();
                            imageNode.name = position.ToString();
                            itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);
                            PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                            showItemDetail.itemId = itemId;
                            showItemDetail.position = position;
                            (showItemDetail.hotFixEx as ShowItemDetail).expire = itemInstallBean.expire;
                            CashShopInventoryItem cashShopInventoryItem = imageNode.AddComponent<CashShopInventoryItem>();
                            cashShopInventoryItem.itemUid = itemInstallBean.uid;
                            cashShopInventoryItem.itemId = itemId;
                            String itemType = GyUtils.Instance.GetItemType(itemId);
                            String itemIdStr = itemId.ToString();
                            String item8BitIdPrefix = itemIdStr.PadLeft(8, '0');
                            String item8BitIdPrefix1 = item8BitIdPrefix.Substring(0, 4);
                            String path = "/Item/" + itemType + "/" + item8BitIdPrefix1 + "/" + item8BitIdPrefix + ".info.icon.png";
                            GyUtils.Instance.GetImage(path, (Sprite sprite) =>
                            {
                                if (!imageNode)
                                {
                                    return;
                                }
                                Image image = imageNode.GetComponent<Image>();
                                image.sprite = sprite;
                                image.SetNativeSize();
                            });
                            ShowShaderOrCashItemFlag(inventoryBoxNode, itemId);
                        }
                    }
                    break;
                case "Etc":
                    currentPageIndex = 4;
                    itemMaxSlot = ItemMaxSlotBean.etcMaxSlot;
                    for (int i = 0; i < itemMaxSlot; i++)
                    {
                        GyUtils.Instance.InstantiateGameObject(inventoryBoxPrefab, contentNode);
                    }
                    foreach (ItemEtcBean itemEtcBean in characterBean.itemEtcList)
                    {
                        short position = itemEtcBean.position;
                        if (position > 0 && position <= itemMaxSlot)
                        {
                            Transform inventoryBoxNode = contentNode.GetChild(position - 1);
                            GameObject imageNode = GyUtils.Instance.LoadImageNode(inventoryBoxNode);
                            GyUtils.Instance.RectTransformCenter(imageNode);
                            if (1 != itemEtcBean.quantity)
                            {
                                GyUtils.Instance.ShowQuantity(imageNode.transform, itemEtcBean.quantity);
                            }
                            int itemId = itemEtcBean.itemId;
                            inventoryBoxNode.name = itemId.ToString();
                            imageNode.name = position.ToString();
                            itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);
                            PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                            showItemDetail.itemId = itemId;
                            showItemDetail.position = position;
                            (showItemDetail.hotFixEx as ShowItemDetail).expire = itemEtcBean.expire;
                            CashShopInventoryItem cashShopInventoryItem = imageNode.AddComponent<CashShopInventoryItem>();
                            cashShopInventoryItem.itemUid = itemEtcBean.uid;
                            cashShopInventoryItem.itemId = itemId;
                            String itemType = GyUtils.Instance.GetItemType(itemId);
                            String itemIdStr = itemId.ToString();
                            String item8BitIdPrefix = itemIdStr.PadLeft(8, '0');
                            String item8BitIdPrefix1 = item8BitIdPrefix.Substring(0, 4);
                            String path = "/Item/" + itemType + "/" + item8BitIdPrefix1 + "/" + item8BitIdPrefix + ".info.icon.png";
                            GyUtils.Instance.GetImage(path, (Sprite sprite) =>
                            {
                                if (!imageNode)
                                {
                                    return;
                                }
                                Image image = imageNode.GetComponent<Image>();
                                image.sprite = sprite;
                                image.SetNativeSize();
                            });
                            ShowShaderOrCashItemFlag(inventoryBoxNode, itemId);
                        }
                    }
                    break;
                // Pet and Cash share one grid: both read the cash item list and both record index
                // 5. A later parameterless refresh therefore goes to child 4 of Tab, whichever of
                // the two was built.
                case "Pet":
                case "Cash":
                    currentPageIndex = 5;
                    itemMaxSlot = ItemMaxSlotBean.cashMaxSlot;
                    for (int i = 0; i < itemMaxSlot; i++)
                    {
                        GyUtils.Instance.InstantiateGameObject(inventoryBoxPrefab, contentNode);
                    }
                    foreach (ItemCashBean itemCashBean in characterBean.itemCashList)
                    {
                        short position = itemCashBean.position;
                        if (position > 0 && position <= itemMaxSlot)
                        {
                            Transform inventoryBoxNode = contentNode.GetChild(position - 1);
                            GameObject imageNode = GyUtils.Instance.LoadImageNode(inventoryBoxNode);
                            GyUtils.Instance.RectTransformCenter(imageNode);
                            if (1 != itemCashBean.quantity)
                            {
                                GyUtils.Instance.ShowQuantity(imageNode.transform, itemCashBean.quantity);
                            }
                            int itemId = itemCashBean.itemId;
                            inventoryBoxNode.name = itemId.ToString();
                            imageNode.name = position.ToString();
                            itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);
                            PeltaRen.ShowItemDetail showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                            showItemDetail.itemId = itemId;
                            showItemDetail.position = position;
                            (showItemDetail.hotFixEx as ShowItemDetail).expire = itemCashBean.expire;
                            CashShopInventoryItem cashShopInventoryItem = imageNode.AddComponent<CashShopInventoryItem>();
                            cashShopInventoryItem.itemUid = itemCashBean.uid;
                            cashShopInventoryItem.itemId = itemId;
                            String itemType = GyUtils.Instance.GetItemType(itemId);
                            String itemIdStr = itemId.ToString();
                            String item8BitIdPrefix = itemIdStr.PadLeft(8, '0');
                            String item8BitIdPrefix1 = item8BitIdPrefix.Substring(0, 4);
                            String path = "/Item/" + itemType + "/" + item8BitIdPrefix1 + "/" + item8BitIdPrefix + ".info.icon.png";
                            // Pets use a different icon path, with the unpadded converted id as
                            // the folder: 5000000 gives /Item/{itemType}/5000000/info.icon.png.
                            if (GyUtils.Instance.IsPet(itemId))
                            {
                                path = $"/Item/{itemType}/{itemId}/info.icon.png";
                            }
                            GyUtils.Instance.GetImage(path, (Sprite sprite) =>
                            {
                                if (!imageNode)
                                {
                                    return;
                                }
                                Image image = imageNode.GetComponent<Image>();
                                image.sprite = sprite;
                                image.SetNativeSize();
                            });
                            ShowShaderOrCashItemFlag(inventoryBoxNode, itemId);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Lays a black overlay at 40% alpha stretched over the whole box, then asks
        /// IsCashShopItem. For a cash item the overlay is destroyed and replaced by the cash icon,
        /// so non-cash items stay shaded and cash items are flagged instead.
        /// </summary>
        static void ShowShaderOrCashItemFlag(Transform parentNode, int itemId)
        {
            RectTransform cashIcon = GyUtils.Instance.LoadNode(parentNode, false).transform as RectTransform;
            cashIcon.offsetMin = Vector2.zero;
            cashIcon.offsetMax = Vector2.zero;
            cashIcon.GetComponent<Image>().color = new Color(0, 0, 0, 0.4f);
            GyUtils.IsCashShopItem(itemId, (bool isCash) =>
            {
                if (!isCash)
                {
                    return;
                }
                // Unity's null check skips the destroy if the overlay is already gone, as when the
                // grid was cleared before the answer arrived.
                if (null != cashIcon)
                {
                    UnityEngine.Object.DestroyImmediate(cashIcon.gameObject);
                }
                // The variable is reused for the new icon node, which the sprite callback below
                // reads.
                cashIcon = GyUtils.Instance.LoadImageNode(parentNode).transform as RectTransform;
                GyUtils.Instance.GetImage("/UI/CashShop/CashItem.0.png", (Sprite sprite) =>
                {
                    if (null == cashIcon)
                    {
                        return;
                    }
                    Image cashIconImage = cashIcon.GetComponent<Image>();
                    cashIconImage.sprite = sprite;
                    // Raycasts are turned off so the flag does not take clicks meant for the item
                    // image beneath it.
                    cashIconImage.raycastTarget = false;
                    cashIconImage.SetNativeSize();
                });
            });
        }
    }

}
