/*
 * Closes the sell dialog by destroying the button's parent, so the button must stay a direct child
 * of the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PeltaRen;
namespace HotFix_Project
{
    using System;

    class AuctionShopSellPanelButtonCanel : BaseButton
    {
        public override void OnClick()
        {
            UnityEngine.Object.Destroy(this.transform.parent.gameObject);
        }
    }
}
