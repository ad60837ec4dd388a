using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GameServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts the engine on the shipped data folder with its own persistent folder, and clears the scene after.
    /// ConnectChannel joins the client's channel socket to a server stand-in on this machine.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        /// <summary>
        /// A fresh GUID per test ("N" gives 32 hex digits with no dashes), so no test reads
        /// another's files. Dispose deletes the folder.
        /// </summary>
        protected readonly string persistent = Path.Combine(Path.GetTempPath(), "peltaren-test-" + Guid.NewGuid().ToString("N"));
        protected GameServer.GameServer server;

        static GameTest()
        {
            // the client's and the server stand-in's sockets work on the thread pool and block on their sends:
            // on a two-core machine they must not wait for the pool to grow
            System.Threading.ThreadPool.GetMinThreads(out int workers, out int ports);
            // Math.Max keeps a default that is already higher.
            System.Threading.ThreadPool.SetMinThreads(Math.Max(workers, 32), Math.Max(ports, 32));
        }

        protected GameTest()
        {
            // each test is a new program: the game's static state as a start leaves it
            ProgramStart.Restore();
            // Set before Init, so the variable is in place when the engine starts.
            Environment.SetEnvironmentVariable("PELTAREN_PERSISTENT_DATA_PATH", persistent);
            EngineLoop.Init(Path.Combine(AppContext.BaseDirectory, "Data"));
        }

        /// <summary>
        /// What the start leaves behind for the later jobs: the Wz xml zips read, and the hot-fix bundle loaded.
        /// </summary>
        protected void LoadResources()
        {
            string data = EngineLoop.DataRoot;
            HotFix_Project.GyResourceManager.LoadZipArchive(Path.Combine(data, "StreamingAssets/wzXml/xml.zip"));
            // The patch zip is read after the base zip, in the start's order.
            HotFix_Project.GyResourceManager.LoadZipArchive(Path.Combine(data, "ResourceServer/zip/wzXml/xmlPatch_cn.zip"));
            string bundle = Path.Combine(Application.persistentDataPath, "ab/StandaloneWindows64/hotfixresources");
            Directory.CreateDirectory(Path.GetDirectoryName(bundle));
            // An empty file is written at the bundle path before the bundles are loaded.
            File.WriteAllText(bundle, "");
            HotFix_Project.GyResourceManager.LoadAllAssetBundle();
        }

        /// <summary>Runs frames until the condition holds: at most the given number, or longer while under 10 s pass (sockets answer in real time).</summary>
        protected static bool RunUntil(Func<bool> done, int frames = 1000)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // frames is a floor, not a cap. With 30, a condition not met by frame 30 keeps frames
            // running until 10 s have passed. done() is checked before each frame.
            for (int i = 0; !done() && (i < frames || clock.Elapsed.TotalSeconds < 10); i++)
            {
                EngineLoop.Step();
                // Sleeping 1 ms per frame lets the socket threads work in between.
                System.Threading.Thread.Sleep(1);
            }
            return done();
        }

        protected static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so the server can
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Connects the channel socket as the channel page does, and waits for the client's greeting (342).</summary>
        protected void ConnectChannel()
        {
            int port = FreePort();
            server = new GameServer.GameServer(port);
            // Connecting runs with an object named Init in the scene; one is made only when none
            // exists.
            if (GameObject.Find("Init") == null)
            {
                new GameObject("Init");
            }
            HotFix_Project.WebSocketChannelClient.ConnectServer(null, "127.0.0.1", port);
            Assert.True(RunUntil(() => server.Received.Exists(r => r.Command == 342)), "the channel socket did not open");
        }

        /// <summary>
        /// Per command, how many requests Expect has already handed out.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<short, int> taken = new System.Collections.Generic.Dictionary<short, int>();

        /// <summary>Waits for the next request with this command that the test has not taken yet.</summary>
        protected Request Expect(short command)
        {
            taken.TryGetValue(command, out int seen);
            Request found = null;
            // With two →288 received and one taken, all[1] is returned; a command never taken
            // counts from 0. Waits up to 300 frames or 10 s.
            RunUntil(() => (found = server.Received.FindAll(r => r.Command == command) is var all && all.Count > seen ? all[seen] : null) != null, 300);
            Assert.True(found != null, $"no request {command} arrived");
            // The count advances only after the assert, so a failed wait takes nothing.
            taken[command] = seen + 1;
            return found;
        }

        /// <summary>A server packet: the command, then each field as the client reads it (string UTF, int, short, sbyte, byte, bool, long).</summary>
        protected static DataOutputStream Packet(short command, params object[] fields)
        {
            var dos = new DataOutputStream();
            dos.WriteShort(command);
            foreach (object field in fields)
            {
                // The C# type picks the writer, so literals need casts. A bare 4 goes out as int
                // rather than short and shifts every later field; 200L goes out as long. Any other
                // type throws, naming the type.
                switch (field)
                {
                    case string s: dos.WriteUTF(s); break;
                    case int i: dos.WriteInt(i); break;
                    case short h: dos.WriteShort(h); break;
                    case sbyte b: dos.WriteSByte(b); break;
                    case byte b: dos.WriteByte(b); break;
                    case bool b: dos.WriteBool(b); break;
                    case long l: dos.WriteLong(l); break;
                    default: throw new ArgumentException(field.GetType().Name);
                }
            }
            return dos;
        }

        /// <summary>The sound effect played last: the clip of the effect AudioSource (on the coroutine host).</summary>
        protected static string PlayedSound => PeltaRen.GyUtils.Instance.GetComponent<AudioSource>()?.clip?.name;

        /// <summary>The node at this path from a scene root, shown or hidden; null if there is none.</summary>
        protected static Transform FindNode(string path)
        {
            int slash = path.IndexOf('/');
            // The leading slash makes GameObject.Find look only at scene roots, and the root must
            // be shown. Transform.Find below it reaches hidden nodes too. A path with no slash
            // returns the root.
            GameObject root = GameObject.Find("/" + (slash < 0 ? path : path.Substring(0, slash)));
            return root == null ? null : slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
        }

        /// <summary>The server stand-in sends a packet down the channel socket; frames run until the condition holds.</summary>
        protected void Receive(DataOutputStream packet, Func<bool> handled)
        {
            server.Push(packet.ToByteArray());
            Assert.True(RunUntil(handled, 300), "the packet was not handled");
        }

        /// <summary>The program ends: the server closes its sockets, the engine reset drops them with their waiting events.</summary>
        public virtual void Dispose()
        {
            // server is null when ConnectChannel never ran. The folder goes last, after the engine
            // reset.
            server?.Dispose();
            EngineLoop.Reset();
            if (Directory.Exists(persistent))
            {
                Directory.Delete(persistent, true);
            }
        }
    }
}
