/*
 * Checks, downloads and unpacks the game's resource zips at startup, then loads data and opens the
 * login scene. The static constructor builds the ordered zipResourceUrls queue for the current
 * platform. StartLoadResource applies settings, checks the client version, asks for confirmation
 * off Wi-Fi on a first run, and starts LoadingFromZip on the panel. For each queued entry, that
 * coroutine compares the size at the source URL with the local file and its "_c" marker, downloads
 * when they disagree, then registers or extracts the zip. Afterwards it merges atlas parts, runs
 * the loaders and fades into LoginScene, where FadeOut clears the overlay.
 */
using BestHTTP;
using PeltaRen;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    /// <summary>
    /// Static-only helper; its shared state is the two URL lists, and all progress is drawn on the
    /// PeltaRen.LoadResourcePanel passed into each method.
    /// </summary>
    class LoadResourcePanel
    {
        //服务器上

        /// <summary>
        /// 必须先解压到指定目录的压缩包
        /// </summary>
        public static readonly List<string> imgZips = new List<string>()
            {
                "/wzXml/xml.zip",
                string.Format("/wzXml/xmlPatch_{0}.zip", PeltaRen.GlobalConstants.AREA),
                "/wzResource/wzResource.zip",
                "/wzResource/wzResourcePatch.zip"
            };
        /// <summary>
        /// Relative paths used both under persistentDataPath and on the download server, processed
        /// in list order. An index into this list is the resume point handed back to LoadingFromZip
        /// after a failed download.
        /// </summary>
        public static readonly List<string> zipResourceUrls = new List<string>();
        /// <summary>
        /// Parts of a split sprite-atlas zip; MergeSpriteAtlasZip concatenates them in list order,
        /// so this order is the byte order of the merged file.
        /// </summary>
        public static readonly List<string> hotfixSpriteAtlasUrls = new List<string>();
        /// <summary>
        /// Runs once, on first use of the class. Outside the editor, and except on an iOS audit
        /// build, it queues wzResourceAll.zip first unless the ini records that it was already
        /// extracted. Each supported platform then appends the image zips, its own
        /// hotfixresources.zip and the atlas parts. The resulting order is wzResourceAll (when
        /// queued), xml, the area xml patch, wzResource, wzResourcePatch, hotfixresources, then the
        /// atlas parts.
        /// </summary>
        static LoadResourcePanel()
        {
            if (!Application.isEditor)
            {
                if (!(Application.platform == RuntimePlatform.IPhonePlayer && GlobalConstants.IS_IOS_AUDIT))
                {
                    bool isUnzipWithPathWzResourceAll = false;
                    PeltaRen.IniFile.ReadOrWrite(ini => {
                        isUnzipWithPathWzResourceAll = ini.ReadValue("Game", "isUnzipWithPathWzResourceAll", false);
                    });
                    //只有确定不是旧版安装包更新会进入if
                    if (!isUnzipWithPathWzResourceAll)
                    {
                        // Removing a leftover copy sets its local length to 0, so the size check
                        // in LoadingFromZip cannot match and the zip is fetched and extracted
                        // again.
                        string oldWzResourceAll = Application.persistentDataPath + "/wzResource/wzResourceAll.zip";
                        if (File.Exists(oldWzResourceAll))
                        {
                            File.Delete(oldWzResourceAll);
                        }
                        zipResourceUrls.Add("/wzResource/wzResourceAll.zip"); //新版安装包下载资源
                    }
                }
            }
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                zipResourceUrls.AddRange(imgZips);
                zipResourceUrls.Add("/ab/StandaloneWindows64/hotfixresources.zip");
                zipResourceUrls.AddRange(hotfixSpriteAtlasUrls);
            }
            else if (Application.platform == RuntimePlatform.Android || Application.isEditor)
            {
                zipResourceUrls.AddRange(imgZips);
                zipResourceUrls.Add("/ab/Android/hotfixresources.zip");
                zipResourceUrls.AddRange(hotfixSpriteAtlasUrls);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                zipResourceUrls.AddRange(imgZips);
                zipResourceUrls.Add("/ab/iOS/hotfixresources.zip");
                zipResourceUrls.AddRange(hotfixSpriteAtlasUrls);
            }
        }
        /// <summary>
        /// 开始加载资源
        /// </summary>
        public static void StartLoadResource(PeltaRen.LoadResourcePanel loadResourcePanel)
        {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 150;
            if (null == PeltaRen.GyUtils.Instance)
            {
                // Later steps call GyUtils.Instance for alerts and delayed calls, so the component
                // is added to the panel when none is present.
                loadResourcePanel.gameObject.AddComponent<PeltaRen.GyUtils>();
            }
            PeltaRen.IniFile.ReadOrWrite(iniParser => {
                GyUtils.audioVolume = (float)iniParser.ReadValue("Game", "audioVolume", 1.0);
                GyUtils.resolution = (float)iniParser.ReadValue("Game", "resolution", 300.0);
            });
            // Lets the overall-progress text grow to its preferred width, since LoadingFromZip
            // rewrites it with a percentage for every entry.
            var l_contentSizeFitter = loadResourcePanel.totalCount.gameObject.AddComponent<ContentSizeFitter>();
            l_contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

            var l_rectTransform = loadResourcePanel.loadingBar.transform as RectTransform;
            var l_sizeDelta = l_rectTransform.sizeDelta;
            // Fixes the bar's height at 20 while keeping its current width.
            l_sizeDelta.y = 20f;
            l_rectTransform.sizeDelta = l_sizeDelta;
            // Only versions starting with "V079.5." or "V079.6." continue. Any other, for example
            // "V079.4.2", gets the too-old alert and nothing is downloaded.
            if (!(PeltaRen.GlobalConstants.VERSION.StartsWith("V079.5.") || PeltaRen.GlobalConstants.VERSION.StartsWith("V079.6.")))
            {
                GyUtils.Instance.AlertError(GyUtils.S2T("#r客户端版本过低#k, 请下载最新客户端"));
                return;
            }
            bool isFirstEnterGame = true;
            PeltaRen.IniFile.ReadOrWrite(iniParser => {
                isFirstEnterGame = iniParser.ReadValue("Game", "FirstEnterGame", true);
            });
            // On mobile, off a local-area network, and while FirstEnterGame is still true (its
            // default), the user must confirm; declining quits. FadeOut writes the flag false, so
            // the prompt appears only until one pass reaches the login scene.
            if (Application.isMobilePlatform 
                && Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork 
                && isFirstEnterGame)
            {
                GyUtils.Instance.AlertConfirm(GyUtils.S2T("您未连接WIFI, 确定下载吗?"),
                    yes => {
                        loadResourcePanel.StartCoroutine(LoadingFromZip(loadResourcePanel));
                    },
                    no => {
                        Application.Quit();
                    }); 
            }
            else
            {
                loadResourcePanel.StartCoroutine(LoadingFromZip(loadResourcePanel));
            }
        }
        /// <summary>
        /// Works through zipResourceUrls starting at index i. A failed download restarts this
        /// coroutine at the same i with useSpareUrl set, instead of from the first entry. An entry
        /// counts as current when the source size equals the local size and its "_c" marker exists.
        /// Otherwise the marker and old file are removed, the file is downloaded to disk,
        /// processed, and the marker recreated. A download or extraction cut off midway therefore
        /// leaves no marker and is redone on the next launch.
        /// </summary>
        private static IEnumerator LoadingFromZip(PeltaRen.LoadResourcePanel loadResourcePanel, int i = 0, bool useSpareUrl = false)
        {
            int length = zipResourceUrls.Count;
            for (; i < length; i++)
            {
                string path = zipResourceUrls[i];
                string absolutePath = Application.persistentDataPath + path;
                // Completion marker: an empty file next to the zip, created only after processing
                // of that entry has finished.
                string cPath = absolutePath + "_c";
                loadResourcePanel.label.text = GyUtils.S2T("正在校验资源");
                loadResourcePanel.loadingBar.fillAmount = 0;
                loadResourcePanel.percent.text = "0%";
                // Overall progress counts the entry being worked on; for example, index 2 of 7
                // shows (3/7)*100, truncated to 42%.
                loadResourcePanel.totalCount.text = string.Format("{0}%", (int)((i + 1f) / length * 100));
                yield return null;
                // In the editor nothing is fetched or checked; only the xml zips already under
                // persistentDataPath are registered for direct reading.
                if (Application.isEditor)
                {
                    //编辑器下不需要resource中的xml, resource和resourcePatch中的xml, resource, resourcePatch会导致编辑器下的资源加载异常
                    if (IsDirectReadZip(path))
                    {
                        GyResourceManager.LoadZipArchive(absolutePath);
                    }
                    continue;
                }
                FileInfo fileInfo = new FileInfo(absolutePath);
                // These three ship in StreamingAssets inside the app package, so their size and
                // content are read from that location rather than from the server.
                bool isStreamingAssetsResource = path.EndsWith("xml.zip") || path.EndsWith("wzResource.zip") || path.EndsWith("wzResourceAll.zip");
                string url;
                if (Application.platform == RuntimePlatform.WindowsPlayer)   //STANDALONE_WIN
                {
                    if (isStreamingAssetsResource)
                    {
                        url = string.Format("file://{0}{1}", Application.streamingAssetsPath, path);
                    }
                    else
                    {
                        url = string.Format("{0}{1}", useSpareUrl ? "http://resource2.example/zip" : "http://resource2.example/zip", path);
                    }
                }
                else if (Application.platform == RuntimePlatform.Android)   //ANDROID
                {
                    if (isStreamingAssetsResource)
                    {
                        url = string.Format("{0}{1}", Application.streamingAssetsPath, path);
                    }
                    else
                    {
                        url = string.Format("{0}{1}", useSpareUrl ? "http://resource2.example/zip" : "http://resource2.example/zip", path);
                    }
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer) //IPHONE
                {
                    // On an iOS audit build every entry except the area xml patch and
                    // hotfixresources.zip is read from the package.
                    if (GlobalConstants.IS_IOS_AUDIT && !path.Contains("xmlPatch_") && !path.EndsWith("hotfixresources.zip"))
                    {
                        url = string.Format("file://{0}{1}", Application.streamingAssetsPath, path);
                    }
                    else if (isStreamingAssetsResource)
                    {
                        url = string.Format("file://{0}{1}", Application.streamingAssetsPath, path);
                    }
                    else
                    {
                        url = string.Format("{0}{1}", useSpareUrl ? "http://resource2.example/zip" : "http://resource2.example/zip", path);
                    }
                }
                else
                {
                    url = null;
                }

                // -1 means no answer. If the size callback leaves it negative, the whole load
                // stops with an alert naming the path, and later entries are not processed.
                long fileLength = -1;
                yield return GyUtils.GetHttpFileSize_1(url, len => fileLength = len);
                if (fileLength < 0)
                {
                    GyUtils.Instance.AlertBlueOK("fileLength校验异常: " + path);
                    yield break;
                }

                long localLength = 0;
                if (fileInfo.Exists)
                {
                    localLength = fileInfo.Length;
                }

                // Equal sizes plus the marker mean up to date. A file of equal size without a
                // marker, such as one whose extraction was cut off, is fetched again.
                if (fileLength == localLength && File.Exists(cPath))
                {
                    if (IsDirectReadZip(path))
                    {
                        GyResourceManager.LoadZipArchive(absolutePath);
                    }
                    continue;
                }
                // The marker is removed first, so if anything below fails the entry is not taken
                // as complete next time. If the delete throws, an alert asks not to run several
                // copies during the update, and the rethrow ends the coroutine.
                if (File.Exists(cPath))
                {
                    try
                    {
                        File.Delete(cPath);
                    }
                    catch (Exception)
                    {
                        GyUtils.Instance.AlertBlueOK(GyUtils.S2T("更新期间请不要多开"));
                        Debug.LogWarning("更新期间请不要多开: " + path);
                        throw;
                    }
                }
                if (!fileInfo.Directory.Exists)
                {
                    fileInfo.Directory.Create();
                }
                if (fileInfo.Exists)
                {
                    try
                    {
                        File.Delete(absolutePath);
                    }
                    catch (Exception)
                    {
                        GyUtils.Instance.AlertBlueOK(GyUtils.S2T("更新期间请不要多开_"));
                        Debug.LogWarning("更新期间请不要多开_: " + path);
                        throw;
                    }
                    // Lets a frame finish after deleting the old file before DownloadHandlerFile
                    // opens the same path.
                    yield return new WaitForEndOfFrame();
                }
                loadResourcePanel.label.text = GyUtils.S2T("正在下载资源");
                UnityWebRequest www= UnityWebRequest.Get(url);
                using (www)
                {
                    // Streams the body straight to absolutePath instead of holding it in memory.
                    www.downloadHandler = new DownloadHandlerFile(absolutePath);

                    www.SendWebRequest();
                    // Catches an immediate failure. Each of the three failure checks schedules a
                    // fresh LoadingFromZip at the same i with useSpareUrl true one second later,
                    // then ends this run. A lasting failure therefore keeps retrying once a
                    // second.
                    if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
                    {
                        Debug.LogError(www.error);
                        Debug.LogWarning("资源下载失败: " + path + ", 1秒后重新下载");
                        GyUtils.Instance.StartDelayExecute(() => loadResourcePanel.StartCoroutine(LoadingFromZip(loadResourcePanel, i, true)), 1f);
                        yield break;
                    }

                    while (!www.isDone)
                    {
                        if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
                        {
                            Debug.LogError(www.error);
                            Debug.LogWarning("资源下载失败2: " + path + ", 1秒后重新下载");
                            GyUtils.Instance.StartDelayExecute(() => loadResourcePanel.StartCoroutine(LoadingFromZip(loadResourcePanel, i, true)), 1f);
                            yield break;
                        }
                        // The per-file bar follows downloadProgress; for example, 0.375 fills
                        // 37.5% of the bar and shows 37%.
                        var percent = www.downloadProgress;
                        loadResourcePanel.loadingBar.fillAmount = percent;
                        loadResourcePanel.percent.text = string.Format("{0}%", (int)(www.downloadProgress * 100));
                        yield return null;
                    }

                    switch (www.result)
                    {
                        case UnityWebRequest.Result.ConnectionError:
                        case UnityWebRequest.Result.ProtocolError:
                            Debug.LogError(www.error);
                            Debug.LogWarning("资源下载失败3: " + path + ", 1秒后重新下载");
                            GyUtils.Instance.StartDelayExecute(() => loadResourcePanel.StartCoroutine(LoadingFromZip(loadResourcePanel, i, true)), 1f);
                            yield break;
                        default:
                            long length2 = www.downloadedBytes;
                            break;
                    }
                    loadResourcePanel.label.text = GyUtils.S2T("正在读取资源");
                    // Held at 99% while the file is registered or extracted, which can take many
                    // frames.
                    loadResourcePanel.loadingBar.fillAmount = 0.99f;
                    loadResourcePanel.percent.text = "99%";
                    yield return null;
                    // xml zips stay packed and are registered with GyResourceManager. Any other
                    // .zip is extracted beside itself, and the zip is kept so its size can be
                    // compared on the next launch.
                    if (IsDirectReadZip(path))
                    {
                        GyResourceManager.LoadZipArchive(absolutePath);
                    }
                    else if (path.EndsWith(".zip"))
                    {
                        Debug.Log("解压文件: " + path);
                        yield return LoadResourcePanel.UnzipWithPath(absolutePath, loadResourcePanel);
                    }
                    // Written last, only after registration or extraction returned.
                    File.Create(cPath).Close();
                    loadResourcePanel.label.text = GyUtils.S2T("资源读取完毕");
                    loadResourcePanel.loadingBar.fillAmount = 1;
                    loadResourcePanel.percent.text = "100%";
                }
            }
            // After every entry: merge the atlas parts, then load strings, map data, asset
            // bundles, preloaded bosses and the path list, in this order. Then fade in and, 0.2 s
            // later, load LoginScene, attach the login client to "Init" and start FadeOut on
            // GyUtils rather than on the panel.
            yield return MergeSpriteAtlasZip(loadResourcePanel);
            GyUtils.LoadAllStringXml();
            CharacterLoader.LoadZMap();
            GyResourceManager.LoadAllAssetBundle();
            GyUtils.Instance.PreloadBoss();
            yield return GyResourceManager.LoadAllPathListFromLocal(loadResourcePanel);
            GyUtils.Instance.FadeIn(delegate ()
            {
                GyUtils.Instance.StartDelayExecute(delegate () {
                    SceneManager.LoadScene("LoginScene");
                    GameObject.Find("Init").AddComponent<PeltaRen.WebSocketLoginClient>();
                    PeltaRen.GyUtils.Instance.StartCoroutine(FadeOut());
                }, 0.2f);
            });
        }

        /// <summary>
        /// Concatenates the atlas parts byte for byte into one zip and extracts it. It returns at
        /// once when the list is empty or the first part is not on disk. Progress is bytes copied
        /// over the summed part sizes; for example, 6144 of 8192 bytes shows 75%.
        /// </summary>
        private static IEnumerator MergeSpriteAtlasZip(PeltaRen.LoadResourcePanel loadResourcePanel)
        {
            if (hotfixSpriteAtlasUrls.Count == 0
                || !File.Exists(Application.persistentDataPath + hotfixSpriteAtlasUrls[0]))
            {
                yield break;
            }
            loadResourcePanel.label.text = "正在合并资源";
            loadResourcePanel.loadingBar.fillAmount = 0;
            loadResourcePanel.percent.text = "0%";
            yield return null;

            byte[] buffer = new byte[2048];
            // The merged name is the first part's file name with its last extension replaced by
            // ".zip"; for example, a first part named atlas.z01 gives atlas.zip.
            string filePath = Application.persistentDataPath + System.IO.Path.GetFileNameWithoutExtension(hotfixSpriteAtlasUrls[0]) + ".zip";
            string filePath2 = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(filePath2))
            {
                Directory.CreateDirectory(filePath2);
            }

            long totalLen = 0, readedLen = 0;
            for (int i = 0, length = hotfixSpriteAtlasUrls.Count; i < length; i++)
            {
                var fileInfo = new FileInfo(Application.persistentDataPath + hotfixSpriteAtlasUrls[i]);
                totalLen += fileInfo.Length;
            }

            using (FileStream output = File.Create(filePath))
            {
                int i = 0;
                int length = hotfixSpriteAtlasUrls.Count;
                while (i < length)
                {
                    int count;
                    using (FileStream input = File.OpenRead(Application.persistentDataPath + hotfixSpriteAtlasUrls[i]))
                    {
                        while (0 < (count = input.Read(buffer, 0, buffer.Length)))
                        {
                            output.Write(buffer, 0, count);
                            readedLen += count;
                            // Yields after every block of up to 2048 bytes, so copying spreads
                            // over one frame per block and the bar updates each time.
                            yield return null;
                            var percent = (float)readedLen / totalLen;
                            loadResourcePanel.label.text = "正在合并资源";
                            loadResourcePanel.loadingBar.fillAmount = percent;
                            loadResourcePanel.percent.text = string.Format("{0}%", (int)(percent * 100));
                        }
                    }
                    ++i;
                }
            }

            yield return UnzipWithPath(filePath, loadResourcePanel);
        }
        /// <summary>
        /// True for paths ending in "xml.zip" and for the xml patch of the current AREA. These are
        /// registered as archives rather than extracted. With AREA "x", "/wzXml/xmlPatch_x.zip"
        /// matches, but another area's patch does not.
        /// </summary>
        public static bool IsDirectReadZip(string path)
        {
            return path.EndsWith("xml.zip") || path.EndsWith(string.Format("xmlPatch_{0}.zip", PeltaRen.GlobalConstants.AREA));
        }
        /// <summary>
        /// Alternative download sequence driven by the resource service. For each entry it asks for
        /// the file length and compares it with the length stored in the ini under the entry's
        /// path. On a mismatch it downloads through a redirect into memory, writes the zip,
        /// extracts it, stores the length and deletes the zip.
        /// </summary>
        private static IEnumerator Loading(PeltaRen.LoadResourcePanel loadResourcePanel)
        {
            int i = 0;
            int length = zipResourceUrls.Count;
            for (; i < length; i++)
            {
                string path = zipResourceUrls[i];
                string absolutePath = Application.persistentDataPath + path;
                loadResourcePanel.label.text = "正在校验资源";
                loadResourcePanel.loadingBar.fillAmount = 0;
                loadResourcePanel.percent.text = "0%";
                // Shows progress as "current/total", for example "3/7", instead of a percentage.
                loadResourcePanel.totalCount.text = string.Format("{0}/{1}", i + 1, length);
                yield return null;
                UnityWebRequest www;
                // This method deletes each zip after extraction, so a zip left on disk means an
                // earlier run stopped partway. It is removed and fetched again without the size
                // check.
                if (File.Exists(absolutePath))
                {
                    File.Delete(absolutePath);
                }
                else
                {
                    www = UnityWebRequest.Get("http://resource.example/uni-id-cf?action=getResourceFileLength&relativePath=" + path);
                    yield return www.SendWebRequest();
                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        PeltaRen.GyUtils.Instance.AlertBlueOK("资源校验异常: " + path + ", 请检查网络是否正常后尝试重新启动客户端, 如果依然无法解决请联系管理员");
                        yield break;
                    }
                    JSONObject backJsonObj = new JSONObject(www.downloadHandler.text);
                    // The service answers with JSON whose file_length field holds the size to
                    // compare against.
                    long fileLen = (long)backJsonObj["file_length"];
                    long localLength = 0;
                    PeltaRen.IniFile.ReadOrWrite(iniParser => {
                        localLength = iniParser.ReadValue("Game", path, 0L);
                    });
                    // A matching stored length skips the entry. That value is written only after a
                    // successful extraction, so an interrupted entry is fetched again.
                    if (fileLen == localLength)
                    {
                        continue;
                    }
                }
                FileInfo fileInfo = new FileInfo(absolutePath);
                if (!fileInfo.Directory.Exists)
                {
                    fileInfo.Directory.Create();
                }
                loadResourcePanel.label.text = "正在下载资源";
                string url = "http://resource.example/uni-id-cf?action=redirectRealResourcePath&relativePath=" + path;
                www = UnityWebRequest.Get(url);
                www.SendWebRequest();
                if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
                {
                    PeltaRen.GyUtils.Instance.AlertBlueOK("资源下载失败: " + path + ", 请尝试重新启动客户端, 如果依然无法解决请联系管理员");
                    yield break;
                }
                while (!www.isDone)
                {
                    float percent = www.downloadProgress;
                    loadResourcePanel.loadingBar.fillAmount = percent;
                    loadResourcePanel.percent.text = string.Format("{0}%", (int)(www.downloadProgress * 100));
                    yield return null;
                }
                // The whole body is held in memory, then written to disk before extraction.
                byte[] data = www.downloadHandler.data;
                File.WriteAllBytes(absolutePath, data);
                yield return UnzipWithPath(absolutePath, loadResourcePanel);
                PeltaRen.IniFile.ReadOrWrite(iniParser => {
                    // Stores the downloaded byte count under the entry's path as key, which the
                    // next run compares with file_length.
                    iniParser.WriteValue("Game", path, data.Length);
                });
                File.Delete(absolutePath);
                yield return null;
                loadResourcePanel.label.text = "资源解压完毕";
                loadResourcePanel.loadingBar.fillAmount = 1;
                loadResourcePanel.percent.text = "100%";
            }
            yield return GyResourceManager.LoadAllPathListFromLocal(loadResourcePanel);
            GyUtils.Instance.FadeIn(delegate ()
            {
                GyUtils.Instance.StartDelayExecute(delegate () {
                    CharacterLoader.LoadZMap();
                    GyResourceManager.LoadAllAssetBundle();
                    SceneManager.LoadScene("LoginScene");
                    GameObject.Find("Init").AddComponent<PeltaRen.WebSocketLoginClient>();
                    PeltaRen.GyUtils.Instance.StartCoroutine(FadeOut());
                }, 0.2f);
            });
        }

        /// <summary>
        /// Started once the login scene is requested. It hooks focus changes to stop the local
        /// player's attack and writes FirstEnterGame false, so the Wi-Fi prompt no longer appears.
        /// It then waits for LoginScene to load and, after 0.2 s, fades the overlay from opaque
        /// black to clear over 0.3 s before disabling it.
        /// </summary>
        private static IEnumerator FadeOut()
        {
            // Fires on both gaining and losing focus, and does nothing while no player data is
            // found.
            Application.focusChanged += (bool isFocus) => {
                PeltaRen.CharacterBean player = GyUtils.Instance.FindMyPlayerData();
                if (null == player) return;
                (player.GetComponent<PeltaRen.CharacterLoader>().hotFixEx as CharacterLoader).StopAttack();
            };
            PeltaRen.IniFile.ReadOrWrite(iniParser => {
                iniParser.WriteValue("Game", "FirstEnterGame", false); //首次进入游戏
            });
            Scene loginScene = SceneManager.GetSceneByName("LoginScene");
            // Polled once per frame, because LoadScene finishes loading on a later frame.
            while (!loginScene.isLoaded)
            {
                yield return null;
            }
            GyUtils.Instance.StartDelayExecute(() =>
            {
                var mask = GameObject.Find("FrameCanvas/ShaderOverflowPanel/center").GetComponent<Image>();
                GyUtils.Instance.Transition((percent) =>
                {
                    // Unity's null check covers the overlay object being destroyed while the
                    // transition runs.
                    if (null == mask)
                    {
                        return;
                    }
                    // Alpha is 1 - percent; for example, percent 0.25 gives alpha 0.75.
                    mask.color = new Color(0, 0, 0, 1 - percent);
                }, 0.3f, () => {
                    if (null == mask)
                    {
                        return;
                    }
                    mask.enabled = false;
                });
            }, 0.2f);
        }

        /// <summary>
        /// Extracts every entry into the zip's own folder, one entry per frame, hiding the overall
        /// counter meanwhile. Progress is (i+1)/count; for example, entry index 2 of 8 shows 37%.
        /// After wzResourceAll.zip it records in the ini that extraction happened, and the static
        /// constructor reads that record to stop queuing the file.
        /// </summary>
        public static IEnumerator UnzipWithPath(string zipPath /*uncompress: /wzXml/xml.zip, 解压前zip文件的位置: Application.persistentDataPath + path*/, PeltaRen.LoadResourcePanel loadResourcePanel)
        {
            loadResourcePanel.totalCount.enabled = false;
            loadResourcePanel.label.text = GyUtils.S2T("正在解压资源");
            loadResourcePanel.loadingBar.fillAmount = 0;
            loadResourcePanel.percent.text = "0%";
            yield return null;
            // Entry paths are resolved against this folder, so "/wzResource/wzResource.zip"
            // extracts under persistentDataPath/wzResource.
            string parentDirectory = Path.GetDirectoryName(zipPath);
            ZipArchive zipArchive = ZipFile.OpenRead(zipPath);
            var list = zipArchive.Entries;
            int length = list.Count;
            for (int i = 0; i < length; i++)
            {
                float percent = (i + 1f) / length;
                ZipArchiveEntry item = list[i];
                UnzipFile(item, parentDirectory);
                yield return null;
                loadResourcePanel.label.text = GyUtils.S2T("正在解压资源");
                loadResourcePanel.loadingBar.fillAmount = percent;
                loadResourcePanel.percent.text = string.Format("{0}%", (int)(percent * 100));
            }
            zipArchive.Dispose();

            if (zipPath.EndsWith("wzResourceAll.zip"))
            {
                PeltaRen.IniFile.ReadOrWrite(ini => { 
                    ini.WriteValue("Game", "isUnzipWithPathWzResourceAll", true);
                });
            }
            loadResourcePanel.totalCount.enabled = true;
        }
        /// <summary>
        /// Skips zero-length entries, which covers folder entries and empty files. It creates the
        /// target's parent folder, then overwrites any existing file.
        /// </summary>
        private static void UnzipFile(ZipArchiveEntry zipArchiveEntry, string parentDirectory)
        {
            long entryLength = zipArchiveEntry.Length;
            if(0 == entryLength)
            {
                return;
            }
            // FullName keeps the entry's internal folders, so the archive's layout is reproduced
            // on disk.
            string path = parentDirectory +"/" + zipArchiveEntry.FullName;
            FileInfo fileInfo = new FileInfo(path);
            if (!fileInfo.Directory.Exists)
            {
                fileInfo.Directory.Create();
            }
            zipArchiveEntry.ExtractToFile(path, true);
        }
    }
}
