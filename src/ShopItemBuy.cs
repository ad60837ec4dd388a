/*
 * Buys the item selected in the left list and sends a SHOP_ITEM_BUY packet. Equipment is bought as
 * a single unit after confirmation. A row whose detail holds an item is bought back at that item's
 * full quantity. Any other row asks for a quantity, prefilled with 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using PeltaRen;

namespace HotFix_Project
{
    /// <summary>
    /// 购买左边选中的商品 (替换 PeltaRen.ShopItemBuy), 回复 75
    /// </summary>
    public class ShopItemBuy : BaseButton
    {
        public int npcId;

        public override void OnClick()
        {
            RectTransform selectedItem = PeltaRen.ShopItem.SelectedItem;
            // The selection must sit four levels below a node named Left; a selection from the
            // right-hand side gets the same prompt as no selection.
            if (null == selectedItem || "Left" != selectedItem.parent.parent.parent.parent.name)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择要购买的物品"));
                return;
            }

            PeltaRen.ShowEquipDetail showEquipDetail = selectedItem.GetComponentInChildren<PeltaRen.ShowEquipDetail>();
            if (null != showEquipDetail)
            {
                // The uid is copied into a local before the dialog, so the callback sends the
                // value from click time even if the selection changes.
                string equipUid = (showEquipDetail.hotFixEx as ShowEquipDetail).shopWillBuyItemUid;
                GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("真要购买吗?"), delegate (PointerEventData yes)
                {
                    Buy(equipUid, 1);
                });
                return;
            }

            // Non-equipment rows must carry a PeltaRen.ShowItemDetail whose hotFixEx is this
            // project's ShowItemDetail, since neither is null-checked.
            ShowItemDetail showItemDetail = selectedItem.GetComponentInChildren<PeltaRen.ShowItemDetail>().hotFixEx as ShowItemDetail;
            string itemUid = showItemDetail.shopWillBuyItemUid;
            if (null != showItemDetail.item) // 回购: 整组买回
            {
                short quantity = showItemDetail.item.GetQuantity();
                GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("真要购买吗?"), delegate (PointerEventData yes)
                {
                    Buy(itemUid, quantity);
                });
                return;
            }

            GyUtils.Instance.AlertBlueInput(GyUtils.S2T("请输入购买数量"), (input) =>
            {
                short count;
                // Accepts 1 to 32767; "0", "-3", "abc" and "40000" all show the numbers-only
                // alert.
                if (short.TryParse(input, out count) && count > 0)
                {
                    Buy(itemUid, count);
                }
                else
                {
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T("只能是数字"));
                }
            }, null, "1");
        }

        // →74: int npcId, UTF shopWillBuyItemUid, short count, long time
        private void Buy(string shopWillBuyItemUid, short count)
        {
            // Field order must match the reader: command, npcId, uid, count, then server time.
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.SHOP_ITEM_BUY);
            dos.WriteInt(npcId);
            dos.WriteUTF(shopWillBuyItemUid);
            dos.WriteShort(count);
            dos.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }
    }
}
