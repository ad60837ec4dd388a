/*
 * Drives the client's boot from InitScene to the login map against a local resource server and
 * game server, and checks the downloads, the built scene, the login socket, the fading mask and
 * the failure messages. LoginSceneTest builds, once per process, a copy of the data folder whose
 * settings send the login and resource connections to two chosen ports, and each test's
 * constructor initialises the engine from that one folder. StartTests starts only the servers a
 * test needs, and its Dispose closes the resource server before the base cleanup.
 */
using System;
using System.IO;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs on a copy of the data folder whose settings point the login server and the resource server at free ports
    /// (made once per test run: the engine reads the host map once per process).
    /// </summary>
    public abstract class LoginSceneTest : GameTest
    {
        /// <summary>
        /// The Lazy runs the copy and the port choice on the first read of any of the three
        /// properties below, and only once. The GUID in the folder name keeps separate runs from
        /// sharing a folder.
        /// </summary>
        private static readonly Lazy<(string root, int login, int resource)> data = new Lazy<(string, int, int)>(() =>
        {
            string source = Path.Combine(AppContext.BaseDirectory, "Data");
            string root = Path.Combine(Path.GetTempPath(), "peltaren-start-data-" + Guid.NewGuid().ToString("N"));
            // Copies recursively and keeps each file's relative path; the target directory is
            // created first because File.Copy does not create missing directories.
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(root, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            int login = FreePort(), resource = FreePort();
            File.WriteAllText(Path.Combine(root, "Settings/Server.ini"), $"[Login]\nip=127.0.0.1\nport={login}\n");
            File.WriteAllText(Path.Combine(root, "Settings/Hosts.ini"), $"[Hosts]\nresource2.example=127.0.0.1:{resource}\n");
            // Deletion waits until process exit because the engine reads this folder for the whole
            // process, so it cannot be removed between tests.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(root, true);
            return (root, login, resource);
        });

        protected static string DataRoot => data.Value.root;
        protected static int LoginPort => data.Value.login;
        protected static int ResourcePort => data.Value.resource;

        protected LoginSceneTest()
        {
            // The first construction triggers the folder copy, and every later test initialises
            // against the same folder.
            EngineLoop.Init(DataRoot);
        }

        protected static T Find<T>(string path) where T : Component => GameObject.Find(path).GetComponent<T>();

        protected static string AlertText(string alert)
        {
            // Looks under UICanvas first, then for a root object, and returns null when neither
            // exists so that callers can poll until an alert appears.
            GameObject text = GameObject.Find("UICanvas/" + alert + "/Text") ?? GameObject.Find("/" + alert + "/Text");
            return text == null ? null : text.GetComponent<Text>().text;
        }
    }

    public class StartTests : LoginSceneTest
    {
        private ResourceServer resources;

        public override void Dispose()
        {
            // Null-conditional because only some tests start a resource server.
            resources?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The leading slash is trimmed because Path.Combine drops persistentDataPath when its
        /// second argument is rooted.
        /// </summary>
        private static string Persistent(string path) => Path.Combine(Application.persistentDataPath, path.TrimStart('/'));

        [Fact]
        public void BootDownloadsTheResourcesAndBuildsTheLoginMap()
        {
            // Both servers start before InitScene loads so that the boot finds them listening.
            resources = new ResourceServer(Path.Combine(DataRoot, "ResourceServer"), ResourcePort);
            server = new GameServer.GameServer(LoginPort);
            SceneManager.LoadScene("InitScene");

            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<HotFix_Project.LoginAction>() != null, 5000), "the login map was not built");
            Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
            // streaming assets read, the patch and the bundle downloaded from the resource server, each marked done
            Assert.True(File.Exists(Persistent("/wzXml/xml.zip_c")));
            // The downloaded patch must have the same byte length as the server's copy.
            Assert.Equal(new FileInfo(Path.Combine(DataRoot, "ResourceServer/zip/wzXml/xmlPatch_cn.zip")).Length, new FileInfo(Persistent("/wzXml/xmlPatch_cn.zip")).Length);
            Assert.True(File.Exists(Persistent("/ab/StandaloneWindows64/hotfixresources")));
            Assert.NotEqual("", HotFix_Project.GyResourceManager.XML_PATCH_ZIP_MD5);
            // the login map: layers and footholds of UI/MapLogin, the login UI with the hot-fix buttons, the update log
            Assert.NotNull(GameObject.Find("GameCanvas/GamePanel/layer_7/fh/1"));
            Assert.NotNull(GameObject.Find("UICanvas/UIPanel/CharSelect.BtSelect.normal.0").GetComponent<HotFix_Project.EnterGame>());
            Assert.Contains("V079.5.30", Find<Text>("AnnouncementPanel/Scroll View/Viewport/Content/AnnouncementContent").text);
            // the login connection is added to the kept "Init" and opens
            Assert.True(RunUntil(() => PeltaRen.WebSocketLoginClient.Ws != null && PeltaRen.WebSocketLoginClient.Ws.IsOpen), "the login socket did not open");
            Assert.NotNull(GameObject.Find("Init").GetComponent<PeltaRen.GyUtils>());
            // and the black mask over the new scene fades away
            Assert.True(RunUntil(() => !Find<Image>("FrameCanvas/ShaderOverflowPanel/center").enabled), "the mask did not fade");
        }

        [Fact]
        public void ADownloadedResourceIsNotDownloadedAgain()
        {
            resources = new ResourceServer(Path.Combine(DataRoot, "ResourceServer"), ResourcePort);
            server = new GameServer.GameServer(LoginPort);
            SceneManager.LoadScene("InitScene");
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<HotFix_Project.LoginAction>() != null, 5000), "the first start failed");
            var patch = new FileInfo(Persistent("/wzXml/xmlPatch_cn.zip"));
            // The old write time marks the file: a second download would overwrite it and change
            // that time.
            File.SetLastWriteTimeUtc(patch.FullName, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));

            // the next start finds the same size on the server and the done mark: it reads the local copy
            EngineLoop.Reset();
            SceneManager.LoadScene("InitScene");
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<HotFix_Project.LoginAction>() != null, 5000), "the second start failed");
            // The marker survived, so the second boot used the local copy.
            Assert.Equal(2020, File.GetLastWriteTimeUtc(patch.FullName).Year);
        }

        [Fact]
        public void AnOldClientIsStoppedBeforeDownloading()
        {
            // VERSION is a shared static, so it is saved here and restored in finally; without
            // that, later tests would keep the old version.
            string version = PeltaRen.GlobalConstants.VERSION;
            PeltaRen.GlobalConstants.VERSION = "V079.4.9";
            try
            {
                SceneManager.LoadScene("InitScene");
                // No server is started and there is no condition to wait for, so a fixed number of
                // frames runs.
                EngineLoop.Run(20);
            }
            finally
            {
                PeltaRen.GlobalConstants.VERSION = version;
            }
            Assert.Equal("<color=red>客户端版本过低</color>, 请下载最新客户端", AlertText("AlertError"));
            // Besides the alert, nothing was downloaded.
            Assert.False(File.Exists(Persistent("/wzXml/xml.zip")));
        }

        [Fact]
        public void AMissingResourceServerStopsTheBootWithAMessage()
        {
            // No resource server is running here, so the boot's length check on the patch fails.
            SceneManager.LoadScene("InitScene");
            Assert.True(RunUntil(() => AlertText("AlertBlueOK") != null, 3000), "no message");
            Assert.Equal("fileLength校验异常: /wzXml/xmlPatch_cn.zip", AlertText("AlertBlueOK"));
            // The boot stops, and the active scene is still InitScene.
            Assert.Equal("InitScene", SceneManager.GetActiveScene().name);
        }
    }
}
