/*
 * Shows network latency in a Text label. Start reads the server address and sends a first ping.
 * Update polls that ping each frame; when it finishes, Update writes the round-trip time followed
 * by "MS", disposes the ping and schedules the next one a second later. While the device reports
 * no reachability, the label shows "-MS" and a flag routes the next reachable frame into the
 * reporting path.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class GUIMainNetWorkInfo : MonoBehaviour
    {
        Text labelBattery;
        private StringBuilder sb = new StringBuilder();
        public string ip = string.Empty;
        private Color bestColor = new Color(0.5f, 0.63f, 0.39f);
        private Color normalColor = new Color(1f, 1f, 0f);
        /// <summary>
        /// Null from a finished ping's report until the delayed SendPing creates the next one, so
        /// Update reports nothing during that second.
        /// </summary>
        Ping ping;
        private bool isNetWorkLose = false;
        // Use this for initialization
        void Start()
        {
            labelBattery = GetComponent<Text>();
            ip = WebSocketChannelClient.GetIp();
            SendPing();
        }
        void Update()
        {
            //网络是否可达
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                sb.Remove(0, sb.Length);
                this.labelBattery.text = "-MS";
                isNetWorkLose = true;
                return;
            }
            if (isNetWorkLose
                || (ping != null && ping.isDone))
            {
                isNetWorkLose = false;
                sb.Remove(0, sb.Length);
                sb.Append(ping.time);
                sb.Append("MS");
                this.labelBattery.text = sb.ToString();
                // Releases the finished ping before dropping the reference, so only one ping is
                // alive at a time.
                ping.DestroyPing();
                ping = null;
                // Called by name after one second, so the label refreshes at most about once a
                // second.
                Invoke("SendPing", 1.0f);
            }
        }

        void SendPing()
        {
            ping = new Ping(ip);
        }
    }
}
