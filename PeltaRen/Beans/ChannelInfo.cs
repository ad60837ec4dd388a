using UnityEngine;
using UnityEngine.EventSystems;

namespace PeltaRen
{
    /// <summary>
    /// On each channel button: the channel and its server address. A press picks this channel: its "RedFlag" child
    /// plays redFlag and the flags of the other channels of the panel stop (the channel page connects to the channel
    /// whose flag plays).
    /// </summary>
    public class ChannelInfo : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>0-based channel.</summary>
        public short channelId;
        public string ip;
        public int port;
        public RuntimeAnimatorController redFlag;

        public void OnPointerDown(PointerEventData eventData)
        {
            Transform panel = transform.parent != null && transform.parent.parent != null ? transform.parent.parent : transform.parent;
            foreach (ChannelInfo channel in panel.GetComponentsInChildren<ChannelInfo>())
            {
                Transform flag = channel.transform.Find("RedFlag");
                if (flag != null)
                {
                    flag.GetComponent<Animator>().runtimeAnimatorController = channel == this ? redFlag : null;
                }
            }
        }
    }
}
