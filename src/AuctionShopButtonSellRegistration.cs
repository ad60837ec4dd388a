/*
 * Opens a sell panel for the inventory item selected in the auction shop, replacing any panel
 * already under the same parent, and hands the selection to the new panel's AuctionShopSellPanel
 * component.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class AuctionShopButtonSellRegistration : BaseButton
    {
        public override void OnClick()
        {
            // With no selection only an alert is shown.
            if (null == AuctionShopInventoryItem.SelectedItem)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择一个要卖出的物品"));
                return;
            }

            var sellPanel = transform.parent.Find("SellPanel");
            if (null != sellPanel)
            {
                // DestroyImmediate removes the old panel now rather than at frame end, so it is
                // gone before the new one is created.
                GameObject.DestroyImmediate(sellPanel.gameObject);
            }

            GyUtils.Instance
                .InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/AuctionShop/SellPanel.prefab"), transform.parent)
                .AddComponent<AuctionShopSellPanel>().selectedItem = AuctionShopInventoryItem.SelectedItem;
        }
    }
}
