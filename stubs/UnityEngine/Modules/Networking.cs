// Stand-in for Unity's UnityEngine.Networking: UnityWebRequest.Get with its yieldable async operation and download handlers (memory or file), real HTTP through HttpClient on a background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        public virtual byte[] data => null;
        public virtual string text => null;
        internal abstract void Receive(byte[] buffer, int count);
        internal virtual void Complete() { }
        public virtual void Dispose() { }
    }

    // The default handler of UnityWebRequest.Get: keeps the body in memory.
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream body = new MemoryStream();
        public override byte[] data { get { lock (body) return body.ToArray(); } }
        /// <summary>
        /// This always decodes as UTF-8. Unity uses the charset named in the response's
        /// Content-Type and falls back to UTF-8.
        /// </summary>
        public override string text => Encoding.UTF8.GetString(data);
        internal override void Receive(byte[] buffer, int count) { lock (body) body.Write(buffer, 0, count); }
    }

    // Writes the body to the file at the path (created or overwritten); data and text are not kept.
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        FileStream file;
        public DownloadHandlerFile(string path) { this.path = path; }
        internal override void Receive(byte[] buffer, int count) { (file ??= File.Create(path)).Write(buffer, 0, count); }
        internal override void Complete() { (file ??= File.Create(path)).Dispose(); }
        public override void Dispose() { file?.Dispose(); }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
        public override bool isDone => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient();

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done, started;
        volatile Result state = Result.InProgress;
        volatile string errorText;
        long received, length = -1;

        public UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result => state;
        public string error => errorText;
        public bool isDone => done;
        public long downloadedBytes => Interlocked.Read(ref received);
        // Share of the body received (0 while its length is unknown), 1 when done.
        public float downloadProgress
        {
            get
            {
                if (done) return 1f;
                long len = Interlocked.Read(ref length);
                return len > 0 ? Math.Min(1f, (float)downloadedBytes / len) : 0f;
            }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (started) throw new InvalidOperationException("UnityWebRequest has already been sent; a request can only be sent once");
            started = true;
            // The handler is captured here, so a handler assigned after sending is ignored by the
            // running download. Unity instead throws an InvalidOperationException when
            // downloadHandler is set after sending.
            DownloadHandler handler = downloadHandler;
            Task.Run(() => Run(handler));
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task Run(DownloadHandler handler)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    // file:// (streaming assets): read the file as a download
                    byte[] bytes = await File.ReadAllBytesAsync(uri.LocalPath, cancel.Token);
                    Interlocked.Exchange(ref length, bytes.Length);
                    handler?.Receive(bytes, bytes.Length);
                    Interlocked.Add(ref received, bytes.Length);
                    handler?.Complete();
                    state = Result.Success;
                    done = true;
                    return;
                }
                using HttpResponseMessage resp = await client.GetAsync(Hosts.Map(uri), HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                // Waiting for the headers above is bounded by HttpClient's default 100-second
                // timeout. Its cancellation lands in the catch below as "Request aborted", whereas
                // Unity's UnityWebRequest has no timeout unless timeout is set.
                Interlocked.Exchange(ref length, resp.Content.Headers.ContentLength ?? -1);
                using (Stream s = await resp.Content.ReadAsStreamAsync(cancel.Token))
                {
                    var buf = new byte[81920];
                    int n;
                    while ((n = await s.ReadAsync(buf, 0, buf.Length, cancel.Token)) > 0)
                    {
                        handler?.Receive(buf, n);
                        Interlocked.Add(ref received, n);
                    }
                }
                handler?.Complete();
                int code = (int)resp.StatusCode;
                if (code >= 400) { errorText = $"HTTP/1.1 {code} {resp.ReasonPhrase}"; state = Result.ProtocolError; }
                else state = Result.Success;
            }
            catch (Exception e)
            {
                handler?.Dispose();
                errorText = e is OperationCanceledException ? "Request aborted" : "Cannot connect to destination host: " + e.Message;
                state = Result.ConnectionError;
            }
            done = true;
        }

        // Aborts a request in flight and releases its handler.
        public void Dispose()
        {
            if (!done) cancel.Cancel();
            downloadHandler?.Dispose();
        }
    }

    // Settings/Hosts.ini ([Hosts] name=ip:port) points the hosts the code names at this machine.
    static class Hosts
    {
        static Dictionary<string, string> map;

        public static Uri Map(Uri uri)
        {
            if (map == null)
            {
                map = new Dictionary<string, string>();
                string file = Path.Combine(EngineLoop.DataRoot, "Settings", "Hosts.ini");
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0 && !line.StartsWith("[") && !line.StartsWith(";")) map[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            return map.TryGetValue(uri.Host, out string to) ? new Uri($"{uri.Scheme}://{to}{uri.PathAndQuery}") : uri;
        }
    }
}
