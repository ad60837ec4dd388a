/*
 * Marks which channel-list entry is the connected channel and which one the player has picked, and
 * tints each entry's "bg1" and "bg2" borders to show this. Two static fields hold the connected
 * entry and the picked entry, and every ChannelChangeItem shares them. Awake and Reload set both
 * fields to the entry whose ChannelInfo.channelId equals WebSocketChannelClient.channelId.
 * OnPointerDown moves only the picked one, and ReloadAll redraws the whole list.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class ChannelChangeItem : MonoBehaviour, IPointerDownHandler
    {
        public static ChannelChangeItem currentChannel;
        public static ChannelChangeItem selected;
        
        public ChannelInfo channelInfo;

        private void Awake()
        {
            // If a ChannelInfo is already assigned, the lookup, the highlight and the sprite load
            // below are all skipped.
            if (null != channelInfo)
            {
                return;
            }

            channelInfo = gameObject.GetComponent<ChannelInfo>();
            if (channelInfo.channelId == WebSocketChannelClient.channelId)
            {
                currentChannel = this;
                //父类边框
                transform.Find("bg2").GetComponent<Image>().color = Color.white;
                selected = currentChannel;
            }

            //背景图片
            var ch = transform.Find("ch").GetComponent<Image>();
            // The sprite path ends with the channel id; for example, id 3 loads
            // "UI/UIWindow/Channel.ch.3".
            ch.sprite = Resources.Load<Sprite>(string.Format("UI/UIWindow/Channel.ch.{0}", channelInfo.channelId));
            ch.SetNativeSize();
        }

        public void Reload()
        {
            if (channelInfo.channelId == WebSocketChannelClient.channelId)
            {
                currentChannel = this;
                //父类边框
                transform.Find("bg2").GetComponent<Image>().color = Color.white;
                selected = currentChannel;
                return;
            }

            // Entries other than the connected one have both borders cleared, which also undoes
            // any earlier pick.
            transform.Find("bg1").GetComponent<Image>().color = Color.clear;
            transform.Find("bg2").GetComponent<Image>().color = Color.clear;
        }

        public static void ReloadAll()
        {
            var content = GameObject.Find("/UICanvas").transform.Find("CharUI").Find("ChannelChangePanel/bg/c").gameObject;
            // GetComponentsInChildren without includeInactive returns only active items, so hidden
            // entries keep their old tint.
            foreach (var channelChangeItem in content.GetComponentsInChildren<ChannelChangeItem>())
            {
                channelChangeItem.Reload();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Clicking the picked entry or the connected entry changes nothing.
            if (this == selected)
            {
                return;
            }

            if (this == currentChannel)
            {
                return;
            }

            //上次选择不为空
            if (null != selected)
            {
                //上次选择的是当前
                if (currentChannel == selected)
                {
                    // When the connected entry loses the pick it falls back to its bg1 border, so
                    // it still reads as connected.
                    selected.transform.Find("bg1").GetComponent<Image>().color = Color.white;
                    selected.transform.Find("bg2").GetComponent<Image>().color = Color.clear;
                }
                else
                {
                    selected.transform.Find("bg1").GetComponent<Image>().color = Color.clear;
                    selected.transform.Find("bg2").GetComponent<Image>().color = Color.clear;
                }
            }

            transform.Find("bg2").GetComponent<Image>().color = Color.white;
            selected = this;
        }
    }
}
