using System;
using UnityEngine;
using WebSocket = BestHTTP.WebSocket.WebSocket;
using WebSocketStates = BestHTTP.WebSocket.WebSocketStates;

namespace PeltaRen
{
    /// <summary>
    /// The channel connection component (added to "Init" per connection by HotFix_Project.WebSocketChannelClient.ConnectServer).
    /// It holds the channel socket and the address, and runs the one-shot connect callbacks: connectedAction when the socket is open,
    /// connectTimeoutAction when it has not opened within ConnectTimeout seconds (the attempt is then abandoned).
    /// An attempt whose socket closes without having opened (refused or abandoned) removes its component, callbacks and all.
    /// </summary>
    public class WebSocketChannelClient : MonoBehaviour
    {
        public const float ConnectTimeout = 10f;

        /// <summary>The channel socket.</summary>
        public static WebSocket Ws { get; set; }

        /// <summary>The latest component.</summary>
        public static WebSocketChannelClient Instance { get; private set; }

        public string ip;
        public int port;
        public Action connectedAction;
        public Action connectTimeoutAction;

        private WebSocket watched;
        private bool watchedOpened;
        private float connectStartTime;

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            var ws = Ws;
            if (ws == null)
            {
                return;
            }
            if (ws != watched)
            {
                watched = ws;
                watchedOpened = false;
                connectStartTime = Time.time;
            }
            if (ws.IsOpen)
            {
                watchedOpened = true;
                connectTimeoutAction = null;
                Fire(ref connectedAction);
            }
            else if (ws.State == WebSocketStates.Closed && !watchedOpened)
            {
                Destroy(this);
            }
            else if (ws.State == WebSocketStates.Connecting && connectTimeoutAction != null && Time.time - connectStartTime > ConnectTimeout)
            {
                Debug.LogWarning($"Channel connection timed out: {ws.Uri}");
                ws.Close();
                Fire(ref connectTimeoutAction);
            }
        }

        /// <summary>Closes the channel socket.</summary>
        public void Close()
        {
            Ws?.Close();
        }

        private static void Fire(ref Action action)
        {
            var a = action;
            action = null;
            a?.Invoke();
        }
    }
}
