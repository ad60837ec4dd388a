using System;
using System.IO;
using UnityEngine;
using WebSocket = BestHTTP.WebSocket.WebSocket;

namespace PeltaRen
{
    /// <summary>
    /// The login connection (added to "Init" once the login scene opens). On Start it opens ws://{ip}:{port}/login
    /// with the [Login] address of Settings/Server.ini; a lost or failed connection is opened again after 3 seconds.
    /// Each binary frame is decrypted (AESUtils.DecodeAES) and handed to the hot-fix packet dispatcher
    /// (HotFix_Project.WebSocketChannelClient.MessageHandle), as channel frames are.
    /// </summary>
    public class WebSocketLoginClient : MonoBehaviour
    {
        public const float ReconnectDelay = 3f;

        /// <summary>The login socket.</summary>
        public static WebSocket Ws { get; set; }

        public string ip = "127.0.0.1";
        public int port = 8765;

        private object dispatcher; // used while no channel dispatcher exists

        private void Start()
        {
            var ini = new INIParser();
            ini.Open(Path.Combine(EngineLoop.DataRoot, "Settings", "Server.ini"));
            ip = ini.ReadValue("Login", "ip", ip);
            port = ini.ReadValue("Login", "port", port);
            Connect();
        }

        private void Connect()
        {
            var ws = new WebSocket(new Uri($"ws://{ip}:{port}/login"));
            ws.OnBinary += (w, data) => HotFix.Call(Dispatcher(), "MessageHandle", AESUtils.DecodeAES(data));
            ws.OnMessage += (w, text) => Debug.Log("Login server: " + text);
            ws.OnError += (w, error) => Lost(w, "Login connection error: " + error);
            ws.OnClosed += (w, code, message) => Lost(w, $"Login connection closed: {code} {message}");
            Ws = ws;
            ws.Open();
        }

        private void Lost(WebSocket ws, string why)
        {
            Debug.LogWarning(why);
            if (this != null && ws == Ws)
            {
                Invoke(nameof(Connect), ReconnectDelay);
            }
        }

        private object Dispatcher()
        {
            return HotFix.CallStatic("HotFix_Project.WebSocketChannelClient", "get_Instance")
                ?? (dispatcher ??= HotFix.New("HotFix_Project.WebSocketChannelClient"));
        }

        private void OnDestroy()
        {
            if (Ws != null)
            {
                var ws = Ws;
                Ws = null;
                ws.Close();
            }
        }
    }
}
