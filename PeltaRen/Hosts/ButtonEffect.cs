using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeltaRen
{
    /// <summary>
    /// The sprite-swap button: its GameObject name carries the state (normal/mouseOver/pressed/disabled).
    /// Hosts HotFix_Project.ButtonEffectEx, which swaps the sprite and fires PointerDownAction.
    /// </summary>
    public class ButtonEffect : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public Action<PointerEventData> PointerDownAction;
        public object hotFixEx;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.ButtonEffectEx", this);
        }

        public void OnPointerDown(PointerEventData eventData) => HotFix.Call(hotFixEx, "OnPointerDown", eventData);

        public void OnPointerUp(PointerEventData eventData) => HotFix.Call(hotFixEx, "OnPointerUp", eventData);

        public void OnPointerEnter(PointerEventData eventData) => HotFix.Call(hotFixEx, "OnPointerEnter", eventData);

        public void OnPointerExit(PointerEventData eventData) => HotFix.Call(hotFixEx, "OnPointerExit", eventData);

        /// <summary>Shows the disabled state until ResetClick.</summary>
        public void NotAllowClick() => HotFix.Call(hotFixEx, "NotAllowClick");


        public void ResetClick() => HotFix.Call(hotFixEx, "ResetClick");
    }
}
