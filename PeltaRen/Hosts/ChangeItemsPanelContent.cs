using UnityEngine;
using UnityEngine.EventSystems;

namespace PeltaRen
{
    /// <summary>One inventory tab (its name is the page: "Equip", "Consume", ...); hosts HotFix_Project.ChangeItemsPanelContent.</summary>
    public class ChangeItemsPanelContent : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>The open inventory tab.</summary>
        public static string CurrentPage = "Equip";

        public object hotFixEx;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.ChangeItemsPanelContent", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }

        public void OnPointerDown(PointerEventData eventData) => HotFix.Call(hotFixEx, "OnPointerDown", eventData);

        /// <summary>Redraws this tab's items.</summary>
        public void ChangeContent() => HotFix.Call(hotFixEx, "ChangeContent");
    }
}
