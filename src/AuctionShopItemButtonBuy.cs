/*
 * Handles the buy button on one listing. It shows a confirmation with the item, its formatted
 * price and a currency label chosen by payType (0 or any other value). Only on confirm does it
 * send a buy request, which carries just itemUid and the open time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PeltaRen;
namespace HotFix_Project
{
    class AuctionShopItemButtonBuy : BaseButton
    {
        public string itemUid;
        public int itemId;
        public int price;
        public sbyte payType;
        public override void OnClick()
        {
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T(string.Format("#g#t{0}# {1}{2}#k\n确定购买?", itemId, price.ToString("N0"), GyUtils.isTw ? (payType == 0 ? "枫币" : "点数" ): (payType == 0 ? "金币" : "点券") )), (PointerEventData yes) => 
            {
                var outputStream = new DataOutputStream();
                outputStream.WriteShort(ChannelCommandConstants.AUCTION_SHOP_ITEM_BUY);
                outputStream.WriteUTF(this.itemUid);
                outputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(outputStream.ToByteArray());

            }, null);
        }
    }
}
