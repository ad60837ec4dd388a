/*
 * Select-all toggle for the shop's right list. If the shared ShopItem selection count equals the
 * number of rows, every row is deselected. Otherwise every row's Detail image is shown and all
 * rows become selected.
 */
using UnityEngine;
using UnityEngine.UI;
using Tooltip = PeltaRen.Tooltip;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    public class ShopRightAllSelectBtn : BaseButton
    {
        public GameObject shopPanel;

        public override void OnClick()
        {
            RectTransform rightContent = shopPanel.transform.Find("Right/ScrollView").GetComponent<ScrollRect>().content;

            var selectedItems = ShopItem.selectedItems;
            // Only counts are compared, so three rows and three selected entries means deselect
            // all.
            if (selectedItems.Count == rightContent.childCount)
            {
                // 全部选中变为全部不选
                selectedItems.Clear();
                for (int i = 0, length = rightContent.childCount; i < length; i++)
                {
                    RectTransform childRectTrans = rightContent.GetChild(i) as RectTransform;
                    childRectTrans.Find("Detail").GetComponent<Image>().enabled = false;
                }
            }
            else
            {
                // 非全部选中变为全部选中
                selectedItems.Clear();
                // Clearing first keeps the list free of duplicates when some rows were already
                // selected.
                for (int i = 0, length = rightContent.childCount; i < length; i++)
                {
                    RectTransform childRectTrans = rightContent.GetChild(i) as RectTransform;
                    childRectTrans.Find("Detail").GetComponent<Image>().enabled = true;
                    selectedItems.Add(childRectTrans);
                }
            }
        }
    }
}
