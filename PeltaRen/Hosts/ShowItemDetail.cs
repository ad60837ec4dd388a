using UnityEngine;
using UnityEngine.EventSystems;

namespace PeltaRen
{
    /// <summary>
    /// The tooltip of an item icon. Creates HotFix_Project.ShowItemDetail when it is made (so callers can fill it right after
    /// AddComponent) and hands it Start and the pointer events; without that type hotFixEx stays null.
    /// Pointer enter opens the tooltip (ItemDetailTooltip; for a pet it also asks the server for the pet's skills), exit closes it.
    /// </summary>
    public class ShowItemDetail : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>The open item tooltip panel, if any.</summary>
        public static GameObject itemDetailPanel;

        public object hotFixEx;
        public int itemId;
        public short position;

        // made with the component, as Unity constructs it on AddComponent: the callers fill it right after AddComponent,
        // also under a closed window, where Awake does not run yet
        public ShowItemDetail()
        {
            hotFixEx = HotFix.New("HotFix_Project.ShowItemDetail", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }

        public void OnPointerDown(PointerEventData eventData) => HotFix.Call(hotFixEx, "OnPointerDown", eventData);

        public void OnPointerEnter(PointerEventData eventData)
        {
            HotFix.Call(hotFixEx, "OnPointerEnter", eventData);
            ItemDetailTooltip.Open(this, itemId, hotFixEx);
            if (5000000 <= itemId && itemId <= 5000999 && null != hotFixEx)
            {
                // →254 GET_ALL_PET_SKILL_FOR_SHOW_ITEM_DETAIL: UTF itemUid; ←254 adds the pet's skills to the panel
                var dos = new DataOutputStream();
                dos.WriteShort(254);
                dos.WriteUTF((string)hotFixEx.GetType().GetField("itemUid").GetValue(hotFixEx) ?? "");
                HotFix.CallStatic("HotFix_Project.WebSocketChannelClient", "Send", dos);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HotFix.Call(hotFixEx, "OnPointerExit", eventData);
            ItemDetailTooltip.Close();
        }
    }
}
