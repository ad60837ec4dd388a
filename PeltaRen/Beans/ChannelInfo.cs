using UnityEngine;

namespace PeltaRen
{
    /// <summary>On each channel button: the channel and its server address.</summary>
    public class ChannelInfo : MonoBehaviour
    {
        /// <summary>0-based channel.</summary>
        public short channelId;
        public string ip;
        public int port;
    }
}
