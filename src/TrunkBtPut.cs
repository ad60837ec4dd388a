/*
 * Stores the selected inventory item in the trunk after a fee confirmation. The selection must
 * come from the right-hand list that TrunkTab fills. Its uid and type id come from ShowEquipDetail
 * for equipment, or from the hot-fix ShowItemDetail extension for other items. Both are sent with
 * TRUNK_PUT and the server open time.
 */
using BestHTTP.WebSocket;
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class TrunkBtPut : BaseButton
    {
        public override void OnClick()
        {
            string itemUid;
            byte itemTypeId;
            RectTransform selectedItem = PeltaRen.ShopItem.SelectedItem;
            if (null == selectedItem)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择要保管的物品"));
                return;
            }
            // 左邊
            if ("Right" != selectedItem.parent.parent.parent.parent.name)
            {
                // A row whose ancestor four levels up is not named Right is rejected. TrunkPanel
                // builds the rows of its left list under Left, so those rows fail this check.
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择要保管的物品"));
                return;
            }
            // Equipment rows carry ShowEquipDetail. Consume, install and etc rows carry
            // ShowItemDetail, whose hotFixEx was given its itemUid by TrunkTab.ChangeContent.
            PeltaRen.ShowEquipDetail showEquipDetail1 = selectedItem.GetComponentInChildren<PeltaRen.ShowEquipDetail>();
            if (null != showEquipDetail1)
            {
                itemUid = showEquipDetail1.itemEquipBean.uid;
                itemTypeId = GyUtils.Instance.GetItemTypeId(showEquipDetail1.itemEquipBean.equipId);
            }
            else
            {
                PeltaRen.ShowItemDetail showItemDetail2 = selectedItem.GetComponentInChildren<PeltaRen.ShowItemDetail>();
                ShowItemDetail hotFixEx = showItemDetail2.hotFixEx as ShowItemDetail;
                itemUid = hotFixEx.itemUid;
                itemTypeId = GyUtils.Instance.GetItemTypeId(showItemDetail2.itemId);
            }
            // The fee prompt picks one of two fixed texts by GyUtils.isTw instead of converting a
            // single text through S2T.
            string tipText = GyUtils.isTw ? "保管一次需要#r100#k楓幣\n確定保管嗎?" : "保管一次需要#r100#k金币\n真要保管吗?";
            GyUtils.Instance.AlertBlueConfirm(tipText, delegate (PointerEventData yes)
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.TRUNK_PUT);
                dataOutputStream.WriteUTF(itemUid);
                // A type id above 127 wraps when cast to sbyte, so for example 200 is written as
                // -56.
                dataOutputStream.WriteSByte((sbyte)itemTypeId);
                dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }
}
