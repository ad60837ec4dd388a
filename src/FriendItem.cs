/*
 * Drives one row of the friend list. The static preClick field keeps a single selection across
 * every row, and the friend buttons read it. Awake caches the RectTransform that Start and
 * ReloadChannelId use, so both need Awake to have run first. Start fills the name and calls
 * ReloadChannelId, which fades the row's texts when the friend sits on another channel.
 * OnPointerDown moves the highlight from the previous row to this one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class FriendItem : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Shared by all FriendItem rows and null until the first press, so every reader checks it
        /// for null.
        /// </summary>
        public static FriendItem preClick = null;

        public string characterUid = null;
        public string characterName = null;
        /// <summary>
        /// Zero or below means no channel label and full opacity. Above zero, the value is compared
        /// with the client's channel after subtracting one.
        /// </summary>
        public sbyte channelId = 0;

        private RectTransform rt = null;
        private Image selectedBackground = null;

        private void Awake()
        {
            rt = this.transform as RectTransform;
        }

        // Use this for initialization
        private void Start()
        {
            // Children are found by exact name, so renaming a child in the row prefab breaks this
            // lookup.
            selectedBackground = rt.Find("SelectedBackground").GetComponent<Image>();
            rt.Find("PlayerName").GetComponent<Text>().text = characterName;
            ReloadChannelId();
        }

        public void ReloadChannelId()
        {
            if (channelId > 0)
            {
                rt.Find("ChannelId").GetComponent<Text>().text = GyUtils.S2T(string.Format("频道-{0}", channelId));

                // The item's channel is one above the client's. An item with 3 matches client
                // channel 2 and stays at full alpha; any other client channel halves every text to
                // alpha 0.5.
                if (WebSocketChannelClient.channelId != channelId - 1)
                {
                    foreach (Text t in rt.GetComponentsInChildren<Text>())
                    {
                        Color c = t.color;
                        c.a = 0.5f;
                        t.color = c;
                    }
                }
                else
                {
                    foreach (Text t in rt.GetComponentsInChildren<Text>())
                    {
                        Color c = t.color;
                        c.a = 1.0f;
                        t.color = c;
                    }
                }
            }
            else
            {
                rt.Find("ChannelId").GetComponent<Text>().text = "";
                foreach (Text t in rt.GetComponentsInChildren<Text>())
                {
                    Color c = t.color;
                    c.a = 1.0f;
                    t.color = c;
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // A second press on the row that is already selected changes nothing.
            if (preClick == this)
            {
                return;
            }

            // Clears the old row's highlight first, so only one row shows it at a time.
            if (null != preClick)
            {
                Color ic = preClick.selectedBackground.color;
                ic.a = 0.0f;
                preClick.selectedBackground.color = ic;
            }

            Color c = selectedBackground.color;
            // An alpha of about 0.39 shows the highlight as a translucent band.
            c.a = 0.39215686274509803921568627450980f;
            selectedBackground.color = c;
            preClick = this;
        }
    }
}
