/*
 * Cancels the auction listing selected in the selling list: it removes the item's highlight,
 * clears the selection, then sends the cancel command with the item's uid, item type id and server
 * time.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    class AuctionShopButtonCancelSell : BaseButton
    {
        public override void OnClick()
        {
            AuctionShopSellingItem item = AuctionShopSellingItem.selectedItem;
            // With nothing selected only an alert is shown and nothing is sent.
            if (null == item)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择一个要下架的物品"));
                return;
            }

            var activeObject = item.transform.Find("ItemActiveIcon");
            if (null != activeObject)
            {
                UnityEngine.GameObject.Destroy(activeObject.gameObject);
            }
            // The local item still holds the reference, so the packet below can read it after the
            // selection is cleared.
            AuctionShopSellingItem.selectedItem = null;

            DataOutputStream dataOut = new DataOutputStream();
            dataOut.WriteShort(ChannelCommandConstants.AUCTION_SHOP_CANCEL_SELL);

            dataOut.WriteUTF(item.item.GetUid());
            dataOut.WriteByte(GyUtils.Instance.GetItemTypeId(item.item.GetItemId()));
            dataOut.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dataOut.ToByteArray());
        }
    }
}
