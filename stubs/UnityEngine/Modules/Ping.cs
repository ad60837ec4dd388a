// Stand-in for Unity's Ping: one ICMP echo sent in the background through System.Net.NetworkInformation.Ping; time is the round trip in ms (-1 on failure).
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class Ping
    {
        volatile bool done;
        volatile int ms = -1;

        public Ping(string address)
        {
            this.ip = address;
            Task.Run(async () =>
            {
                try
                {
                    using var p = new System.Net.NetworkInformation.Ping();
                    var reply = await p.SendPingAsync(address, 2000);
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success) ms = (int)reply.RoundtripTime;
                }
                catch (System.Exception) { }
                done = true;
            });
        }

        public string ip { get; }
        public bool isDone => done;
        public int time => ms;
        /// <summary>
        /// Does nothing here, unlike Unity's, which frees the ping; the echo still finishes in the
        /// background.
        /// </summary>
        public void DestroyPing() { }
    }
}
