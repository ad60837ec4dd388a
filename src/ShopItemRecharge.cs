/*
 * Recharges the selected inventory rows whose item is a dart or bullet, reusing ShopItemSell's
 * selection and packet code. Other selected items are silently left out.
 */
using System.Collections.Generic;
using PeltaRen;

namespace HotFix_Project
{
    /// <summary>
    /// 充值右边选中的飞镖和子弹 (替换 PeltaRen.ShopItemRecharge), 回复 121
    /// </summary>
    public class ShopItemRecharge : BaseButton
    {
        public override void OnClick()
        {
            // Rows that cannot be resolved to an inventory item never reach this filter.
            List<string> itemUids = ShopItemSell.SelectedItemUids(item => GyUtils.IsDart(item.GetItemId()) || GyUtils.IsBullet(item.GetItemId()));
            if (0 == itemUids.Count)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择要充值的飞镖或子弹"));
                return;
            }
            ShopItemSell.Send(ChannelCommandConstants.SHOP_ITEM_RECHARGE, itemUids);
        }
    }
}
