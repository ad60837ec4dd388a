/*
 * Tab headers of a list window, named Friend or Guild, switch between sibling lists named after
 * the tab plus List. The static selectedTab holds the tab whose Selected child was active at
 * Start. Pressing another tab asks the server for a refresh, swaps the Selected and Normal
 * children of both tabs, hides the old list, shows the new one and records itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using PeltaRen;


namespace HotFix_Project
{
    /**
     * 对话看板
     */
    class UserListTab : MonoBehaviour, IPointerDownHandler
    {
        static public UserListTab selectedTab;

        /// <summary>
        /// Every enable asks the server for fresh data for this tab; tabs with any other name send
        /// nothing.
        /// </summary>
        void OnEnable()
        {
            Reload();
        }

        void Start()
        {
            if (transform.Find("Selected").gameObject.activeSelf)
            {
                selectedTab = this;
            }
        }

        void Reload()
        {
            if ("Friend" == name)
            {
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.FRIEND_LIST_REFRESH);
                dos.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos.ToByteArray());
            }
            else if ("Guild" == name)
            {
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.GUILD_RELOAD);
                dos.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos.ToByteArray());
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Needs selectedTab to have been set by some tab's Start; pressing the active tab does
            // nothing.
            if (this == selectedTab)
            {
                return; //自己是已选状态，忽略操作
            }
            Reload();

            GyUtils.Instance.PlayResourceAudio("UI/Tab");
            selectedTab.transform.Find("Selected").gameObject.SetActive(false);
            selectedTab.transform.Find("Normal").gameObject.SetActive(true);
            transform.Find("Selected").gameObject.SetActive(true);
            transform.Find("Normal").gameObject.SetActive(false);
            // Lists are found two levels up by name: the Guild tab toggles GuildList.
            transform.parent.parent.Find(selectedTab.name + "List").gameObject.SetActive(false);
            transform.parent.parent.Find(name + "List").gameObject.SetActive(true);
            selectedTab = this;
        }

    }
}
