using UnityEngine;
using UnityEngine.EventSystems;

namespace PeltaRen
{
    /// <summary>
    /// The tooltip of an equip icon. Creates HotFix_Project.ShowEquipDetail when it is made (so callers can fill it right after
    /// AddComponent) and hands it Start and the pointer events; without that type hotFixEx stays null.
    /// Pointer enter opens the tooltip (ItemDetailTooltip), exit closes it.
    /// </summary>
    public class ShowEquipDetail : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public object hotFixEx;
        public int equipId;
        public short position;
        /// <summary>The full bean when there is one; it takes precedence over equipId.</summary>
        public ItemEquipBean itemEquipBean;
        /// <summary>Show the Wz base stats (shop, mob book, text links).</summary>
        public bool isShowOriginalXmlData;

        // made with the component, as Unity constructs it on AddComponent: the callers fill it right after AddComponent,
        // also under a closed window, where Awake does not run yet
        public ShowEquipDetail()
        {
            hotFixEx = HotFix.New("HotFix_Project.ShowEquipDetail", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }

        public void OnPointerDown(PointerEventData eventData) => HotFix.Call(hotFixEx, "OnPointerDown", eventData);

        public void OnPointerEnter(PointerEventData eventData)
        {
            HotFix.Call(hotFixEx, "OnPointerEnter", eventData);
            ItemDetailTooltip.Open(this, null != itemEquipBean ? itemEquipBean.equipId : equipId, null);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HotFix.Call(hotFixEx, "OnPointerExit", eventData);
            ItemDetailTooltip.Close();
        }
    }
}
