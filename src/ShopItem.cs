/*
 * Toggleable shop entry: a click flips the Detail image and adds or removes this RectTransform in
 * a static list that every ShopItem and the select-all button share.
 */
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;
using System.Collections.Generic;

namespace HotFix_Project
{
    public class ShopItem : BaseButton
    {
        /// <summary>
        /// Static, so the selection lives apart from any single panel; it holds one entry per
        /// selected item.
        /// </summary>
        public static readonly List<RectTransform> selectedItems = new List<RectTransform>();

        public override void OnClick()
        {
            RectTransform parentRectTransform = transform as RectTransform;

            if (selectedItems.Contains(parentRectTransform))
            {
                // 已经选中 -> 取消选中
                parentRectTransform.Find("Detail").GetComponent<Image>().enabled = false;
                selectedItems.Remove(parentRectTransform);
            }
            else
            {
                // 没有选中 -> 选中
                parentRectTransform.Find("Detail").GetComponent<Image>().enabled = true;
                selectedItems.Add(parentRectTransform);
            }
        }
    }
}
