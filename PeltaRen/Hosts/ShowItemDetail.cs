using UnityEngine;
using UnityEngine.EventSystems;

namespace PeltaRen
{
    /// <summary>
    /// The tooltip of an item icon. Creates HotFix_Project.ShowItemDetail in Awake (so callers can fill it right after
    /// AddComponent) and hands it Start and the pointer events; without that type hotFixEx stays null.
    /// </summary>
    public class ShowItemDetail : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>The open item tooltip panel, if any.</summary>
        public static GameObject itemDetailPanel;

        public object hotFixEx;
        public int itemId;
        public short position;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.ShowItemDetail", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }

        public void OnPointerDown(PointerEventData eventData) => HotFix.Call(hotFixEx, "OnPointerDown", eventData);

        public void OnPointerEnter(PointerEventData eventData) => HotFix.Call(hotFixEx, "OnPointerEnter", eventData);

        public void OnPointerExit(PointerEventData eventData) => HotFix.Call(hotFixEx, "OnPointerExit", eventData);
    }
}
