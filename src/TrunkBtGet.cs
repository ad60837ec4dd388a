/*
 * Withdraws the selected item from storage after confirmation. The selection has to sit under an
 * object named Left four levels up. Its uid and type id come from the equipment detail when there
 * is one, and otherwise from the item detail's hot-fix extension. The request carries the uid, the
 * type id as a signed byte and the server time value.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    class TrunkBtGet : BaseButton
    {
        public override void OnClick()
        {
            RectTransform rt = PeltaRen.ShopItem.SelectedItem;
            if (null == rt)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择要取出的物品"));
                return;
            }
            // A selection outside the Left branch gets the same alert as no selection.
            if ("Left" != rt.parent.parent.parent.parent.name)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择要取出的物品"));
                return;
            }
            // Both values are filled in before the confirm dialog, so the request uses the item
            // selected at click time.
            string itemUid;
            byte itemTypeId;
            PeltaRen.ShowEquipDetail showEquipDetail = rt.GetComponentInChildren<PeltaRen.ShowEquipDetail>();
            if (null != showEquipDetail)
            {
                itemUid = showEquipDetail.itemEquipBean.uid;
                itemTypeId = GyUtils.Instance.GetItemTypeId(showEquipDetail.itemEquipBean.equipId);
            }
            else
            {
                // With no equipment detail, the selection is treated as a plain item.
                PeltaRen.ShowItemDetail showItemDetail = rt.GetComponentInChildren<PeltaRen.ShowItemDetail>();
                ShowItemDetail hotShowItemDetail = showItemDetail.hotFixEx as ShowItemDetail;
                itemUid = hotShowItemDetail.itemUid;
                itemTypeId = GyUtils.Instance.GetItemTypeId(showItemDetail.itemId);
            }
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("真要取出吗?"), delegate (PointerEventData yes)
            {
                DataOutputStream os = new DataOutputStream();
                // 173仓库提取
                os.WriteShort(ChannelCommandConstants.TRUNK_GET);
                // uid
                os.WriteUTF(itemUid);
                // typeId
                os.WriteSByte((sbyte)itemTypeId);
                os.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(os.ToByteArray());
            });
        }
    }
}
