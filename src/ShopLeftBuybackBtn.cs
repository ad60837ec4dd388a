/*
 * Toggles the shop's left list between buyback and the normal item list, at most once per second.
 * Entering buyback relabels the button and sends a buyback request. Leaving relabels it and
 * rebuilds the rows from shopPanel.list.
 */
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;

namespace HotFix_Project
{
    public class ShopLeftBuybackBtn : BaseButton
    {
        public ShopPanel shopPanel;
        float nextClickTime;
        float timeInterval;

        void Awake()
        {
            timeInterval = 1;
        }

        public override void OnClick()
        {
            // nextClickTime starts at 0, so the first click passes; a click at 5.5 after one at
            // 5.0 is rejected and does not extend the wait.
            if (Time.time < nextClickTime)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请不要操作太快"), null);
                return;
            }
            nextClickTime = Time.time + timeInterval;

            Text txt = button.GetComponentInChildren<Text>();
            shopPanel.isBuybackPage = !shopPanel.isBuybackPage;
            if (shopPanel.isBuybackPage)
            {
                txt.text = GyUtils.S2T("全部");

                DataOutputStream outStream = new DataOutputStream();
                outStream.WriteShort(ChannelCommandConstants.SHOP_ITEM_BUYBACK);
                outStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(outStream);
            }
            else
            {
                txt.text = GyUtils.S2T("回购");

                shopPanel.ReloadShopItemList();
            }
        }
    }
}
