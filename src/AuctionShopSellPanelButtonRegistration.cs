/*
 * Sends a sell listing for item. It reads price and currency from sibling controls and rejects a
 * price that is not positive with an alert. It then sends the name, type, inventory position,
 * price and pay type, and closes the dialog without waiting for a reply.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PeltaRen;
namespace HotFix_Project
{
    class AuctionShopSellPanelButtonRegistration : BaseButton
    {
        public IItem item;
        protected override void Start()
        {
            base.Start();
            if (GyUtils.isTw)
            {
                GyUtils.ChangeButtonImage_tw(this.button, "Buy.Item.BtRegistration.normal.0", "UI_tw/ITC/");
                // The first two dropdown options are relabelled and the caption is reset to option
                // 0. This keeps the caption that OnClick compares in line with the label that maps
                // to pay type 0; any other caption gives 1.
                var dp = this.transform.parent.GetComponentInChildren<Dropdown>(true);
                dp.options[0].text = "枫币";
                dp.options[1].text = "点数";
                dp.GetComponentInChildren<Text>().text = dp.options[0].text;
                GyUtils.S2T((Transform)(this.transform.parent));
            }
        }

        public override void OnClick()
        {
            Transform select = this.transform.parent;
            int price;
            // A failed parse falls back to 0 and gets the same alert as a zero price. For example,
            // "1,000" fails because default int.TryParse styles accept no group separators.
            if (!int.TryParse(select.Find("Price").GetComponent<InputField>().text.Trim(), out price))
            {
                price = 0;
            }
            string type = select.Find("Dropdown").GetComponent<Dropdown>().captionText.text;
            sbyte payType = GyUtils.S2T(GyUtils.isTw ? "枫币" : "金币") == type ? (sbyte)0 : (sbyte)1;
            if(price <= 0)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("价格必须大于0"), null);
                return;
            }
            var itemName = "?";
            // The name written is whatever itemName holds when the packet is built: the looked-up
            // name if this callback has already run, otherwise "?".
            GyUtils.Instance.GetItemNameById(item.GetItemId(), n => { itemName = n; });
            var outputStream = new DataOutputStream();
            outputStream.WriteShort(ChannelCommandConstants.AUCTION_SHOP_SELL_REGISTRATION);
            outputStream.WriteUTF(itemName);
            outputStream.WriteByte(GyUtils.Instance.GetItemTypeId(item.GetItemId()));
            outputStream.WriteShort(item.GetPosition());
            outputStream.WriteInt(price);
            outputStream.WriteSByte(payType);
            outputStream.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(outputStream.ToByteArray());
            UnityEngine.Object.Destroy(this.transform.parent.gameObject);
        }
    }
}
