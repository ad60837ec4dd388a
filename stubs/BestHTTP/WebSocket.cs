// Stand-in for BestHTTP's BestHTTP.WebSocket.WebSocket: a real client WebSocket (System.Net.WebSockets.ClientWebSocket on a background task) whose events are raised on the game's main thread, from the engine frame loop.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP.WebSocket
{
    public enum WebSocketStates : byte
    {
        Connecting = 0,
        Open = 1,
        Closing = 2,
        Closed = 3,
        Unknown = 4
    }

    public sealed class WebSocket
    {
        // Events waiting for the main thread, each with its socket; delivered once per frame by the engine loop.
        private static readonly ConcurrentQueue<(WebSocket socket, Action action)> mainThreadQueue = new ConcurrentQueue<(WebSocket, Action)>();
        // Sockets whose connection task still runs.
        private static readonly System.Collections.Generic.List<WebSocket> running = new System.Collections.Generic.List<WebSocket>();
        // Marks the user's Close() in the send queue.
        private static readonly byte[] CloseRequest = new byte[0];

        static WebSocket()
        {
            EngineLoop.FixedStep += DeliverEvents;
            EngineLoop.Resetting += DropAll;
        }

        private static void DeliverEvents()
        {
            int count = mainThreadQueue.Count;
            while (count-- > 0 && mainThreadQueue.TryDequeue(out var e))
            {
                if (e.socket.dropped)
                {
                    continue;
                }
                try
                {
                    e.action();
                }
                catch (Exception x)
                {
                    Debug.LogException(x);
                }
            }
        }

        // An engine reset ends the program: its sockets are dropped (connection aborted) and their waiting events with them.
        private static void DropAll()
        {
            lock (running)
            {
                foreach (WebSocket ws in running)
                {
                    ws.dropped = true;
                    ws.cancel.Cancel();
                }
            }
            mainThreadQueue.Clear();
        }

        public event Action<WebSocket> OnOpen;
        public event Action<WebSocket, string> OnMessage;
        public event Action<WebSocket, byte[]> OnBinary;
        public event Action<WebSocket, ushort, string> OnClosed;
        public event Action<WebSocket, string> OnError;

        public Uri Uri { get; }
        public WebSocketStates State { get; private set; } = WebSocketStates.Unknown;
        public bool IsOpen => State == WebSocketStates.Open;

        private ClientWebSocket socket;
        private CancellationTokenSource cancel;
        private Channel<byte[]> sendQueue;
        private volatile bool dropped;

        public WebSocket(Uri uri)
        {
            Uri = uri;
        }

        public void Open()
        {
            if (State == WebSocketStates.Connecting || State == WebSocketStates.Open || State == WebSocketStates.Closing)
            {
                return;
            }
            State = WebSocketStates.Connecting;
            socket = new ClientWebSocket();
            cancel = new CancellationTokenSource();
            sendQueue = Channel.CreateUnbounded<byte[]>(new UnboundedChannelOptions { SingleReader = true });
            ClientWebSocket s = socket;
            CancellationTokenSource c = cancel;
            Channel<byte[]> q = sendQueue;
            lock (running) { running.Add(this); }
            Task.Run(() => Run(s, q, c.Token));
        }

        // Starts the closing handshake; OnClosed follows when the server answers.
        public void Close()
        {
            if (State == WebSocketStates.Connecting)
            {
                State = WebSocketStates.Closing;
                cancel.Cancel();
            }
            else if (State == WebSocketStates.Open)
            {
                State = WebSocketStates.Closing;
                sendQueue.Writer.TryWrite(CloseRequest);
            }
        }

        public void Send(byte[] buffer)
        {
            if (State == WebSocketStates.Open && buffer != null)
            {
                sendQueue.Writer.TryWrite(buffer);
            }
        }

        private void Post(Action action)
        {
            if (!dropped)
            {
                mainThreadQueue.Enqueue((this, action));
            }
        }

        private async Task Run(ClientWebSocket s, Channel<byte[]> q, CancellationToken token)
        {
            try
            {
                await s.ConnectAsync(Uri, token);
                Post(() =>
                {
                    if (State != WebSocketStates.Connecting)
                    {
                        return;
                    }
                    State = WebSocketStates.Open;
                    OnOpen?.Invoke(this);
                });
                Task sender = SendLoop(s, q, token);

                var buffer = new byte[16 * 1024];
                var message = new MemoryStream();
                while (true)
                {
                    WebSocketReceiveResult r = await s.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        q.Writer.TryComplete();
                        await sender;
                        if (s.State == System.Net.WebSockets.WebSocketState.CloseReceived)
                        {
                            await s.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, token);
                        }
                        ushort code = (ushort)(r.CloseStatus ?? WebSocketCloseStatus.Empty);
                        string reason = r.CloseStatusDescription ?? "";
                        Post(() =>
                        {
                            State = WebSocketStates.Closed;
                            OnClosed?.Invoke(this, code, reason);
                        });
                        break;
                    }
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage)
                    {
                        continue;
                    }
                    byte[] data = message.ToArray();
                    message.SetLength(0);
                    if (r.MessageType == WebSocketMessageType.Text)
                    {
                        string text = Encoding.UTF8.GetString(data);
                        Post(() => OnMessage?.Invoke(this, text));
                    }
                    else
                    {
                        Post(() => OnBinary?.Invoke(this, data));
                    }
                }
            }
            catch (Exception e)
            {
                q.Writer.TryComplete();
                bool closedByUser = token.IsCancellationRequested;
                string error = Describe(e);
                Post(() =>
                {
                    State = WebSocketStates.Closed;
                    if (closedByUser)
                    {
                        OnClosed?.Invoke(this, (ushort)WebSocketCloseStatus.NormalClosure, "");
                    }
                    else
                    {
                        OnError?.Invoke(this, error);
                    }
                });
            }
            finally
            {
                s.Dispose();
                lock (running) { running.Remove(this); }
            }
        }

        // Sends queued messages one at a time (ClientWebSocket allows one send in flight); Close() ends with the close frame.
        private static async Task SendLoop(ClientWebSocket s, Channel<byte[]> q, CancellationToken token)
        {
            try
            {
                await foreach (byte[] data in q.Reader.ReadAllAsync(token))
                {
                    if (ReferenceEquals(data, CloseRequest))
                    {
                        await s.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Bye!", token);
                        return;
                    }
                    await s.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, token);
                }
            }
            catch (Exception)
            {
                // The receive side sees the broken connection and reports it.
            }
        }

        // The error text the callers inspect: every message down the exception chain. The callers tell a refused
        // connection by the zh-CN Windows socket message and a dropped one by "TCP Stream closed"/"peer", so those
        // two conditions carry that wording whatever this machine's OS says.
        private static string Describe(Exception e)
        {
            var sb = new StringBuilder();
            for (Exception x = e; x != null; x = x.InnerException)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" ---> ");
                }
                sb.Append(x.GetType().Name).Append(": ");
                if (x is SocketException se && se.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    sb.Append("由于目标计算机积极拒绝，无法连接。 ");
                }
                else if (x is WebSocketException we && we.WebSocketErrorCode == WebSocketError.ConnectionClosedPrematurely)
                {
                    sb.Append("TCP Stream closed by the remote peer. ");
                }
                sb.Append(x.Message);
            }
            return sb.ToString();
        }
    }
}
