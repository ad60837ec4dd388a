using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeltaRen
{
    /// <summary>A row of the shop and trunk lists; a press selects it (its "Detail" image lights up).</summary>
    public class ShopItem : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>The selected row; null = none.</summary>
        public static RectTransform SelectedItem;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (SelectedItem != null) SetHighlight(SelectedItem, false);
            SelectedItem = transform as RectTransform;
            SetHighlight(SelectedItem, true);
        }

        static void SetHighlight(Transform row, bool on)
        {
            Transform detail = row.Find("Detail");
            Image image = detail != null ? detail.GetComponent<Image>() : null;
            if (image != null) image.enabled = on;
        }
    }
}
