// Stand-in for the game's resource server: serves the files of one folder ({DataRoot}/ResourceServer) over HTTP on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace GameServer
{
    public class ResourceServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string root;

        /// <summary>GET /a/b answers the file {root}/a/b, or 404.</summary>
        public ResourceServer(string root, int port)
        {
            this.root = Path.GetFullPath(root);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
            try
            {
                if (!file.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                byte[] body = File.ReadAllBytes(file);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception) { }
            finally
            {
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
