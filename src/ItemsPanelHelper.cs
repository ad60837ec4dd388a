/*
 * Two inventory buttons that send requests over the channel socket. The coin button asks for an
 * amount and sends a DROP_MESO request. The sort button locks itself for a while, empties the
 * local inventory lists, redraws the inventory and equipped panels, and then asks the server to
 * sort.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{

    class ItemsPanelBtCoin : BaseButton
    {
        public override void OnClick()
        {
            // The prompt text goes through GyUtils.S2T when isTw is set.
            GyUtils.Instance.AlertBlueInput(GyUtils.isTw?GyUtils.S2T("请输入枫币数量"): "请输入金币数量",
                (input) =>
                {
                    int count;
                    // TryParse also fails on values outside int range, which then get the "numbers
                    // only" alert; negative numbers pass.
                    if (int.TryParse(input, out count))
                    {
                        DataOutputStream outputStream = new DataOutputStream();
                        outputStream.WriteShort(ChannelCommandConstants.DROP_MESO);
                        outputStream.WriteInt(count);
                        outputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                        WebSocketChannelClient.Send(outputStream.ToByteArray());
                    }
                    else
                    {
                        GyUtils.Instance.AlertBlueOK(GyUtils.S2T("只能是数字"));
                    }
                });
        }
    }
    
    class SortOutInventoryItemBtn : BaseButton
    {
        public override void OnClick()
        {
            // The button stays locked for 5 delay units to stop repeated sort requests. The
            // callback checks for null because the button can be destroyed in the meantime.
            button.interactable = false;
            GyUtils.Instance.StartDelayExecute(() =>
            {
                if (null == button)
                    return;
                button.interactable = true;
            },5);
            var characterBean = GyUtils.Instance.FindMyPlayerData();
            if (null == characterBean)
            {
                return;
            }
            // All five local lists are emptied and the panels redrawn before the request is sent.
            characterBean.itemEquipList.Clear();
            characterBean.itemConsumeList.Clear();
            characterBean.itemInstallList.Clear();
            characterBean.itemEtcList.Clear();
            characterBean.itemCashList.Clear();
            GyUtils.Instance.RefreshInventoryPanel();
            GyUtils.Instance.UpdateCharacterEquippedPanel();
            DataOutputStream outputStream = new DataOutputStream();
            outputStream.WriteShort(ChannelCommandConstants.SORT_OUT_INVENTORY_ITEM);
            outputStream.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(outputStream.ToByteArray());
        }
    }
}
