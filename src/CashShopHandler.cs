/*
 * Client-side handlers for cash shop messages. Entering rebuilds the static catalogue
 * cashShopItems from the locally cached reserve list and the Commodity data, builds the canvas
 * once, removes mobs and drops, and requests the bought-items list. Purchases, moves between
 * bought storage and inventory, and rebates each send the same CASH_SHOP_RELOAD_BOUGHT_INVENTORY
 * request, and its reply rebuilds the "Panel/BoughtItems" node. Cash points are written to both
 * the UI and the player's CharacterBeanEx, while voucher points go only to the canvas label.
 */
namespace HotFix_Project
{
    using System;
    using System.Collections.Generic;
    using CodeStage.AntiCheat.ObscuredTypes;
    using PeltaRen;
    using UnityEngine;
    using UnityEngine.UI;

    class CashShopHandler
    {
        private CashShopHandler() { }

        /// <summary>
        /// Catalogue keyed by category, where a category is the sn divided by 100000 using integer
        /// division; key 7000 holds reserve items. It is cleared and rebuilt on every
        /// EnterCashShop.
        /// </summary>
        public static readonly Dictionary<short /* category */, HashSet<CashShopItemBean>> cashShopItems = new Dictionary<short, HashSet<CashShopItemBean>>();

        public static void EnterCashShop(DataInputStream dis)
        {
            cashShopItems.Clear();

            {
                // Category 7000 is filled from JSON strings cached locally under
                // "CASH_SHOP_RESERVE_ITEM_LIST"; if that cache is not a List<String>, the set
                // stays empty.
                HashSet<CashShopItemBean> reserveItems = cashShopItems[7000] = new HashSet<CashShopItemBean>();
                List<String> arr = GyUtils.LoadCacheDataFromLocal("CASH_SHOP_RESERVE_ITEM_LIST") as List<String>;
                if (arr != null)
                {
                    foreach (String json in arr)
                    {
                        reserveItems.Add(LitJson.JsonMapper.ToObject<CashShopItemBean>(json));
                    }
                }
            }

            // The rest of the catalogue is filled inside the GetJSON callback, so until that
            // callback runs only the reserve set is present.
            GyUtils.Instance.GetJSON("/Etc/Commodity.img.xml", root =>
            {
                foreach (JSONObject e in root.list)
                {
                    var cashShopItem = new CashShopItemBean();
                    // Any exception while reading SN, ItemId, Count or Price logs the entry and
                    // skips it. Missing optional fields default to period 0, priority 0, gender 2
                    // and on sale.
                    try
                    {
                        cashShopItem.sn = (int)e["SN"];
                        cashShopItem.itemId = (int)e["ItemId"];
                        cashShopItem.count = (int)e["Count"];
                        cashShopItem.price = (int)e["Price"];
                        cashShopItem.period = e.HasField("Period") ? (int)e["Period"] : 0;
                        cashShopItem.priority = e.HasField("Priority") ? (int)e["Priority"] : 0;
                        cashShopItem.gender = e.HasField("Gender") ? (byte)e["Gender"] : (byte)2;
                        // An entry that has the OnSale field counts as on sale only when its value
                        // is 0.
                        cashShopItem.onSale = e.HasField("OnSale") ? (int)e["OnSale"] == 0 : true;
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogWarning($"商城物品数据异常: {ex.Message}\n{e}");
                        continue;
                    }

                    // An entry is dropped when its price is 0 or less, when its price is at most
                    // 500 with a count above 3, or when it is not on sale. For example, price 500
                    // with count 4 is dropped, while price 501 with count 4 is kept.
                    if (cashShopItem.price <= 0)
                    {
                        continue;
                    }

                    if (cashShopItem.price <= 500 && cashShopItem.count > 3)
                    {
                        continue; // 不要
                    }

                    if (!cashShopItem.onSale)
                    {
                        // 不出售
                        continue;
                    }

                    // Example: sn 10000123 gives category 100.
                    short category = (short)(cashShopItem.sn / 100000);
                    if (!cashShopItems.ContainsKey(category))
                    {
                        cashShopItems[category] = new HashSet<CashShopItemBean>();
                    }

                    // Non-pet items are added directly; pets must pass a price floor and a
                    // duplicate check first.
                    if (!GyUtils.Instance.IsPet(cashShopItem.itemId))
                    {
                        cashShopItems[category].Add(cashShopItem);
                        continue;
                    }

                    if (cashShopItem.price < 1000)
                    {
                        // 宠物价格低于1000的不要
                        continue;
                    }

                    // Only the first stored entry with the same item id is checked. If it is
                    // cheaper, the new entry replaces it; otherwise the new entry is dropped.
                    // Example: stored 1200 with new 1500 keeps 1500, and stored 1500 with new 1200
                    // also keeps 1500.
                    CashShopItemBean cashShopItemP = null;
                    bool add = true;
                    foreach (CashShopItemBean item in cashShopItems[category])
                    {
                        if (item.itemId != cashShopItem.itemId)
                        {
                            continue;
                        }
                        if (item.price < cashShopItem.price)
                        {
                            cashShopItemP = item;
                            break;
                        }
                        add = false;
                        break;
                    }
                    if (cashShopItemP != null)
                    {
                        cashShopItems[category].Remove(cashShopItemP);
                    }
                    if (add)
                    {
                        cashShopItems[category].Add(cashShopItem);
                    }
                }
            }, true);

            // Writes the same map id value as the auction shop entry. The canvas is created only
            // if none exists by that name, and unlike the auction canvas, no S2T pass is run on
            // it.
            GlobalCache.MapId = -3;
            if (null == GameObject.Find("CashShopCanvas"))
            {
                GameObject ui = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/CashShop/CashShopCanvas" + (GyUtils.isTw ? "_tw" : "") + ".prefab"));
                ui.name = "CashShopCanvas";
                ui.AddComponent<CashShopCanvas>();
            }

            MapLoader.Instance.PlayBGM("BgmUI/ShopBgm", () => { GyUtils.Instance.FadeOut(); });

            // All mobs and dropped items in the scene are destroyed before the request below is
            // sent.
            foreach (var mob in UnityEngine.Object.FindObjectsOfType<PeltaRen.Mob>())
            {
                UnityEngine.Object.Destroy(mob.gameObject);
            }

            foreach (var dropItem in UnityEngine.Object.FindObjectsOfType<DropDataBean>())
            {
                UnityEngine.Object.Destroy(dropItem.gameObject);
            }

            // Asks for the bought-items list, whose reply is handled by
            // CashShopReloadBoughtInventory.
            DataOutputStream outStream = new DataOutputStream();
            outStream.WriteShort(ChannelCommandConstants.CASH_SHOP_RELOAD_BOUGHT_INVENTORY);
            outStream.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(outStream.ToByteArray());
        }

        public static void ExitCashShop(DataInputStream dis)
        {
            UnityEngine.Object.Destroy(GameObject.Find("/CashShopCanvas"));
        }

        public static void CashShopItemBuySuccess(DataInputStream dis)
        {
            // The flag picks which balance follows. True means a voucher point value that updates
            // only the canvas label; false means a cash point value saved to the UI and the
            // player. The reload request goes out before either value is read.
            bool inventory = dis.ReadBool();
            GyUtils.Instance.PlayResourceAudio("UI/BuyShopItem");

            {
                DataOutputStream outStream = new DataOutputStream();
                outStream.WriteShort(ChannelCommandConstants.CASH_SHOP_RELOAD_BOUGHT_INVENTORY);
                outStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(outStream.ToByteArray());
            }

            if (inventory)
            {
                int voucherPoint = dis.ReadInt();
                CashShopReloadVoucherPoint(voucherPoint);
                return; // 换购
            }

            int cashPoint = dis.ReadInt();
            GyUtils.UpdateCashShopOrAuctionShopCashPoint(cashPoint);

            // Without player data, the UI already shows the new cash points but the stored value
            // is not updated.
            CharacterBean cb = GyUtils.Instance.FindMyPlayerData();
            if (null == cb)
            {
                return;
            }

            CharacterBeanEx hotFixDataEx = cb.hotFixEx as CharacterBeanEx;
            hotFixDataEx.cashPoint = cashPoint;
        }

        public static void CashShopReloadBoughtInventory(DataInputStream dis)
        {
            // Each record holds a uid (UTF), an item id and a quantity. Records are buffered as
            // JSONObjects before the canvas check, so the stream is read fully even when the shop
            // is closed.
            List<JSONObject> items = new List<JSONObject>();

            short size = dis.ReadShort();
            for (int i = 0; i < size; i++)
            {
                string itemUid = dis.ReadUTF();
                int itemId = dis.ReadInt();
                int quantity = dis.ReadInt();

                JSONObject item = new JSONObject();
                item.AddField("itemUid", itemUid);
                item.AddField("itemId", itemId);
                item.AddField("quantity", quantity);
                items.Add(item);
            }

            GameObject ui = GameObject.Find("/CashShopCanvas");
            if (null == ui)
            {
                return;
            }

            Transform boughtItemsNode = ui.transform.Find("Panel/BoughtItems");
            // Old nodes are deleted first, so the panel lists only what the latest reply contains.
            GyUtils.Instance.DeleteAllChildren(boughtItemsNode, true);
            foreach (JSONObject item in items)
            {
                GameObject itemNode = GyUtils.Instance.LoadNodeNotImage(boughtItemsNode);
                CashShopBoughtItem cashShopBoughtItem = itemNode.AddComponent<CashShopBoughtItem>();
                cashShopBoughtItem.itemUid = (string)item["itemUid"];
                cashShopBoughtItem.itemId = (int)item["itemId"];
                cashShopBoughtItem.quantity = (int)item["quantity"];
            }
        }

        public static void CashShopBoughtItemMoveToInventory(DataInputStream dis)
        {
            // The inventory type byte selects which inventory tab is redrawn after the move.
            byte inventoryType = dis.ReadByte();

            CharacterBean cb = GyUtils.Instance.FindMyPlayerData();
            if (null == cb)
            {
                return;
            }

            GyUtils.Instance.PlayResourceAudio("UI/BuyShopItem");

            {
                DataOutputStream outStream = new DataOutputStream();
                outStream.WriteShort(ChannelCommandConstants.CASH_SHOP_RELOAD_BOUGHT_INVENTORY);
                outStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(outStream.ToByteArray());
            }

            ChangeCashShopItemsPanelContent.RefreshInventory(inventoryType);
            // Resets the remembered clicked uid and closes detail panels after the move.
            CashShopBoughtItem.prevClickItemUid = null;
            GyUtils.Instance.CloseAllDetailPanel();
        }

        public static void CashShopReloadVoucherPoint(DataInputStream dis)
        {
            CashShopReloadVoucherPoint(dis.ReadInt());
        }

        /// <summary>
        /// Writes voucher points to "Panel/VoucherPoint" with "N0" formatting and does nothing when
        /// the canvas is closed. It is shared by the public handler and the exchange branch of
        /// CashShopItemBuySuccess.
        /// </summary>
        private static void CashShopReloadVoucherPoint(int voucherPoint)
        {
            GameObject ui = GameObject.Find("/CashShopCanvas");
            if (null == ui)
            {
                return;
            }
            ui.transform.Find("Panel/VoucherPoint").GetComponent<Text>().text = voucherPoint.ToString("N0");
        }

        public static void CashShopCharge(DataInputStream dis)
        {
            int cashPoint = dis.ReadInt();
            CharacterBean cb = GyUtils.Instance.FindMyPlayerData();
            if (null == cb)
            {
                return;
            }

            // The new total is stored on the player first and then shown by
            // UpdateCashShopOrAuctionShopCashPoint.
            CharacterBeanEx hotFixDataEx = cb.hotFixEx as CharacterBeanEx;

            hotFixDataEx.cashPoint = cashPoint;
            GyUtils.UpdateCashShopOrAuctionShopCashPoint(cashPoint);
            GyUtils.Instance.AlertBlueOK("充值成功, 内测期间免费无限充值", null);
        }

        public static void CashShopRebate(DataInputStream dis)
        {
            // Packet: the new cash point total, then the voucher points gained, which appear only
            // in the alert.
            int cashPoint = dis.ReadInt();
            int voucherPoint = dis.ReadInt();

            CharacterBean cb = GyUtils.Instance.FindMyPlayerData();
            if (null == cb)
            {
                return;
            }

            (cb.hotFixEx as CharacterBeanEx).cashPoint = cashPoint;
            GyUtils.UpdateCashShopOrAuctionShopCashPoint(cashPoint);

            GyUtils.Instance.AlertBlueOK(GyUtils.S2T($"商品换购成功, 获得#g{voucherPoint}#k{(GyUtils.isTw ? "点数" : "点券")}"), null);

            {
                DataOutputStream outStream = new DataOutputStream();
                outStream.WriteShort(ChannelCommandConstants.CASH_SHOP_RELOAD_BOUGHT_INVENTORY);
                outStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(outStream.ToByteArray());
            }
        }

        public static void CashShopInventoryItemMoveToBought(DataInputStream dis)
        {
            byte inventoryType = dis.ReadByte();
            // The item with this uid is removed from local inventory before the reload request,
            // and the given inventory tab is redrawn afterwards.
            string itemUid = dis.ReadUTF();

            CharacterBean cb = GyUtils.Instance.FindMyPlayerData();
            if (null == cb)
            {
                return;
            }

            GyUtils.RemoveInventoryItem(cb, itemUid);

            GyUtils.Instance.PlayResourceAudio("UI/BuyShopItem");

            {
                DataOutputStream outStream = new DataOutputStream();
                outStream.WriteShort(ChannelCommandConstants.CASH_SHOP_RELOAD_BOUGHT_INVENTORY);
                outStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(outStream.ToByteArray());
            }

            ChangeCashShopItemsPanelContent.RefreshInventory(inventoryType);
            CashShopBoughtItem.prevClickItemUid = null;
            GyUtils.Instance.CloseAllDetailPanel();
        }
    }
}
