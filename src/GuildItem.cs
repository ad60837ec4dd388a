/*
 * Drives one row of the guild member list. The static preClick field keeps a single selected row,
 * and the guild action buttons read it. Awake caches the RectTransform; Start fills name, level,
 * job, position text and leader icon, then calls ReloadChannelId to fade rows on another channel.
 * OnPointerDown moves the translucent highlight from the previous row to this one. This selection
 * is separate from FriendItem's.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class GuildItem : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Holds the last pressed guild row and is null until the first press, so every action
        /// button checks it.
        /// </summary>
        public static GuildItem preClick = null;

        public string characterUid = null;
        public string characterName = null;
        public short characterLevel = 0;
        public int characterJobId = 0;
        /// <summary>
        /// 1 and 2 get their own titles below, and any other value is shown as an ordinary member.
        /// </summary>
        public int guildPosition = 0;
        /// <summary>
        /// Zero or below keeps the row at full opacity. Above zero, the value is compared with the
        /// client's channel minus one.
        /// </summary>
        public sbyte channelId = 0;

        private RectTransform rt = null;
        private Image selectedBackground = null;
        private Image leaderIcon = null;

        private void Awake()
        {
            rt = this.transform as RectTransform;
        }

        // Use this for initialization
        private void Start()
        {
            // Each child is looked up by exact name, so the row prefab must contain all of them.
            selectedBackground = rt.Find("SelectedBackground").GetComponent<Image>();
            leaderIcon = rt.Find("LeaderIcon").GetComponent<Image>();
            rt.Find("PlayerName").GetComponent<Text>().text = characterName;
            rt.Find("Level").GetComponent<Text>().text = characterLevel.ToString();
            rt.Find("JobName").GetComponent<Text>().text = GyUtils.GetCharacterJobName(characterJobId);

            // isTw picks one of two wordings for positions 1 and 2, and only the first of them
            // goes through S2T.
            switch(guildPosition)
            {
                case 1:
                    rt.Find("GuildPosition").GetComponent<Text>().text = GyUtils.isTw ? GyUtils.S2T("会长") : "族长";
                    break;
                case 2:
                    rt.Find("GuildPosition").GetComponent<Text>().text = GyUtils.isTw ? GyUtils.S2T("副会长") : "副族长";
                    break;
                default:
                    rt.Find("GuildPosition").GetComponent<Text>().text = GyUtils.S2T("成员");
                    break;
            }

            // Only raises the icon's alpha for position 1. This method never lowers it.
            if (1 == guildPosition)
            {
                Color c3 = leaderIcon.color;
                c3.a = 1.0f;
                leaderIcon.color = c3;
            }
            
            // Runs last so the channel fade applies to every text set above, including the
            // position label.
            ReloadChannelId();
        }

        public void ReloadChannelId()
        {
            if(channelId > 0)
            {
                // The item's channel is one above the client's. An item with 2 stays opaque only
                // while the client is on channel 1, and otherwise all texts drop to alpha 0.5.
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
            // A repeated press on the selected row does nothing.
            if (preClick == this)
            {
                return;
            }

            // The previous row's highlight goes fully transparent before this row takes it.
            if (null != preClick)
            {
                Color ic = preClick.selectedBackground.color;
                ic.a = 0.0f;
                preClick.selectedBackground.color = ic;
            }

            Color c = selectedBackground.color;
            // An alpha of about 0.39 makes the highlight visible but translucent.
            c.a = 0.39215686274509803921568627450980f;
            selectedBackground.color = c;
            preClick = this;
        }
    }
}
