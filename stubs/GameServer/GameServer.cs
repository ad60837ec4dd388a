// Stand-in for the game's login and channel server: not the game's server, only what lets the client run and be tested.
// It listens on 127.0.0.1, decodes each request with the client's own DataInputStream (and AESUtils on the channel
// socket), records it, and answers from a plain script of replies: command in, packets out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    /// <summary>One request the client sent: the socket path ("/login" or "/channel"), the command and the rest.</summary>
    public class Request
    {
        public string Path;
        public short Command;
        public byte[] Packet;

        /// <summary>A reader positioned after the command.</summary>
        public DataInputStream Body()
        {
            var dis = new DataInputStream(Packet);
            dis.ReadShort();
            return dis;
        }
    }

    public class GameServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Request> received = new List<Request>();
        private readonly Dictionary<short, Func<Request, IEnumerable<byte[]>>> script = new Dictionary<short, Func<Request, IEnumerable<byte[]>>>();
        private readonly List<(WebSocket socket, bool sealedFrames)> clients = new List<(WebSocket, bool)>();
        private readonly List<Task> serving = new List<Task>();

        public GameServer(int port)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(AcceptLoop);
        }

        /// <summary>Called with each request as it arrives (on a server thread).</summary>
        public Action<Request> OnRequest;

        /// <summary>The requests received so far, in order.</summary>
        public List<Request> Received
        {
            get { lock (received) { return new List<Request>(received); } }
        }

        /// <summary>Answers every request with this command by the packets the reply builds (unsealed; sealed on the channel socket).</summary>
        public void On(short command, Func<Request, IEnumerable<byte[]>> reply)
        {
            lock (script) { script[command] = reply; }
        }

        /// <summary>Sends a packet to every connected client, unasked.</summary>
        public void Push(byte[] packet)
        {
            lock (clients)
            {
                foreach (var (socket, sealedFrames) in clients)
                {
                    Send(socket, packet);
                }
            }
        }

        private async Task AcceptLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                if (!context.Request.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    continue;
                }
                lock (serving) { serving.Add(Task.Run(() => Serve(context))); }
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            bool sealedFrames = path != "/login";
            WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            lock (clients) { clients.Add((socket, sealedFrames)); }
            var buffer = new byte[1 << 16];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var frame = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        frame.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (socket.State == WebSocketState.CloseReceived)
                        {
                            lock (socket) { socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(); }
                        }
                        break;
                    }
                    byte[] packet = sealedFrames ? AESUtils.DecodeAES(frame.ToArray()) : frame.ToArray();
                    var request = new Request { Path = path, Packet = packet, Command = new DataInputStream(packet).ReadShort() };
                    lock (received) { received.Add(request); }
                    OnRequest?.Invoke(request);
                    Func<Request, IEnumerable<byte[]>> reply;
                    lock (script) { script.TryGetValue(request.Command, out reply); }
                    if (reply != null)
                    {
                        foreach (var answer in reply(request))
                        {
                            Send(socket, answer);
                        }
                    }
                }
            }
            catch (WebSocketException) { }
            finally
            {
                lock (clients) { clients.RemoveAll(c => c.socket == socket); }
            }
        }

        // replies are always sealed: the client opens every frame with AESUtils.DecodeAES
        private static void Send(WebSocket socket, byte[] packet)
        {
            lock (socket)
            {
                socket.SendAsync(new ArraySegment<byte>(AESUtils.EncodeAES(packet)), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
            }
        }

        /// <summary>Closes each open socket with the closing handshake (the client answers the close), then stops listening.</summary>
        public void Dispose()
        {
            lock (clients)
            {
                foreach (var (socket, _) in clients)
                {
                    lock (socket)
                    {
                        try { socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(1000); }
                        catch (Exception) { }
                    }
                }
            }
            Task[] open;
            lock (serving) { open = serving.ToArray(); }
            try { Task.WaitAll(open, 2000); }
            catch (AggregateException) { }
            listener.Stop();
            listener.Close();
        }
    }
}
