/*
 * Fills the sell dialog for the item in selectedItem when it starts. It shows a double-size icon
 * with its detail view and the quantity, and puts focus on the price field. It adds cancel and
 * registration handlers, giving the registration handler the same item.
 */
using UnityEngine;
using PeltaRen;
using UnityEngine.UI;

namespace HotFix_Project
{
    class AuctionShopSellPanel : MonoBehaviour
    {
        public AuctionShopInventoryItem selectedItem;
        /// <summary>
        /// selectedItem must be assigned before Start runs, otherwise reading .item throws.
        /// </summary>
        void Start()
        {
            var rt = this.transform as RectTransform;
            var item = selectedItem.item;
            var icon = rt.Find("Icon").GetComponent<Image>();
            icon.transform.localScale = Vector3.one * 2;
            GyUtils.ShowIcon(icon.gameObject, item.GetItemId(), 1, true);
            GyUtils.ShowEquipOrItemDetail(icon.gameObject, item);
            rt.Find("Count").GetComponent<Text>().text = item.GetQuantity().ToString();
            var price = rt.Find("Price").GetComponent<InputField>();
            price.ActivateInputField();
            rt.Find("BtCancel").gameObject.AddComponent<AuctionShopSellPanelButtonCanel>();
            rt.Find("BtRegistration").gameObject.AddComponent<AuctionShopSellPanelButtonRegistration>().item = item;

            if (GyUtils.isTw)
            {
                rt.Find("Background").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/ITC/Sell.backgrnd1");
            }
        }
    }
}
