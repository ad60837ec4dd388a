/*
 * Client-side handlers for auction shop server messages, each reading its fields from a
 * DataInputStream. Entering builds the shop canvas once, removes mobs and drops, and asks the
 * server for the player's selling list. Listing, cancelling and buying all send that same
 * AUCTION_SHOP_RELOAD_SELLING_INVENTORY request, and its reply rebuilds the "Panel/SellingItems"
 * node from server data. Search replies fill a paged item grid whose buy buttons carry uid, id,
 * price and pay type. Every UI step finds the canvas by the name "AuctionShopCanvas", so that name
 * must match the one assigned when the canvas is created.
 */
namespace HotFix_Project
{
    using System;
    using System.Collections.Generic;
    using PeltaRen;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Holds only static handlers that keep no state between calls; each handler reads what it
    /// needs from the stream or from the scene.
    /// </summary>
    class AuctionShopHandler
    {
        private AuctionShopHandler() { }

        public static void EnterAuctionShop(DataInputStream dis)
        {
            // Writes the same global map id value that EnterCashShop writes.
            GlobalCache.MapId = -3;
            // The canvas is created only when no object with that name exists, so a repeated enter
            // message reuses the open shop instead of stacking a second copy.
            if (null == GameObject.Find("AuctionShopCanvas"))
            {
                // The prefab path gets a "_tw" suffix when isTw is set, and S2T is then run on the
                // whole new tree.
                GameObject ui = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/AuctionShop/AuctionShopCanvas" + (GyUtils.isTw ? "_tw" : "") + ".prefab"));
                // Renamed so the root-path lookups in the other handlers can find it.
                ui.name = "AuctionShopCanvas";
                if (GyUtils.isTw) GyUtils.S2T(ui);
                ui.AddComponent<AuctionShopCanvas>();
            }

            // The screen fade-out is handed to PlayBGM as its callback rather than run directly
            // here.
            MapLoader.Instance.PlayBGM("BgmUI/ShopBgm", () => { GyUtils.Instance.FadeOut(); });

            // Every mob and dropped item in the scene is destroyed, so none of them stays behind
            // the shop.
            foreach (var mob in UnityEngine.Object.FindObjectsOfType<PeltaRen.Mob>())
            {
                UnityEngine.Object.Destroy(mob.gameObject);
            }

            foreach (var dropItem in UnityEngine.Object.FindObjectsOfType<DropDataBean>())
            {
                UnityEngine.Object.Destroy(dropItem.gameObject);
            }

            // Request for the seller's current listings: a command short, then the long from
            // GetServerOnOpenTime. Every handler that changes listings sends this same three-step
            // request.
            DataOutputStream outStream = new DataOutputStream();
            outStream.WriteShort(ChannelCommandConstants.AUCTION_SHOP_RELOAD_SELLING_INVENTORY);
            outStream.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(outStream.ToByteArray());
        }

        public static void ExitAuctionShop(DataInputStream dis)
        {
            // Only the canvas is removed; the map id set on entry is not reset here.
            UnityEngine.Object.Destroy(GameObject.Find("/AuctionShopCanvas"));
        }

        public static void AuctionShopSellRegistrationSuccess(DataInputStream dis)
        {
            // The inventory type byte is read first and later passed to RefreshInventory, so only
            // that inventory tab is redrawn.
            byte invType = dis.ReadByte();

            CharacterBean cb = GyUtils.Instance.FindMyPlayerData();
            // Without local player data the handler stops before requesting a reload or showing
            // any notice.
            if (null == cb)
            {
                return;
            }

            {
                DataOutputStream outStream = new DataOutputStream();
                outStream.WriteShort(ChannelCommandConstants.AUCTION_SHOP_RELOAD_SELLING_INVENTORY);
                outStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(outStream.ToByteArray());
            }

            // The selling list itself updates only when the server answers the reload request.
            // Meanwhile the given inventory tab is redrawn, the shop page is switched and a
            // success notice is shown.
            ChangeAuctionShopInventoryPanelContent.RefreshInventory(invType);
            GyUtils.ChangePageInAuctionShop();
            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("上架成功"), null);
        }

        public static void AuctionShopReloadSellingInventory(DataInputStream dis)
        {
            // Payload: a short count, then one entry per item, each led by a bool that is true for
            // equipment (ReadSingleEquipData) and false for other items. The whole list is parsed
            // before the canvas lookup, so the stream is consumed even when the shop is closed.
            List<IItem> items = new List<IItem>();

            short size = dis.ReadShort();
            for (int i = 0; i < size; i++)
            {
                if (dis.ReadBool())
                {
                    items.Add(GyUtils.ReadSingleEquipData(dis));
                }
                else
                {
                    items.Add(GyUtils.ReadSingleItemNotEquip(dis));
                }
            }

            GameObject ui = GameObject.Find("/AuctionShopCanvas");
            if (null == ui)
            {
                return;
            }

            Transform sellingItemsNode = ui.transform.Find("Panel/SellingItems");
            // Old entries are deleted before new ones are added, so the panel mirrors only the
            // latest reply instead of accumulating entries.
            GyUtils.Instance.DeleteAllChildren(sellingItemsNode, true);
            foreach (IItem item in items)
            {
                GameObject itemNode = GyUtils.Instance.LoadNodeNotImage(sellingItemsNode);
                // Each new node gets an AuctionShopSellingItem component that holds the parsed
                // item.
                AuctionShopSellingItem auctionShopSellingItem = itemNode.AddComponent<AuctionShopSellingItem>();
                auctionShopSellingItem.item = item;
            }
        }

        public static void AuctionShopCancelSellSuccess(DataInputStream dis)
        {
            // Same flow as a successful listing: the reload request, a redraw of the given
            // inventory tab, a page switch, then a cancel notice.
            byte inventoryType = dis.ReadByte();

            CharacterBean cb = GyUtils.Instance.FindMyPlayerData();
            if (null == cb)
            {
                return;
            }

            {
                DataOutputStream outStream = new DataOutputStream();
                outStream.WriteShort(ChannelCommandConstants.AUCTION_SHOP_RELOAD_SELLING_INVENTORY);
                outStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(outStream.ToByteArray());
            }

            ChangeAuctionShopInventoryPanelContent.RefreshInventory(inventoryType);
            GyUtils.ChangePageInAuctionShop();
            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("下架成功"), null);
        }

        public static void AuctionShopSearchSellingItems(DataInputStream dis)
        {
            GameObject ui = GameObject.Find("/AuctionShopCanvas");
            if (null == ui)
            {
                return;
            }

            // The grid is cleared before anything else, so an empty result leaves it blank.
            Transform itemsPanel = ui.transform.Find("Panel/MainPanel/Center/ItemsPanel");
            GyUtils.Instance.DeleteAllChildren(itemsPanel, true);

            GameObject iconPrefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/AuctionShop/AuctionShopItem.prefab");

            // Header: current page, total page count and item count for this page. currentPage is
            // passed on plus one, so a value of 0 is shown as page 1.
            int currentPage = dis.ReadInt();
            int pageCount = dis.ReadInt();
            int itemCnt = dis.ReadInt();
            // With no items, the "NoItem" hint is shown, the page buttons are cleared, and nothing
            // more is read from the stream.
            if (itemCnt == 0)
            {
                ui.transform.Find("Panel/MainPanel/Center/NoItem").gameObject.SetActive(true);
                GyUtils.Instance.DeleteAllChildren(ui.transform.Find("Panel/MainPanel/Center/Pages"), false);
                return;
            }
            ui.transform.Find("Panel/MainPanel/Center/NoItem").gameObject.SetActive(false);

            GyUtils.LoadAuctionShopPages(ui.transform.Find("Panel/MainPanel/Center/Pages"), pageCount, currentPage + 1);

            // Each record holds a bool equipment flag, the item data, an int price and an sbyte
            // pay type. The two branches differ only in how the item is read and where its id,
            // quantity and uid come from; equipment is shown with quantity 1.
            for (int i = 0; i < itemCnt; i++)
            {
                if (dis.ReadBool())
                {
                    ItemEquipBean equipBean = GyUtils.ReadSingleEquipData(dis);
                    int buyPrice = dis.ReadInt();
                    sbyte payType = dis.ReadSByte();

                    Transform itemNode = GyUtils.Instance.InstantiateGameObject(iconPrefab, itemsPanel).transform;
                    // When isTw is set, the images of the buy, gift and reserve buttons are
                    // swapped for versions under "UI_tw/CashShop/".
                    if (GyUtils.isTw)
                    {
                        GyUtils.ChangeButtonImage_tw(itemNode.Find("BuyBtn").GetComponent<Button>(), "CSList.BtBuy.normal.0", "UI_tw/CashShop/");
                        GyUtils.ChangeButtonImage_tw(itemNode.Find("GiftBtn").GetComponent<Button>(), "CSList.BtGift.normal.0", "UI_tw/CashShop/");
                        GyUtils.ChangeButtonImage_tw(itemNode.Find("ReserveBtn").GetComponent<Button>(), "CSList.BtReserve.normal.0", "UI_tw/CashShop/");
                    }

                    GameObject icon = itemNode.Find("Icon").gameObject;
                    // The icon is scaled to twice the prefab's size before ShowIcon draws into it.
                    icon.transform.localScale *= 2;
                    GyUtils.ShowIcon(icon, equipBean.equipId, 1, false);
                    GyUtils.ShowEquipOrItemDetail(icon, equipBean);
                    // The name arrives through a callback. The null check uses Unity's overloaded
                    // comparison, so a node destroyed by a later search before the name arrives is
                    // skipped.
                    GyUtils.Instance.GetItemNameById(equipBean.equipId, itemName =>
                    {
                        if (null == itemNode)
                        {
                            return;
                        }
                        itemNode.Find("ItemName").GetComponent<Text>().text = itemName;
                    });

                    // A payType of 0 labels the price with the game-money word, and any other
                    // value uses the points word. "N0" adds group separators and drops decimals,
                    // so 1234567 becomes "1,234,567" in an English culture.
                    if (payType == 0)
                    {
                        itemNode.Find("ItemPrice").GetComponent<Text>().text = buyPrice.ToString("N0") + " " + GyUtils.S2T(GyUtils.isTw ? "枫币" : "金币");
                    }
                    else
                    {
                        itemNode.Find("ItemPrice").GetComponent<Text>().text = buyPrice.ToString("N0") + " " + GyUtils.S2T(GyUtils.isTw ? "点数" : "点券");
                    }

                    // The buy button's component receives the item's uid, id, price and pay type,
                    // which are the values a click on it has to work with.
                    AuctionShopItemButtonBuy auctionShopItemButtonBuy = itemNode.Find("BuyBtn").gameObject.AddComponent<AuctionShopItemButtonBuy>();
                    auctionShopItemButtonBuy.itemUid = equipBean.uid;
                    auctionShopItemButtonBuy.itemId = equipBean.equipId;
                    auctionShopItemButtonBuy.price = buyPrice;
                    auctionShopItemButtonBuy.payType = payType;
                }
                else
                {
                    IItem item = GyUtils.ReadSingleItemNotEquip(dis);
                    int buyPrice = dis.ReadInt();
                    sbyte payType = dis.ReadSByte();

                    Transform itemNode = GyUtils.Instance.InstantiateGameObject(iconPrefab, itemsPanel).transform;
                    if (GyUtils.isTw)
                    {
                        GyUtils.ChangeButtonImage_tw(itemNode.Find("BuyBtn").GetComponent<Button>(), "CSList.BtBuy.normal.0", "UI_tw/CashShop/");
                        GyUtils.ChangeButtonImage_tw(itemNode.Find("GiftBtn").GetComponent<Button>(), "CSList.BtGift.normal.0", "UI_tw/CashShop/");
                        GyUtils.ChangeButtonImage_tw(itemNode.Find("ReserveBtn").GetComponent<Button>(), "CSList.BtReserve.normal.0", "UI_tw/CashShop/");
                    }

                    GameObject icon = itemNode.Find("Icon").gameObject;
                    icon.transform.localScale *= 2;
                    GyUtils.ShowIcon(icon, item.GetItemId(), item.GetQuantity(), false);
                    GyUtils.ShowEquipOrItemDetail(icon, item);
                    GyUtils.Instance.GetItemNameById(item.GetItemId(), itemName =>
                    {
                        if (null == itemNode)
                        {
                            return;
                        }
                        itemNode.Find("ItemName").GetComponent<Text>().text = itemName;
                    });

                    if (payType == 0)
                    {
                        itemNode.Find("ItemPrice").GetComponent<Text>().text = buyPrice.ToString("N0") + " " + GyUtils.S2T(GyUtils.isTw ? "枫币" : "金币");
                    }
                    else
                    {
                        itemNode.Find("ItemPrice").GetComponent<Text>().text = buyPrice.ToString("N0") + " " + GyUtils.S2T(GyUtils.isTw ? "点数" : "点券");
                    }

                    AuctionShopItemButtonBuy auctionShopItemButtonBuy = itemNode.Find("BuyBtn").gameObject.AddComponent<AuctionShopItemButtonBuy>();
                    auctionShopItemButtonBuy.itemUid = item.GetUid();
                    auctionShopItemButtonBuy.itemId = item.GetItemId();
                    auctionShopItemButtonBuy.price = buyPrice;
                    auctionShopItemButtonBuy.payType = payType;
                }
            }
        }

        public static void AuctionShopItemBuy(DataInputStream dis)
        {
            // This leading flag selects the layout of the rest of the packet.
            bool success = dis.ReadBool();
            CharacterBean cb = GyUtils.Instance.FindMyPlayerData();
            if (null == cb)
            {
                return;
            }
            // When the flag is false, the packet carries a uid, a pay type, the listed price and
            // the amount credited. The matching item is removed from local inventory, and a
            // message naming the item, its count, the price and the credited amount is built.
            if (!success)
            {
                string itemUid = dis.ReadUTF();
                sbyte payType = dis.ReadSByte();
                int price = dis.ReadInt();
                int amount = dis.ReadInt();
                IItem item = GyUtils.RemoveInventoryItem(cb, itemUid);
                if (null == item)
                {
                    return;
                }
                // The currency word depends on both isTw and payType, and a payType of 0 means
                // game money.
                string payTypeStr = GyUtils.isTw ? payType == 0 ? "枫币" : "点数" : payType == 0 ? "金币" : "点券";
                string text = string.Format("[拍卖商店] 您上架的 #g#t{0}#({1}个)[{2}{3}]#k 已被别人买走了, 扣除手续费后获得[{4}]{5}", item.GetItemId(), item.GetQuantity(), price.ToString("N0"), payTypeStr, amount.ToString("N0"), payTypeStr);
                text = GyUtils.S2T(text);
                // Where the notice goes: an alert if the cash shop canvas is open, an alert plus a
                // listings reload if the auction canvas is open, and otherwise a chat box line.
                GameObject cashShopUI = GameObject.Find("/CashShopCanvas");
                if (null != cashShopUI)
                {
                    GyUtils.Instance.AlertBlueOK(text, null); // 如果正开着新市场, 那么就给提示框
                    return;
                }
                GameObject auctionShopUI = GameObject.Find("/AuctionShopCanvas");
                if (null != auctionShopUI)
                {
                    GyUtils.Instance.AlertBlueOK(text, null);
                    {
                        DataOutputStream outStream = new DataOutputStream();
                        outStream.WriteShort(ChannelCommandConstants.AUCTION_SHOP_RELOAD_SELLING_INVENTORY);
                        outStream.WriteLong(GyUtils.GetServerOnOpenTime());
                        WebSocketChannelClient.Send(outStream.ToByteArray());
                    }
                    return; // 如果正开着拍卖商店, 那么就给提示框
                }
                GyUtils.Instance.PushChatBoxMessage(text);
                return; // 否则就在聊天栏里发消息
            }

            // When the flag is true, the bought item follows, preceded by a bool that marks
            // equipment, and it is added to local inventory.
            IItem invItem;
            if (dis.ReadBool())
            {
                invItem = GyUtils.ReadSingleEquipData(dis);
            }
            else
            {
                invItem = GyUtils.ReadSingleItemNotEquip(dis);
            }
            GyUtils.AddInventoryItem(cb, invItem);

            {
                DataOutputStream outStream = new DataOutputStream();
                outStream.WriteShort(ChannelCommandConstants.AUCTION_SHOP_RELOAD_SELLING_INVENTORY);
                outStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(outStream.ToByteArray());
            }

            // The inventory tab to redraw comes from the item's type id, not from a field in the
            // packet.
            ChangeAuctionShopInventoryPanelContent.RefreshInventory(GyUtils.Instance.GetItemTypeId(invItem.GetItemId()));
            GyUtils.ChangePageInAuctionShop();
            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("购买成功"), null);
        }
    }
}
