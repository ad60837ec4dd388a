/*
 * Pressing this control redraws the channel list highlights through ChannelChangeItem.ReloadAll.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    public class GameMenuBtChannel : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            ChannelChangeItem.ReloadAll();
        }
    }
}
