/*
 * Forwards a shop tab's Start and presses by name to a hot-fix object built in Awake. Through
 * HotFix, a missing type makes hotFixEx null, and every later Call then returns at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeltaRen
{
    /// <summary>One sell-side tab of the NPC shop; hosts HotFix_Project.ChangeShopItemsPanelContent.</summary>
    public class ChangeShopItemsPanelContent : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>The open shop tab.</summary>
        public static string CurrentPage = "Equip";

        public object hotFixEx;
        public GameObject scrollView;
        public RectTransform content;
        public CharacterBean characterBean;

        /// <summary>
        /// Runs before Start, so the object exists by the time Start is forwarded.
        /// </summary>
        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.ChangeShopItemsPanelContent", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }

        public void OnPointerDown(PointerEventData eventData) => HotFix.Call(hotFixEx, "OnPointerDown", eventData);
    }
}
