using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeltaRen
{
    /// <summary>
    /// The tooltip that ShowItemDetail and ShowEquipDetail open on pointer enter and close on pointer exit: one panel
    /// "ItemDetailPanel" on UICanvas at the icon, Middle/Right/Text holding the item name (hot-fix GyUtils.GetItemNameById),
    /// marked with the hot-fix ItemDetailPanel (showItemDetail = the icon's hot-fix ShowItemDetail, null for an equip).
    /// </summary>
    internal static class ItemDetailTooltip
    {
        public static GameObject Open(Component icon, int itemId, object showItemDetail)
        {
            Close();
            GameObject canvas = GameObject.Find("UICanvas");
            if (null == canvas)
            {
                return null;
            }
            GameObject panel = new GameObject("ItemDetailPanel");
            panel.transform.SetParent(canvas.transform, false);
            panel.transform.position = icon.transform.position;
            GameObject text = new GameObject("Text");
            text.transform.SetParent(new GameObject("Right").transform, false);
            text.transform.parent.SetParent(new GameObject("Middle").transform, false);
            text.transform.parent.parent.SetParent(panel.transform, false);
            Text label = text.AddComponent<Text>();
            Type marker = HotFix.GetType("HotFix_Project.ItemDetailPanel");
            marker.GetField("showItemDetail").SetValue(panel.AddComponent(marker), showItemDetail);
            HotFix.Call(HotFix.CallStatic("HotFix_Project.GyUtils", "get_Instance"), "GetItemNameById", itemId,
                (Action<string>)(name => { if (null != label) label.text = name + label.text; }));
            return ShowItemDetail.itemDetailPanel = panel;
        }

        public static void Close()
        {
            if (null != ShowItemDetail.itemDetailPanel)
            {
                UnityEngine.Object.Destroy(ShowItemDetail.itemDetailPanel);
            }
            ShowItemDetail.itemDetailPanel = null;
        }
    }
}
