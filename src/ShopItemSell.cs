/*
 * Sells the selected inventory rows after confirmation, and holds the helpers that recharge also
 * uses. SelectedItemUids resolves each row in ShopItem.selectedItems to its inventory item and
 * filters it. Send writes a command, the uid count, the uids and the server time to the WebSocket
 * channel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using PeltaRen;

namespace HotFix_Project
{
    /// <summary>
    /// 出售右边选中的背包物品 (替换 PeltaRen.ShopItemSell), 整组出售, 回复 77
    /// </summary>
    public class ShopItemSell : BaseButton
    {
        public override void OnClick()
        {
            // Every item that resolves is accepted, so an empty list means nothing was selected or
            // no selected row maps to an item.
            List<string> itemUids = SelectedItemUids(item => true);
            if (0 == itemUids.Count)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择要出售的物品"));
                return;
            }

            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("真要出售吗?"), delegate (PointerEventData yes)
            {
                // The list built at click time is captured and sent on confirmation.
                Send(ChannelCommandConstants.SHOP_ITEM_SELL, itemUids);
            });
        }

        /// <summary>
        /// 右边选中的背包行里合乎 filter 的物品的 uid
        /// </summary>
        public static List<string> SelectedItemUids(System.Predicate<IItem> filter)
        {
            List<string> itemUids = new List<string>();
            foreach (RectTransform selectedItem in ShopItem.selectedItems)
            {
                IItem item = GetInventoryItem(selectedItem);
                if (null != item && filter(item))
                {
                    itemUids.Add(item.GetUid());
                }
            }
            return itemUids;
        }

        /// <summary>
        /// 右边背包行对应的物品
        /// </summary>
        private static IItem GetInventoryItem(Transform shopItem)
        {
            // The equipment component is checked first, so a row carrying both components resolves
            // as equipment.
            PeltaRen.ShowEquipDetail showEquipDetail = shopItem.GetComponentInChildren<PeltaRen.ShowEquipDetail>();
            if (null != showEquipDetail)
            {
                return GyUtils.Instance.GetInventoryItem(showEquipDetail.equipId, showEquipDetail.position);
            }
            PeltaRen.ShowItemDetail showItemDetail = shopItem.GetComponentInChildren<PeltaRen.ShowItemDetail>();
            if (null == showItemDetail)
            {
                // Rows with neither component give null and are dropped by SelectedItemUids.
                return null;
            }
            return GyUtils.Instance.GetInventoryItem(showItemDetail.itemId, showItemDetail.position);
        }

        // →76 出售 / →120 充值: short n, n × UTF itemUid, long time
        public static void Send(short cmd, List<string> itemUids)
        {
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(cmd);
            // The count comes first so the reader knows how many strings follow; two uids give
            // short 2, two UTF strings, then the long time.
            dos.WriteShort(itemUids.Count);
            foreach (string itemUid in itemUids)
            {
                dos.WriteUTF(itemUid);
            }
            dos.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }
    }
}
