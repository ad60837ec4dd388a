/*
 * Singleton hot-fix helper. It hands coroutines and sound playback to the main project's
 * PeltaRen.GyUtils, converts text to traditional Chinese for the Taiwan build, and gives
 * server-synced time. Wz data is read synchronously from zip files, converted from XML to
 * JSONObject and cached in GyResourceManager.XML_CACHE. GetImage builds placeholder sprites sized
 * from those Wz canvas entries and caches them. It also finds players, mobs, NPCs, portals and
 * skill items by walking the live scene, and appends lines to the chat box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace HotFix_Project
{
    /// <summary>
    /// GyUtils: 单例, 协程, 繁体转换, 服务器时间, 资源(Wz JSON/图片/声音), 场景查找
    /// </summary>
    public partial class GyUtils
    {
        /// <summary>
        /// Created when the type is first used; the private constructor keeps it the only instance.
        /// </summary>
        private static readonly GyUtils instance = new GyUtils();

        public static GyUtils Instance
        {
            get { return instance; }
        }

        private GyUtils() { }

        /// <summary>本地资源根目录</summary>
        private string resourcePath
        {
            get { return Application.persistentDataPath; }
        }

        /// <summary>100: 分页按钮调整的循环上限, 也是职业 id 的除数(百位为职业系)</summary>
        public const int PET_BUFF_ID = 100;

        /// <summary>音量(ini Game/audioVolume)</summary>
        public static float audioVolume = 1.0f;

        /// <summary>镜头大小(ini Game/resolution)</summary>
        public static float resolution = 300.0f;

        #region 繁体

        /// <summary>
        /// Null until first read. The ini value is read once and cached, and the setter overrides
        /// it for the rest of the run.
        /// </summary>
        private static bool? tw;

        /// <summary>台服(繁体)版本: ini Game/isTw, 默认 false</summary>
        public static bool isTw
        {
            get
            {
                if (null == tw)
                {
                    bool value = false;
                    IniFile.ReadOrWrite(ini => { value = ini.ReadValue("Game", "isTw", false); });
                    tw = value;
                }
                return tw.Value;
            }
            set { tw = value; }
        }

        /// <summary>简体转繁体(仅台服)</summary>
        public static string S2T(string text)
        {
            // Null and empty strings come back unchanged, and nothing changes outside the Taiwan
            // build.
            if (!isTw || string.IsNullOrEmpty(text))
            {
                return text;
            }
            return ChineseConverter.ChineseStringConverter.ToTraditional(text);
        }

        /// <summary>节点下所有 Text 简体转繁体</summary>
        public static void S2T(Transform node)
        {
            if (null == node || !isTw)
            {
                return;
            }
            // includeInactive is true, so text in hidden children is converted too.
            foreach (Text text in node.GetComponentsInChildren<Text>(true))
            {
                text.text = S2T(text.text);
            }
        }

        public static void S2T(RectTransform node)
        {
            // The cast picks the Transform overload; without it, the call would resolve to this
            // method and recurse.
            S2T((Transform)node);
        }

        public static void S2T(GameObject node)
        {
            if (null == node)
            {
                return;
            }
            S2T(node.transform);
        }

        #endregion

        #region 服务器时间

        /// <summary>服务器时间与本地 UTC 毫秒的差值(由服务器同步)</summary>
        public static long serverTimeOffset;

        /// <summary>与服务器同步的时间(毫秒)</summary>
        public static long GetServerOnOpenTime()
        {
            // Example: local UTC 1,000,000 ms with offset -500 gives 999,500. The offset starts at
            // 0, so before syncing this is the local clock.
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + serverTimeOffset;
        }

        #endregion

        #region 协程(运行在主工程的 PeltaRen.GyUtils 上)

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Coroutines run on the main project's MonoBehaviour, so they stop if that object is
            // deactivated or destroyed.
            return PeltaRen.GyUtils.Instance.StartCoroutine(routine);
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            PeltaRen.GyUtils.Instance.StopCoroutine(coroutine);
        }

        /// <summary>延迟执行</summary>
        public Coroutine StartDelayExecute(Action action, float seconds)
        {
            return StartCoroutine(DelayExecute(action, seconds));
        }

        private static IEnumerator DelayExecute(Action action, float seconds)
        {
            // WaitForSeconds uses scaled time, so a time scale of 0 holds the action back
            // indefinitely.
            yield return new WaitForSeconds(seconds);
            action();
        }

        /// <summary>在 seconds 秒内把 0→1 传给 t01, 结束后执行 done</summary>
        public Coroutine Transition(Action<float> t01, float seconds, Action done = null)
        {
            return StartCoroutine(TransitionRoutine(t01, seconds, done));
        }

        private static IEnumerator TransitionRoutine(Action<float> t01, float seconds, Action done)
        {
            float time = 0;
            // Calls t01 once per frame with the elapsed fraction, starting at 0, and always ends
            // with exactly 1 before done. Example: 0.5 s at 0.2 s per frame passes 0, 0.4, 0.8,
            // then 1. With seconds of 0 or less, only t01(1) runs.
            while (time < seconds)
            {
                t01(time / seconds);
                yield return null;
                time += Time.deltaTime;
            }
            t01(1f);
            done?.Invoke();
        }

        #endregion

        #region 资源

        /// <summary>正在加载中的路径</summary>
        public static readonly HashSet<string> HANDING_PATH_CACHE = new HashSet<string>();

        /// <summary>读取 Wz 节点: xml 压缩包(patch优先)中的 Wz xml 转为 JSON, 不存在时回调 null; 同步执行</summary>
        public void GetJSON(string wzPath, Action<JSONObject> callback, bool cache)
        {
            JSONObject json;
            // A cache hit skips the zip entirely. Missing paths, and reads with cache false, are
            // not stored, so they are read again on every call.
            if (!GyResourceManager.XML_CACHE.TryGetValue(wzPath, out json))
            {
                HANDING_PATH_CACHE.Add(wzPath);
                byte[] data = GyResourceManager.GetFileDataFromZip(wzPath);
                HANDING_PATH_CACHE.Remove(wzPath);
                if (null != data)
                {
                    // The data is UTF-8 XML, and its root element becomes the returned object.
                    json = WzXmlToJson(XElement.Parse(Encoding.UTF8.GetString(data)));
                    if (cache)
                    {
                        GyResourceManager.XML_CACHE[wzPath] = json;
                    }
                }
                else
                {
                    Debug.LogWarning("Wz节点不存在: " + wzPath);
                }
            }
            // json is null when the path is missing, so callbacks must handle null.
            callback?.Invoke(json);
        }

        /// <summary>
        /// Wz xml 节点转 JSON: imgdir/canvas/vector/extended 为对象(canvas 带 width/height, vector 为 x/y), int/short/long/float/double 为数字, string/uol 为字符串
        /// </summary>
        private static JSONObject WzXmlToJson(XElement element)
        {
            JSONObject json = JSONObject.Create();
            // Attributes other than name and value, such as a canvas's width and height or a
            // vector's x and y, become JSON values parsed from their text.
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (name != "name" && name != "value")
                {
                    json.AddField(name, new JSONObject(attribute.Value));
                }
            }
            foreach (XElement child in element.Elements())
            {
                string name = (string)child.Attribute("name");
                string value = (string)child.Attribute("value");
                // Numeric types parse their value text as a JSON number, and string and uol keep
                // the raw text. Every other element, including imgdir, canvas and vector, recurses
                // into a child object under its name.
                switch (child.Name.LocalName)
                {
                    case "int":
                    case "short":
                    case "long":
                    case "float":
                    case "double":
                        json.AddField(name, new JSONObject(value));
                        break;
                    case "string":
                    case "uol":
                        json.AddField(name, value);
                        break;
                    default:
                        json.AddField(name, WzXmlToJson(child));
                        break;
                }
            }
            return json;
        }

        /// <summary>Wz 图片(占位 Sprite, 以路径命名, 大小为 Wz canvas 的 width/height), "http"+路径同样处理; 同步回调</summary>
        public void GetImage(string path, Action<Sprite> callback)
        {
            // A leading "http" is removed, so "http/Map/x.png" and "/Map/x.png" share one cache
            // entry.
            if (path.StartsWith("http"))
            {
                path = path.Substring(4);
            }
            Sprite sprite;
            // A cached sprite that Unity has destroyed compares equal to null and is rebuilt.
            if (!GyResourceManager.IMAGE_CACHE.TryGetValue(path, out sprite) || null == sprite)
            {
                Vector2 size = WzCanvasSize(path);
                // A new texture of the canvas size with a centered pivot; only its size and name
                // come from the path.
                sprite = Sprite.Create(new Texture2D((int)size.x, (int)size.y), new Rect(0, 0, size.x, size.y), new Vector2(0.5f, 0.5f));
                sprite.name = path;
                GyResourceManager.IMAGE_CACHE[path] = sprite;
            }
            callback?.Invoke(sprite);
        }

        /// <summary>
        /// 图片路径对应的 Wz canvas 大小: /Mob/0100100/move.0.png 为 Mob/0100100.img.xml 的 move/0 (链接节点取其目标); 找不到时 1x1
        /// </summary>
        private Vector2 WzCanvasSize(string path)
        {
            string[] parts = path.TrimStart('/').Split('/');
            string last = parts[parts.Length - 1];
            // Returns 1x1 without any lookup when the path is not a .png or either zip MD5 is
            // empty.
            if (!last.EndsWith(".png") || string.IsNullOrEmpty(GyResourceManager.XML_ZIP_MD5) || string.IsNullOrEmpty(GyResourceManager.XML_PATCH_ZIP_MD5))
            {
                return Vector2.one;
            }
            parts[parts.Length - 1] = last.Substring(0, last.Length - 4);
            // Tries the longest prefix first. For /Mob/0100100/move.0.png it tries
            // /Mob/0100100.img.xml and walks move then 0; if that file is absent, it tries
            // /Mob.img.xml and walks 0100100, move, 0.
            for (int i = parts.Length - 1; i >= 1; i--)
            {
                string file = "/" + string.Join("/", parts, 0, i) + ".img.xml";
                // Checking the cache first lets cached files skip the zip read.
                if (!GyResourceManager.XML_CACHE.ContainsKey(file) && null == GyResourceManager.GetFileDataFromZip(file))
                {
                    continue;
                }
                JSONObject node = null;
                GetJSON(file, root => node = root, true);
                foreach (string name in string.Join(".", parts, i, parts.Length - i).Split('.'))
                {
                    // GetRealNode is applied before each step and once at the end, so link nodes
                    // along the path are followed. A null at any step gives 1x1.
                    node = GetRealNode(node);
                    node = null == node ? null : node[name];
                }
                node = GetRealNode(node);
                // Each side is at least 1, e.g. width 0 becomes 1, so the texture size is always
                // valid.
                return null != node && node.HasField("width") && node.HasField("height") ? new Vector2(Mathf.Max(1, (float)node["width"]), Mathf.Max(1, (float)node["height"])) : Vector2.one;
            }
            return Vector2.one;
        }

        /// <summary>播放 Resources 中的声音 Sound/{path}("UI/BtMouseClick"), 缓存在 AUDIO_CACHE; 没有该声音时不播放</summary>
        public void PlayResourceAudio(string path)
        {
            AudioClip clip;
            // Missing clips are not cached, so Resources.Load runs again on each call, and
            // PlayEffectAudio ignores the null.
            if (!GyResourceManager.AUDIO_CACHE.TryGetValue(path, out clip) || null == clip)
            {
                clip = Resources.Load<AudioClip>("Sound/" + path);
                if (null != clip)
                {
                    GyResourceManager.AUDIO_CACHE[path] = clip;
                }
            }
            PlayEffectAudio(clip);
        }

        /// <summary>播放 Wz 声音("/Game/Jump", GetAudio)</summary>
        public void PlayHttpAudio(string wzPath)
        {
            // Plays only if GetAudio calls back with a clip; a null clip is skipped.
            GetAudio(wzPath, PlayEffectAudio);
        }

        public void PlayHttpAudio(string wzPath, Vector3 position)
        {
            PlayHttpAudio(wzPath);
        }

        /// <summary>音效: 在协程宿主(PeltaRen.GyUtils)的 AudioSource 上播放, 音量同背景音乐</summary>
        private static void PlayEffectAudio(AudioClip clip)
        {
            if (null == clip)
            {
                return;
            }
            // All effects share one AudioSource, added on first use. Play on it restarts with the
            // new clip, so a newer effect cuts off the one before.
            GameObject host = PeltaRen.GyUtils.Instance.gameObject;
            AudioSource audioSource = host.GetComponent<AudioSource>();
            if (null == audioSource)
            {
                audioSource = host.AddComponent<AudioSource>();
            }
            audioSource.clip = clip;
            // Volume is read on each play, so a change to audioVolume applies from the next sound.
            audioSource.volume = audioVolume;
            audioSource.Play();
        }

        #endregion

        #region 聊天框

        /// <summary>聊天框追加一行, 没有聊天框时输出日志</summary>
        public void PushChatBoxMessage(string message, Color? color = null, Color backgroundColor = default)
        {
            GameObject uiCanvas = GameObject.Find("UICanvas");
            Transform scrollView = null == uiCanvas ? null : uiCanvas.transform.Find("CharUI/BottomStat/Left/CharTarget/PlayerChatScrollView");
            ScrollRect scrollRect = null == scrollView ? null : scrollView.GetComponent<ScrollRect>();
            // Falls back to the log when the canvas, the path, the ScrollRect or its content is
            // missing.
            if (null == scrollRect || null == scrollRect.content)
            {
                Debug.Log(message);
                return;
            }
            Transform parent = scrollRect.content;
            // default(Color) is transparent black (0,0,0,0), so exactly that color means no
            // background.
            if (default(Color) != backgroundColor)
            {
                // 一个节点只能有一个 Graphic: 背景色放在包住文字的节点上
                GameObject background = LoadImageNode(parent, "Background");
                background.GetComponent<Image>().color = backgroundColor;
                // The layout group lays out the text child added next inside the background.
                background.AddComponent<VerticalLayoutGroup>();
                parent = background.transform;
            }
            Text text = LoadTextMeshProUGUINode(parent, message);
            // A null color gives white.
            text.color = color ?? Color.white;
        }

        #endregion

        #region 场景查找

        /// <summary>场景中 uid 对应的角色数据</summary>
        public CharacterBean FindPlayerData(string uid)
        {
            if (null == uid)
            {
                return null;
            }
            // FindObjectsOfType skips inactive objects and scans the whole scene on each call;
            // when uids repeat, the first match wins.
            foreach (CharacterBean characterBean in Object.FindObjectsOfType<CharacterBean>())
            {
                if (uid == (string)characterBean.uid)
                {
                    return characterBean;
                }
            }
            return null;
        }

        public GameObject FindPlayer(string uid)
        {
            CharacterBean characterBean = FindPlayerData(uid);
            return null == characterBean ? null : characterBean.gameObject;
        }

        /// <summary>频道内的角色编号(角色数据中的 index, 在 CharacterBeanEx.index)</summary>
        public GameObject FindPlayer(short channelPlayerId)
        {
            foreach (CharacterBean characterBean in Object.FindObjectsOfType<CharacterBean>())
            {
                // Players whose hotFixEx is not a CharacterBeanEx are skipped.
                CharacterBeanEx ex = characterBean.hotFixEx as CharacterBeanEx;
                if (null != ex && channelPlayerId == ex.index)
                {
                    return characterBean.gameObject;
                }
            }
            return null;
        }

        public CharacterBean FindMyPlayerData()
        {
            return FindPlayerData(GlobalCache.SelectedCharacterUid);
        }

        public GameObject FindMyPlayer()
        {
            return FindPlayer(GlobalCache.SelectedCharacterUid);
        }

        private static T[] FindInGamePanel<T>()
        {
            GameObject gamePanel = GameObject.Find("GameCanvas/GamePanel");
            // A missing GamePanel gives an empty array, so the finders return null. Inactive
            // objects under it are not included.
            return null == gamePanel ? new T[0] : gamePanel.GetComponentsInChildren<T>();
        }

        /// <summary>按地图内编号查找怪物</summary>
        public PeltaRen.Mob FindMob(int index)
        {
            foreach (PeltaRen.Mob mob in FindInGamePanel<PeltaRen.Mob>())
            {
                if (index == mob.index)
                {
                    return mob;
                }
            }
            return null;
        }

        public PeltaRen.Mob FindMobById(int mobId)
        {
            foreach (PeltaRen.Mob mob in FindInGamePanel<PeltaRen.Mob>())
            {
                if (mobId == mob.id)
                {
                    return mob;
                }
            }
            return null;
        }

        public PeltaRen.Npc FindNpc(int npcId)
        {
            foreach (PeltaRen.Npc npc in FindInGamePanel<PeltaRen.Npc>())
            {
                // Copies of an NPC are skipped, so only a non-copy with the id is returned.
                if (npcId == npc.id && !npc.isCopy)
                {
                    return npc;
                }
            }
            return null;
        }

        /// <summary>按传送点名(pn)查找</summary>
        public RectTransform FindPortal(string pn)
        {
            GameObject portal = GameObject.Find("GameCanvas/GamePanel/portal");
            if (null == portal)
            {
                return null;
            }
            // Only direct children of the portal node are checked, by exact name.
            foreach (Transform child in portal.transform)
            {
                if (pn == child.name)
                {
                    return child as RectTransform;
                }
            }
            return null;
        }

        /// <summary>技能面板中各转职的 ScrollView 内容节点</summary>
        public static Transform[] FindSkillPanelScrollViewContents()
        {
            // Always five slots, for ScrollView_0 to ScrollView_4. An entry is null when UICanvas
            // or that path is missing.
            Transform[] contents = new Transform[5];
            GameObject uiCanvas = GameObject.Find("UICanvas");
            if (null == uiCanvas)
            {
                return contents;
            }
            for (int i = 0; i < contents.Length; i++)
            {
                contents[i] = uiCanvas.transform.Find($"CharUI/SkillPanel/ScrollView_{i}/Viewport/Content");
            }
            return contents;
        }

        /// <summary>技能面板中的技能; validateLevel 时未学会(等级 0)返回 null</summary>
        public PeltaRen.SkillItem FindSkillItem(int skillId, bool validateLevel = true)
        {
            foreach (Transform content in FindSkillPanelScrollViewContents())
            {
                if (null == content)
                {
                    continue;
                }
                // Inactive items are included, so skills on hidden tabs are found. The first item
                // with the id decides, even when it fails the level check.
                foreach (PeltaRen.SkillItem skillItem in content.GetComponentsInChildren<PeltaRen.SkillItem>(true))
                {
                    if (skillId == skillItem.skillId)
                    {
                        // Example: level 0 with validateLevel gives null; with validateLevel
                        // false, the item is returned anyway.
                        return validateLevel && skillItem.skillLevel <= 0 ? null : skillItem;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
