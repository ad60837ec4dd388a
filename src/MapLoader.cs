/*
 * Builds one map scene from its JSON description and sets up the UI around it. Constructing a
 * MapLoader makes it the static Instance and resets the minimap mapping. LoadAll then clears the
 * game panel and calls LoadMap, which fetches the map JSON and runs LoadAction in the callback,
 * and LoadUI, which builds either the login screen (map id -1) or the in-game CharUI. LoadAction
 * fills the game panel in a fixed order: info, minimap, back backgrounds, layers 0 to 7,
 * footholds, ladders, portals, front backgrounds, effect roots and seats. Many results go into
 * static fields, which hold only the most recently loaded map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Cinemachine;
using TouchControlsKit;

namespace HotFix_Project {
    /// <summary>
    /// Per-map state is kept in instance fields: atlases, the foothold table and the damage-number
    /// root. State shared across maps is kept in statics, which each new loader and each LoadAll
    /// overwrite. The static Instance always points to the last constructed loader, whether or not
    /// it has finished loading.
    /// </summary>
    public class MapLoader {
        /// <summary>
        /// Parent of every map node this loader creates, and the object whose children LoadAll
        /// returns to the pool. It also carries the AudioSource that PlayBGM uses.
        /// </summary>
        readonly GameObject gamePanel;
        /// <summary>
        /// Set once per loader in the constructor from GyUtils.GuidToLongID and does not depend on
        /// the map id.
        /// </summary>
        public readonly long guid;
        /// <summary>
        /// Read by LoadInfo from info.fieldLimit, and 0 when that field is absent.
        /// </summary>
        public int fieldLimit;//操作限制，用以判定这个地图能否进行飞翔，召唤，传送门等操作
        /// <summary>
        /// Copied into GlobalCache.MapId in the constructor. The value -1 selects the login setup
        /// in LoadMap, LoadUI and LoadMiniMap.
        /// </summary>
        public static int mapId;

        /// <summary>
        /// LoadMiniMap computes this as the minimap canvas width divided by the map width. The
        /// constructor resets it to 0, so a map without minimap data keeps 0.
        /// </summary>
        public static float miniMapScaleX = 0;//小地图X坐标对玩家坐标的比例
        public static float miniMapScaleY = 0;
        public static Vector2 miniMapOrigin = Vector2.zero;//小地图的坐标重合点，表示地图坐标和小地图坐标重合的那个点

        /// <summary>
        /// Written twice during one load: LoadInfo sets it from the VR bounds when VRTop exists,
        /// then LoadMiniMap overwrites it with miniMap.width when a minimap exists. The minimap
        /// value wins when both are present.
        /// </summary>
        public static float mapWidth;//地图宽度,从缩略图中读到,(过渡)
        public static float mapHeight;//地图高度

        //测试结果,VR的数值和实际在未进入地图时的不一致，仅供参考用
        public bool isHave_VRTop;//地图坐标偏移,让视图中心与地图中心对齐
        /// <summary>
        /// After LoadInfo, vrTop and vrBottom hold the negated file values, matching the flipped y
        /// used for positions in this loader. vrLeft and vrRight keep the values as read.
        /// </summary>
        public float vrTop;
        public float vrBottom;
        public float vrLeft;
        public float vrRight;

        /// <summary>
        /// Set by LoadMiniMap to whether the map JSON has a miniMap node. It is left unchanged on
        /// the login map and when CharUI is absent, because LoadMiniMap returns before reaching the
        /// assignment.
        /// </summary>
        public static bool isHaveMiniMap;
        /// <summary>
        /// isTown, isSwim and returnMap come from the info node in LoadInfo. When their fields are
        /// absent they default to false, false and 999999999.
        /// </summary>
        public static bool isTown;
        public static bool isSwim;
        public static int returnMap;

        /// <summary>
        /// LoadAll resets the four bounds to inverted extremes (left 32767, right -32768, top
        /// -32768, bottom 32767) so the first foothold replaces each one. topMost and bottomMost
        /// are taken over negated y, so topMost is the largest -y seen.
        /// </summary>
        public static float leftMost; //最左边的Foothold的x
        public static float rightMost;//最右边的Foothold的x
        public static float topMost;  //最上边的Foothold的y
        public static float bottomMost;//最下边的Foothold的y

        /// <summary>
        /// Captured once in the constructor from GyUtils.GetViewportSize. LoadBackground does not
        /// use this field; it reads a fresh size into a local of the same name.
        /// </summary>
        public static Vector2 viewportSize;

        /// <summary>
        /// Static atlases created once and shared by every map. The drop, mob and animation atlases
        /// are different: the constructor makes them again for each loader.
        /// </summary>
        public static readonly GyDenamicSpriteAtlas minimapSpriteAtlas = new GyDenamicSpriteAtlas("minimap", 1024);
        public static readonly GyDenamicSpriteAtlas inventorySpriteAtlas = new GyDenamicSpriteAtlas("inventory", 1024);

        /// <summary>
        /// 是否锁定角色垂直移动
        /// <para>默认为true，退出BossBattle时设置为true，进入BossBattle时设置为false</para>
        /// </summary>
        public bool canBackVerticalMove = true;

        /// <summary>
        /// 地图中的foothold通用保存地，可用于定位某一具体值
        /// </summary>
        public readonly Foothold[] footholdList = new Foothold[4096];

        /// <summary>
        /// 显示伤害的根节点
        /// </summary>
        RectTransform showHeadNumberRoot;

        /// <summary>
        /// 显示伤害的根节点
        /// </summary>
        public RectTransform ShowHeadNumberRoot { get { return showHeadNumberRoot; } }

        /// <summary>
        /// Replaced on every constructor call, before any loading starts. Instance can therefore
        /// refer to a loader whose IsLoaded is still false.
        /// </summary>
        static MapLoader instance;

        public static MapLoader Instance { get { return instance; } }

        /// <summary>
        /// Becomes true only in LoadMap's delayed callback, after LoadAction and the caller's
        /// loadedAction have run. Nothing in this class sets it back to false.
        /// </summary>
        bool isLoaded;

        public bool IsLoaded { get { return isLoaded; } }

        /// <summary>
        /// 地图加载
        /// </summary>
        /// <param name="mapId"></param>
        public MapLoader(int mapId) : this(GameObject.Find("GamePanel"), mapId) {
        }

        /// <summary>
        /// Created only in LoadUI's login branch, so it stays null until the login map (id -1) has
        /// been loaded once. Each later login load creates a new Pool object and replaces this
        /// reference.
        /// </summary>
        static Transform pool;

        public static Transform Pool { get { return pool; } }

        /// <summary>
        /// Per-map atlases named after the map id with 4096 as the second argument. For example,
        /// map 100000000 gives "100000000_drop", "100000000_mob" and "100000000_animation".
        /// </summary>
        readonly GyDenamicSpriteAtlas dropSpriteAtlas;
        readonly GyDenamicSpriteAtlas mobSpriteAtlas;
        readonly GyDenamicSpriteAtlas animationSpriteAtlas;

        public GyDenamicSpriteAtlas DropSpriteAtlas { get { return dropSpriteAtlas; } }
        public GyDenamicSpriteAtlas MobSpriteAtlas { get { return mobSpriteAtlas; } }
        public GyDenamicSpriteAtlas AnimationSpriteAtlas { get { return animationSpriteAtlas; } }

        /// <summary>
        /// 地图加载
        /// </summary>
        /// <param name="gamePanel"></param>
        /// <param name="mapId"></param>
        public MapLoader(GameObject gamePanel, int mapId) {
            // Static state is rewritten here, before LoadAll runs. Anything that reads mapId,
            // GlobalCache.MapId or the minimap mapping between construction and loading already
            // sees the new map, with the mapping zeroed.
            MapLoader.mapId = mapId;
            this.gamePanel = gamePanel;
            guid = GyUtils.GuidToLongID();
            GlobalCache.MapId = mapId;
            instance = this;
            // Zeroing the mapping means a map with no miniMap node keeps scale 0 and origin (0,0)
            // instead of the previous map's values, because LoadMiniMap returns before writing
            // them.
            miniMapScaleX = 0f;
            miniMapScaleY = 0f;
            miniMapOrigin = Vector2.zero;
            // Taken once here; later changes to the viewport are not reflected in this static.
            viewportSize = GyUtils.GetViewportSize();
            // The atlas names embed mapId, so atlases built for different maps get different
            // names, e.g. 12345 gives "12345_mob".
            dropSpriteAtlas = new GyDenamicSpriteAtlas(mapId + "_drop", 4096);
            mobSpriteAtlas = new GyDenamicSpriteAtlas(mapId + "_mob", 4096);
            animationSpriteAtlas = new GyDenamicSpriteAtlas(mapId + "_animation", 4096);
        }

        public void ApplyAll() {
        }

        /// <summary>
        /// 进入地图
        /// </summary>
        /// <param name="loadedAction">地图加载显示完成后的操作</param>
        public void LoadAll(Action loadedAction = null) {
            // The reset must come before LoadMap, because LoadFoothold only ever widens these
            // bounds with Min and Max. Without it, the previous map's extremes would carry over
            // into the new walls and the border message.
            leftMost = 32767f;
            rightMost = -32768f;
            topMost = -32768f;
            bottomMost = 32767f;

            Camera.main.transform.position = Vector3.zero;
            // Returns the previous map's nodes to the pool so that the Load*FromPool calls made
            // while building the new map can reuse them.
            GyUtils.Instance.DeleteAllChildrenToPool(gamePanel);
            CharacterLoader.isInitedMyPlayerBody = false;

            // LoadMap hands the map building to GetJSON's callback. LoadUI does not depend on that
            // callback and runs as soon as LoadMap returns.
            LoadMap(loadedAction);
            LoadUI();
        }

        /// <summary>
        /// Chooses between two setups by mapId. With -1 it rebuilds the login UIPanel, hides the
        /// validation widgets, swaps the start button script, creates and prefills the node pool,
        /// and builds CharUI once. With any other id it hides the login UI and shows CharUI, sets
        /// up touch controls on mobile or in the editor, then resets the virtual camera lens and
        /// confiner.
        /// </summary>
        void LoadUI() {
            //地图UI层
            Transform uiCanvas = GameObject.Find("UICanvas").transform;
            //宠物、宝石框
            Transform frameCanvas = GameObject.Find("FrameCanvas/Frame").transform;

            //登陆
            if (-1 == mapId) {
                // Tab indices are reset before the old UIPanel is removed and a fresh one is
                // instantiated from the login prefab.
                GyUtils.ResetAllTabIndex();
                // DestroyImmediate removes the old panel at once rather than at the end of the
                // frame, so the path lookups just below cannot reach it.
                GameObject.DestroyImmediate(uiCanvas.Find("UIPanel").gameObject);
                var newUIPanel = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/LoginUI/UIPanel.prefab"), uiCanvas);
                // SetAsFirstSibling places the new panel before the other UICanvas children, so it
                // is drawn beneath them.
                newUIPanel.transform.SetAsFirstSibling();

                // Both validation widgets start hidden on every login load.
                GameObject.Find("UICanvas/UIPanel/ValidateCode").SetActive(false);
                GameObject.Find("UICanvas/UIPanel/ValidateImage").SetActive(false);

                // The common frame is shown at login; the other branch hides it again when a real
                // map loads.
                frameCanvas.Find("Common.frame").gameObject.SetActive(true);
                var goHomePage = frameCanvas.Find("Common.frame/Common.BtStart.normal.0");
                // The component qualified as global::PeltaRen.GoHomePage is removed, and the
                // GoHomePage type as resolved from this namespace is added on the same button.
                GameObject.DestroyImmediate(goHomePage.GetComponent<global::PeltaRen.GoHomePage>());
                goHomePage.gameObject.AddComponent<GoHomePage>();

                // The pool is a fresh GameObject placed at z 100 and deactivated, so anything
                // parented under it is inactive in the hierarchy.
                pool = new GameObject().transform;
                pool.name = "Pool";
                pool.position = new Vector3(0f, 0f, 100f);
                pool.gameObject.SetActive(false);
                GameObject poolGo = pool.gameObject;
                // Unless IS_IOS_AUDIT is set, the pool helpers are called 500 times for plain
                // "Panel" nodes and 500 times for image nodes with Pool as parent, so those nodes
                // exist before any map is built.
                if (!GlobalConstants.IS_IOS_AUDIT) {
                    for (int i = 0; i < 500; ++i) {
                        GyUtils.Instance.LoadNodeNotImageFromPool(poolGo, "Panel");
                    }

                    for (int i = 0; i < 500; ++i) {
                        GyUtils.Instance.LoadImageNodeFromPool(pool);
                    }
                }

                //载入CharSelect.CharUI
                if (null == uiCanvas.Find("CharUI")) {
                    // CharUI is built only the first time; on later logins the existing one is
                    // just hidden. InitCharUI's component additions and canvas shifts therefore
                    // run once per CharUI object.
                    InitCharUI();
                } else {
                    uiCanvas.Find("CharUI").gameObject.SetActive(false);
                }
            } else {
                // Entering a real map hides the login panel and the frame and shows CharUI. CharUI
                // must already exist at this point, which the login branch ensures; otherwise Find
                // returns null and the chained call throws.
                uiCanvas.Find("UIPanel").gameObject.SetActive(false);
                frameCanvas.Find("Common.frame").gameObject.SetActive(false);
                uiCanvas.Find("CharUI").gameObject.SetActive(true);

                //载入手机的轮盘和按钮
                if (Application.isMobilePlatform || Application.isEditor) {
                    // The touch-control canvas is created only when TCK has no _TCKCanvas child
                    // yet. The prefab, the saved key bindings and the saved layout are therefore
                    // applied once, and later map loads reuse the canvas and only rerun
                    // LoadChangeFaceImages.
                    Transform tck = GameObject.Find("TCK").transform;
                    var tCKCanvasTransform = tck.Find("_TCKCanvas");
                    if (null == tCKCanvasTransform) {
                        // The _tw prefab variant is chosen when GyUtils.isTw is set. Renaming the
                        // instance to _TCKCanvas lets the Find on later loads and the absolute
                        // path /TCK/_TCKCanvas below locate it.
                        var tCKCanvas = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/_TCKCanvas" + (GyUtils.isTw ? "_tw" : "") + ".prefab"), tck);
                        tCKCanvas.name = "_TCKCanvas";
                        tCKCanvasTransform = tCKCanvas.transform;
                        tCKCanvas.transform.Find("Panel/Shortcut/CustomUI").gameObject.AddComponent<CustomUI>();
                        tCKCanvas.transform.Find("Panel/FoldShortcut").gameObject.AddComponent<FoldShortcut>();
                        tCKCanvas.transform.Find("Panel/bg").gameObject.SetActive(false);


                        // Half a second later, the PointerDownAction of CharUI's BtQuick button is
                        // invoked with a null argument, as if that button had been pressed. Its
                        // handlers must therefore accept a null event.
                        GyUtils.Instance.StartDelayExecute(() => {
                            uiCanvas.Find("CharUI/BottomStat/Right/BtQuick.normal.0").GetComponent<ButtonEffect>().PointerDownAction.Invoke(null);
                        }, 0.5f);

                        //载入自定义键位
                        var dicJson = GyUtils.LoadCacheDataFromLocal("mobileKeyboard" + GlobalCache.SelectedCharacterUid) as Dictionary<string, string>;
                        // Saved bindings are stored per character under "mobileKeyboard" plus
                        // SelectedCharacterUid. Each JSON value is parsed into a KeyboardBean and
                        // written into CharacterLoader.mobileKeyboard, replacing any binding with
                        // the same key. When nothing is cached, the whole block, including the
                        // TCKInput refresh, is skipped.
                        if (dicJson != null) {
                            foreach (var item in dicJson) {
                                CharacterLoader.mobileKeyboard[item.Key] = JsonUtility.FromJson<KeyboardBean>(item.Value);
                            }
                            // The loop covers every entry in mobileKeyboard, not only those just
                            // read, so bindings already held there also get an on-screen button.
                            foreach (var item in CharacterLoader.mobileKeyboard) {
                                var keyboardBean = item.Value;
                                var shortcutRectTransform = tCKCanvasTransform.Find("Panel/RightBottomPanel/" + keyboardBean.keyName) as RectTransform;
                                // A binding whose keyName has no button under RightBottomPanel
                                // gets one cloned from the temp child. The clone is activated,
                                // named after keyName, and its TCKButton identifier is set to the
                                // same name, which the layout loop below matches against.
                                if (null == shortcutRectTransform) {//创建新的技能按键
                                    var parent = GameObject.Find("/TCK/_TCKCanvas/Panel/RightBottomPanel");
                                    var temp = parent.transform.Find("temp");
                                    var shortcutGameObject = GyUtils.Instance.InstantiateGameObject(temp.gameObject, parent);
                                    shortcutGameObject.name = keyboardBean.keyName;
                                    shortcutGameObject.SetActive(true);
                                    shortcutGameObject.GetComponent<TCKButton>().identifier = shortcutGameObject.name;
                                    shortcutRectTransform = shortcutGameObject.transform as RectTransform;
                                }
                                // Existing and newly cloned buttons alike get their icon from the
                                // binding.
                                GlobalClickHandler.ShowQuickKeyMobileIcon(shortcutRectTransform, keyboardBean);
                            }

                            //让轮盘和按钮刷新一下，不然不可用
                            TCKInput.SetActive(false);
                            TCKInput.SetActive(true);
                        }

                        //载入自定义轮盘和技能按键位置
                        IniFile.ReadOrWrite(ini => {
                            // Layout overrides live in an INI section named "_TCKCanvas_" plus the
                            // character uid, e.g. uid 42 gives _TCKCanvas_42. Its keys are the
                            // control name plus _x, _y and _scale, such as Joystick_x for the
                            // joystick.
                            var joystickRoot = tCKCanvas.transform.Find("Panel");
                            var sectionName = "_TCKCanvas_" + GlobalCache.SelectedCharacterUid;
                            //获取轮盘按钮组件
                            var TCKJoystick = joystickRoot.Find("Joystick").GetComponent<TCKJoystick>();
                            //获取轮盘的名称
                            var name = TCKJoystick.name;
                            //查看该文件是否存在自定义的轮盘设置
                            if (ini.IsKeyExists(sectionName, name + "_x")) {
                                //获取之前记录的轮盘按钮位置
                                int x = ini.ReadValue(sectionName, name + "_x", 0);
                                // Only the _x key is tested; _y is read with a default of 0, so a
                                // saved x without a saved y puts the control at y 0.
                                int y = ini.ReadValue(sectionName, name + "_y", 0);
                                //设置轮盘位置
                                var rectTransform = TCKJoystick.transform as RectTransform;
                                rectTransform.anchoredPosition = new Vector2(x, y);
                            }
                            //查看该文件是否存在自定义的轮盘设置
                            if (ini.IsKeyExists(sectionName, name + "_scale")) {
                                //获取之前记录的轮盘技能按键大小
                                float scale = (float)ini.ReadValue(sectionName, name + "_scale", 0d);
                                //设置轮盘大小
                                TCKJoystick.transform.localScale = new Vector3(scale, scale, 1);
                            }

                            //技能键位
                            foreach (var TCKButton in joystickRoot.Find("RightBottomPanel").GetComponentsInChildren<TCKButton>()) {
                                //获取技能的名称
                                name = TCKButton.name;
                                // The same position and scale rules apply to each TCKButton found
                                // under RightBottomPanel, including clones made above, matched by
                                // GameObject name.
                                if (ini.IsKeyExists(sectionName, name + "_x")) {
                                    //获取之前记录的技能按键位置
                                    int x = ini.ReadValue(sectionName, name + "_x", 0);
                                    int y = ini.ReadValue(sectionName, name + "_y", 0);
                                    //设置技能按键位置
                                    var rectTransform = TCKButton.transform as RectTransform;
                                    rectTransform.anchoredPosition = new Vector2(x, y);
                                }
                                // Scale is read as a double and narrowed to float. It is applied
                                // to x and y only, with z kept at 1.
                                if (ini.IsKeyExists(sectionName, name + "_scale")) {
                                    //获取之前记录的技能按键大小
                                    float scale = (float)ini.ReadValue(sectionName, name + "_scale", 0d);
                                    //设置技能按键大小
                                    TCKButton.transform.localScale = new Vector3(scale, scale, 1);
                                }
                            }
                        });
                    }

                    //载入更换表情的图
                    LoadChangeFaceImages(tCKCanvasTransform);
                }

                //镜头大小需重置回来
                GameObject.Find("/CM vcam1").GetComponent<CinemachineVirtualCamera>().m_Lens.OrthographicSize = GyUtils.resolution;
                // The lens size is restored first. The confiner reset is scheduled 0.05 seconds
                // later instead of running in the same call.
                GyUtils.Instance.StartDelayExecute(() => {
                    //以上CameraOutputContains双层嵌套结构需重置
                    GyUtils.ResetCinemachineConfiner();
                }, 0.05f);
            }
        }

        /// <summary>
        /// Three seconds after the call, loads seven expression images for the player's face id
        /// into children F1 to F7 of ChangeFacePanel. The face id comes from the player's
        /// CharacterLoader, or is 20000 when FindMyPlayerData returns null.
        /// </summary>
        void LoadChangeFaceImages(Transform tckCanvas) {
            GyUtils.Instance.StartDelayExecute(() => {
                var heroData = GyUtils.Instance.FindMyPlayerData();
                int face;
                if (null == heroData) {
                    face = 20000;
                } else {
                    face = heroData.GetComponent<global::PeltaRen.CharacterLoader>().face;
                }

                // Face ids are padded to eight digits. For example, 20000 becomes 00020000, so the
                // F2 entry loads /Character/Face/00020000/smile.0.face.png.
                var strFace = face.ToString().PadLeft(8, '0');
                var faceDic = new Dictionary<string, string>() {
                    { "F1", "hit" },
                    { "F2", "smile" },
                    { "F3", "troubled" },
                    { "F4", "cry" },
                    { "F5", "angry" },
                    { "F6", "bewildered" },
                    { "F7", "stunned" }
                };
                foreach (var item in faceDic) {
                    var link = "/Character/Face/" + strFace + "/" + item.Value + ".0.face.png";
                    // Each request's callback captures its own loop item, so every sprite lands in
                    // the child named by its key even if the responses arrive out of order.
                    GyUtils.Instance.GetImage(link, (sprite) => {
                        var faceTransform = tckCanvas.Find("Panel/Shortcut/Face/ChangeFacePanel/" + item.Key);
                        // One image node is created under the target child per callback, centred,
                        // then sized to the sprite's native size.
                        var image = GyUtils.Instance.LoadImageNode(faceTransform);
                        GyUtils.Instance.RectTransformCenter(image);
                        var uiImage = image.GetComponent<Image>();
                        uiImage.sprite = sprite;
                        uiImage.SetNativeSize();
                    });
                }
            }, 3f);
        }

        /// <summary>
        /// 初始化CharUI
        /// </summary>
        static void InitCharUI() {
            // Builds CharUI once and wires the login screen. It swaps the PeltaRen login scripts
            // for this namespace's ones, instantiates the CharUI prefab hidden, attaches the panel
            // button behaviours, applies mobile scaling, adds the map preview, name and message
            // widgets, hooks the quit button, and shows the pet item icons stored in the INI. Each
            // Find here expects its path to exist; a missing one ends in a NullReferenceException.
            Transform uiCanvas = GameObject.Find("/UICanvas").transform;
            // UICanvas and GameCanvas are shifted 30 units left. AnnouncementPanel is a direct
            // child of UICanvas, so moving it 30 units right cancels the parent's shift for it.
            // Because this runs once per CharUI, the shift does not accumulate.
            uiCanvas.Translate(-30f, 0f, 0f);
            GameObject.Find("/GameCanvas").transform.Translate(-30f, 0f, 0f);
            uiCanvas.Find("AnnouncementPanel").transform.Translate(30f, 0f, 0f);
            // The _tw login panel replaces the default one and is renamed UIPanel so later path
            // lookups such as UIPanel/BtnLoginDelete still resolve. The start button sprite is
            // switched to the _tw resource as well.
            if (GyUtils.isTw) {
                GameObject.DestroyImmediate(uiCanvas.Find("UIPanel").gameObject);
                var overrideUIPanel = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/LoginUI/UIPanel_tw.prefab"), uiCanvas);
                overrideUIPanel.name = "UIPanel";
                overrideUIPanel.transform.SetAsFirstSibling();

                //更换开始按钮的图片
                GameObject.Find("/FrameCanvas/Frame/Common.frame/Common.BtStart.normal.0").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/Login/Common.BtStart.normal.0");
            }

            //UIPanel
            {
                // Each block finds one login component, removes it with DestroyImmediate and adds
                // the replacement on the same GameObject. The last block replaces
                // OpenRegisterPanel with HotFix_OpenRegisterPanel. FindObjectOfType returns only
                // active objects by default, so each of these must be active at this point.
                var oldComp = GameObject.FindObjectOfType<global::PeltaRen.LoginAction>();
                GameObject go;
                {
                    go = oldComp.gameObject;
                    GameObject.DestroyImmediate(oldComp);
                    go.AddComponent<LoginAction>();
                }

                {
                    var oldComp1 = GameObject.FindObjectOfType<global::PeltaRen.EnterGame>();
                    var go1 = oldComp1.gameObject;
                    GameObject.DestroyImmediate(oldComp1);
                    go1.AddComponent<EnterGame>();
                }

                {
                    var oldComp1 = GameObject.FindObjectOfType<global::PeltaRen.SaveAccount>();
                    var go1 = oldComp1.gameObject;
                    GameObject.DestroyImmediate(oldComp1);
                    go1.AddComponent<SaveAccount>();
                }

                {
                    var oldComp1 = GameObject.FindObjectOfType<OpenRegisterPanel>();
                    var go1 = oldComp1.gameObject;
                    GameObject.DestroyImmediate(oldComp1);
                    go1.AddComponent<HotFix_OpenRegisterPanel>();
                }
                uiCanvas.Find("UIPanel/BtnLoginDelete").gameObject.AddComponent<BtnLoginDelete>();
            }

            //载入CharUI
            GameObject charUI = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/CharUI" + (GyUtils.isTw ? "_tw" : "") + ".prefab");
            // The CharUI instance starts inactive; LoadUI activates it when a real map is entered.
            GameObject charSelectCanvas = GyUtils.Instance.InstantiateGameObject(charUI, uiCanvas);
            charSelectCanvas.name = "CharUI";
            charSelectCanvas.SetActive(false);
            //预加载升级动画
            charSelectCanvas.transform.Find("CharStatPanel/Level/LevelUp").gameObject.SetActive(true);
            GyUtils.S2T(charSelectCanvas.transform.Find("CharStatPanel/Level/LevelUp"));

            //载入怪物血条
            var mobGagePanelGo = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/Map/Mob/MobGagePanel.prefab"), charSelectCanvas);
            // The mob gauge panel prefab is parented under CharUI and given its behaviour
            // component.
            mobGagePanelGo.AddComponent<MobGagePanel>();

            //quest
            charSelectCanvas.transform.Find("QuestPanel").gameObject.AddComponent<QuestPanel>();

            //调整打开mobBookPanel
            charSelectCanvas.transform.Find("BottomStat/Right/BtShort.normal.0/Panel/Menus/BtMobbook").gameObject.AddComponent<OpenMobBookPanel>();

            //gameMenu设置点击事件同EnterGame设置
            foreach (var item in charSelectCanvas.transform.Find("BottomStat/Right/BtMenu.normal.0/Panel/Menus").GetComponentsInChildren<ButtonEffect>(true)) {
                // Each entry under BtMenu's Menus, inactive ones included, gets a click handler.
                // The handler invokes PointerDownAction of the nearest ButtonEffect found from the
                // entry's parent upward, so clicking an entry also fires the owning menu button's
                // down action. The entry's own ButtonEffect is skipped because the search starts
                // at the parent.
                GyUtils.AddEventTriggerEvent(item, EventTriggerType.PointerClick, (a) => {
                    item.transform.parent.GetComponentInParent<ButtonEffect>().PointerDownAction.Invoke(null);
                });
            }

            // The same click forwarding is applied to the entries under BtShort's Menus.
            foreach (var item in charSelectCanvas.transform.Find("BottomStat/Right/BtShort.normal.0/Panel/Menus").GetComponentsInChildren<ButtonEffect>(true)) {
                GyUtils.AddEventTriggerEvent(item, EventTriggerType.PointerClick, (a) => {
                    item.transform.parent.GetComponentInParent<ButtonEffect>().PointerDownAction.Invoke(null);
                });
            }
            charSelectCanvas.transform.Find("BottomStat/Right/BtMenu.normal.0/Panel/Menus/GameMenu.BtChannel.normal.0").gameObject.AddComponent<GameMenuBtChannel>();
            charSelectCanvas.transform.Find("BottomStat/Right/BtOpenQuickNpc").gameObject.AddComponent<BtOpenQuickNpc>();

            charSelectCanvas.transform.Find("ChannelChangePanel/DragPanel").gameObject.AddComponent<ChannelChangeDragPanelOffset>();
            charSelectCanvas.transform.Find("ChannelChangePanel/bg/s/BtChange").gameObject.AddComponent<ChannelChangeBtChange>();
            charSelectCanvas.transform.Find("ChannelChangePanel/bg/s/BtCancel").gameObject.AddComponent<ChannelChangeBtCancel>();
            //聊天方式
            charSelectCanvas.transform.Find("BottomStat/Left/CharTarget/ChatType").gameObject.AddComponent<ChatType>();
            //聊天隐藏
            charSelectCanvas.transform.Find("BottomStat/Left/CharTarget/BtHideChat").gameObject.AddComponent<BtHideChat>();
            //聊天显示
            charSelectCanvas.transform.Find("BottomStat/Left/CharTarget/BtShowChat").gameObject.AddComponent<BtShowChat>();
            //攻击方式
            charSelectCanvas.transform.Find("BottomStat/Right/AttackPattern").gameObject.AddComponent<AttackPattern>();

            //快捷键界面
            {
                //小窗地图打开世界地图功能
                charSelectCanvas.transform.Find("MiniMapPanel/MapBtWorldMap").gameObject.AddComponent<MapBtWorldMap>();
                //系统选项-背景音乐音量
                charSelectCanvas.transform.Find("SysOptPanel/SysOptBackgroundAudioVolumeSlider").gameObject.AddComponent<SysOptBackgroundAudioVolumeSlider>();
                //系统选项-分辨率
                charSelectCanvas.transform.Find("SysOptPanel/SysOptResolutionSlider").gameObject.AddComponent<SysOptResolutionSlider>();
                //系统选项-清除本地资源
                charSelectCanvas.transform.Find("SysOptPanel/SysOptClearWz").gameObject.AddComponent<SysOptClearWz>();

                // The five skill tabs, named 0 to 4, each get their own SkillTab; any other tab
                // children get none.
                charSelectCanvas.transform.Find("SkillPanel/Tab/0").gameObject.AddComponent<SkillTab>();
                charSelectCanvas.transform.Find("SkillPanel/Tab/1").gameObject.AddComponent<SkillTab>();
                charSelectCanvas.transform.Find("SkillPanel/Tab/2").gameObject.AddComponent<SkillTab>();
                charSelectCanvas.transform.Find("SkillPanel/Tab/3").gameObject.AddComponent<SkillTab>();
                charSelectCanvas.transform.Find("SkillPanel/Tab/4").gameObject.AddComponent<SkillTab>();
                // Inactive children are included, so every StatUpByAp under CharStatPanel is
                // swapped, whether visible or not.
                foreach (var item in charSelectCanvas.transform.Find("CharStatPanel").GetComponentsInChildren<global::PeltaRen.StatUpByAp>(true)) {
                    var go = item.gameObject;
                    GameObject.DestroyImmediate(item);
                    go.AddComponent<StatUpByAp>();
                }
                //userList
                var tab = charSelectCanvas.transform.Find("UserListPanel/Tab");
                // Every direct child of UserListPanel/Tab gets a UserListTab, however many the
                // prefab has.
                for (int i = 0, end1 = tab.childCount; i < end1; ++i) {
                    tab.GetChild(i).gameObject.AddComponent<UserListTab>();
                }
                charSelectCanvas.transform.Find("UserListPanel/FriendList/FriendBtParty").gameObject.AddComponent<FriendBtParty>();
                charSelectCanvas.transform.Find("UserListPanel/FriendList/FriendBtAdd").gameObject.AddComponent<FriendBtAdd>();
                charSelectCanvas.transform.Find("UserListPanel/FriendList/FriendBtDelete").gameObject.AddComponent<FriendBtDelete>();
                charSelectCanvas.transform.Find("UserListPanel/FriendList/FriendBtWhisper").gameObject.AddComponent<FriendBtWhisper>();
                charSelectCanvas.transform.Find("UserListPanel/PartyList/PartyBtCreate").gameObject.AddComponent<PartyBtCreate>();
                charSelectCanvas.transform.Find("UserListPanel/PartyList/PartyBtWithdraw").gameObject.AddComponent<PartyBtWithdraw>();
                charSelectCanvas.transform.Find("UserListPanel/PartyList/PartyBtInvite").gameObject.AddComponent<PartyBtInvite>();
                charSelectCanvas.transform.Find("UserListPanel/PartyList/PartyBtKick").gameObject.AddComponent<PartyBtKick>();
                charSelectCanvas.transform.Find("UserListPanel/PartyList/PartyBtWhisper").gameObject.AddComponent<PartyBtWhisper>();
                charSelectCanvas.transform.Find("UserListPanel/PartyList/PartyBtChangeBoss").gameObject.AddComponent<PartyBtChangeBoss>();
                charSelectCanvas.transform.Find("UserListPanel/GuildList/GuildBtInvite").gameObject.AddComponent<GuildBtInvite>();
                charSelectCanvas.transform.Find("UserListPanel/GuildList/GuildBtPartyInvite").gameObject.AddComponent<GuildBtPartyInvite>();
                charSelectCanvas.transform.Find("UserListPanel/GuildList/GuildBtWhisper").gameObject.AddComponent<GuildBtWhisper>();
                charSelectCanvas.transform.Find("UserListPanel/GuildList/GuildBtKick").gameObject.AddComponent<GuildBtKick>();
                charSelectCanvas.transform.Find("UserListPanel/GuildList/GuildBtWhere").gameObject.AddComponent<GuildBtWhere>();
                charSelectCanvas.transform.Find("UserListPanel/GuildList/GuildBtPositionUp").gameObject.AddComponent<GuildBtPositionUp>();
                charSelectCanvas.transform.Find("UserListPanel/GuildList/GuildBtPositionDown").gameObject.AddComponent<GuildBtPositionDown>();
                charSelectCanvas.transform.Find("UserListPanel/GuildList/GuildBtChangeNotice").gameObject.AddComponent<GuildBtChangeNotice>();
                charSelectCanvas.transform.Find("UserListPanel/GuildList/GuildBtWithdraw").gameObject.AddComponent<GuildBtWithdraw>();
                //items
                charSelectCanvas.transform.Find("CharItemsPanel/BtCoin").gameObject.AddComponent<ItemsPanelBtCoin>();
                charSelectCanvas.transform.Find("CharItemsPanel/SortOutInventoryItemBtn").gameObject.AddComponent<SortOutInventoryItemBtn>();

                //语音操作面板
                charSelectCanvas.transform.Find("BottomStat/Left/CharTarget/SpeachToText").gameObject.AddComponent<ExPttViewController>();
                // The voice widgets get their components on every client. On non-_tw clients,
                // Volume and Microphone are hidden right after.
                charSelectCanvas.transform.Find("BottomStat/Left/CharTarget/Volume").gameObject.AddComponent<GMEVolume>();
                charSelectCanvas.transform.Find("BottomStat/Left/CharTarget/Microphone").gameObject.AddComponent<GMEMicrophone>();
                //非台服当前不接入GME语音相关
                if (!GyUtils.isTw) {
                    charSelectCanvas.transform.Find("BottomStat/Left/CharTarget/Volume").gameObject.SetActive(false);
                    charSelectCanvas.transform.Find("BottomStat/Left/CharTarget/Microphone").gameObject.SetActive(false);
                }
            }

            //手机本身分辨率不同,原因暂未知.导致panel变大.直接放大
            if (Application.isMobilePlatform || Application.isEditor) {
                //buff条后移一点
                charSelectCanvas.transform.Find("BuffIconPanel").Translate(0f, -70f, 0f);

                //cleanCharStatPanel
                charSelectCanvas.transform.Find("CharStatPanel").GetComponentInChildren<ClosePanel>(true).gameObject.AddComponent<ResetClosePanelBtn>();
                // These close buttons get ResetClosePanelBtn, as the CharStatPanel one above does.
                // ClosePanel is searched with inactive children included.
                charSelectCanvas.transform.Find("CharEquippedPanel").GetComponentInChildren<ClosePanel>(true).gameObject.AddComponent<ResetClosePanelBtn>();
                charSelectCanvas.transform.Find("CharItemsPanel").GetComponentInChildren<ClosePanel>(true).gameObject.AddComponent<ResetClosePanelBtn>();
                charSelectCanvas.transform.Find("QuestPanel").GetComponentInChildren<ClosePanel>(true).gameObject.AddComponent<ResetClosePanelBtn>();
                charSelectCanvas.transform.Find("SkillPanel").GetComponentInChildren<ClosePanel>(true).gameObject.AddComponent<ResetClosePanelBtn>();
                charSelectCanvas.transform.Find("KeyConfigPanel/KeyConfig.BtClose.normal.0").gameObject.AddComponent<ResetClosePanelBtn>();

                // One 2x scale is shared by the enlarged close buttons and AP buttons. The four AP
                // buttons are placed at x -82 with y 34, 12, -10 and -32, 22 units apart from
                // Strength down to Luck.
                Vector3 vector3 = new Vector3(2f, 2f, 2f);
                charSelectCanvas.transform.Find("CharStatPanel").GetComponentInChildren<ClosePanel>(true).transform.localScale = vector3;
                (charSelectCanvas.transform.Find("CharStatPanel/Strength/Stat.BtApUp.normal.0") as RectTransform).localScale = vector3;
                (charSelectCanvas.transform.Find("CharStatPanel/Strength/Stat.BtApUp.normal.0") as RectTransform).anchoredPosition = new Vector2(-82, 34);
                (charSelectCanvas.transform.Find("CharStatPanel/Dexterity/Stat.BtApUp.normal.0") as RectTransform).localScale = vector3;
                (charSelectCanvas.transform.Find("CharStatPanel/Dexterity/Stat.BtApUp.normal.0") as RectTransform).anchoredPosition = new Vector2(-82, 12);
                (charSelectCanvas.transform.Find("CharStatPanel/Intelligence/Stat.BtApUp.normal.0") as RectTransform).localScale = vector3;
                (charSelectCanvas.transform.Find("CharStatPanel/Intelligence/Stat.BtApUp.normal.0") as RectTransform).anchoredPosition = new Vector2(-82, -10);
                (charSelectCanvas.transform.Find("CharStatPanel/Luck/Stat.BtApUp.normal.0") as RectTransform).localScale = vector3;
                (charSelectCanvas.transform.Find("CharStatPanel/Luck/Stat.BtApUp.normal.0") as RectTransform).anchoredPosition = new Vector2(-82, -32);

                charSelectCanvas.transform.Find("CharEquippedPanel").GetComponentInChildren<ClosePanel>(true).transform.localScale = vector3;
                charSelectCanvas.transform.Find("CharItemsPanel").GetComponentInChildren<ClosePanel>(true).transform.localScale = vector3;
                charSelectCanvas.transform.Find("QuestPanel").GetComponentInChildren<ClosePanel>(true).transform.localScale = vector3;
                charSelectCanvas.transform.Find("SkillPanel").GetComponentInChildren<ClosePanel>(true).transform.localScale = vector3;
                charSelectCanvas.transform.Find("KeyConfigPanel/KeyConfig.BtClose.normal.0").transform.localScale = vector3;

                charSelectCanvas.transform.Find("UserListPanel").GetComponentInChildren<ClosePanel>(true).transform.localScale = vector3;
                charSelectCanvas.transform.Find("SysOptPanel").GetComponentInChildren<ClosePanel>(true).transform.localScale = vector3;
            }

            //NewCharPage更换隐藏到CharSelect,只是变一个位置而已
            var charSelectNew = GameObject.Find("UICanvas/UIPanel/CharSelect.BtNew.normal.0");

            // The new-character button keeps its GameObject; only the PeltaRen GoNewCharPage
            // component is replaced.
            var newBtn = charSelectNew.GetComponent<global::PeltaRen.GoNewCharPage>();
            GameObject.DestroyImmediate(newBtn);
            charSelectNew.AddComponent<GoNewCharPage>();

            //角色所在地图预览
            var mapPreview = UnityEngine.UI.DefaultControls.CreateButton(new UnityEngine.UI.DefaultControls.Resources());
            // DefaultControls builds a stock button, text and image. Each is reparented under
            // CharUI with SetParent, which keeps world position by default, and then gets its own
            // component.
            mapPreview.transform.SetParent(charSelectCanvas.transform);
            mapPreview.AddComponent<MapPreview>();

            //角色所在地图
            var mapName = UnityEngine.UI.DefaultControls.CreateText(new UnityEngine.UI.DefaultControls.Resources());
            mapName.transform.SetParent(charSelectCanvas.transform);
            mapName.AddComponent<MapNameText>();

            //放载需及时提示的信息
            var windowTopMessage = UnityEngine.UI.DefaultControls.CreateImage(new UnityEngine.UI.DefaultControls.Resources());
            windowTopMessage.transform.SetParent(charSelectCanvas.transform);
            windowTopMessage.AddComponent<WindowTopMessage>();

            //打开商城UI
            var openCashShop = charSelectCanvas.GetComponentInChildren<global::PeltaRen.OpenCashShop>(true);
            // The first OpenCashShop under CharUI, inactive ones included, is replaced; the prefab
            // must contain one.
            var go2 = openCashShop.gameObject;
            GameObject.DestroyImmediate(openCashShop);
            go2.AddComponent<OpenCashShop>();

            //拍卖行入口
            charSelectCanvas.transform.Find("BottomStat/Right/BtNPT").gameObject.AddComponent<EnterAuctionShop>();

            //questTab
            foreach (var item in charSelectCanvas.transform.Find("QuestPanel").GetComponentsInChildren<global::PeltaRen.QuestTab>(true)) {
                // Every PeltaRen QuestTab in QuestPanel, inactive ones included, is swapped for
                // this namespace's QuestTab.
                var go = item.gameObject;
                GameObject.DestroyImmediate(item);
                go.AddComponent<QuestTab>();
            }
            {
                var oldComp = charSelectCanvas.transform.Find("QuestPanel").GetComponentInChildren<global::PeltaRen.GiveUpQuest>(true);
                var go = oldComp.gameObject;
                GameObject.DestroyImmediate(oldComp);
                go.AddComponent<GiveUpQuest>();
            }

            //退至login
            {
                var oldComp1 = charSelectCanvas.transform.Find("BottomStat/Right/BtMenu.normal.0/Panel/Menus/GameMenu.BtQuit.normal.0").GetComponent<ButtonEffect>();
                // The handler is appended to PointerDownAction, so earlier handlers on the quit
                // button still run. It closes the socket before returning to the login page.
                oldComp1.PointerDownAction += (a) => {
                    WebSocketChannelClient.Ws.Close();
                    GyUtils.GoBackLoginPage();
                };
            }

            //配置宠物装备显示
            {
                //显示宠物治疗和宠物话疗图标
                var petEquippedHpItemId = 0;
                var petEquippedMpItemId = 0;
                // The ids are read inside the ReadOrWrite callback and checked right after it.
                // They only take effect if that callback has run by the time ReadOrWrite returns.
                IniFile.ReadOrWrite(ini => {
                    petEquippedHpItemId = ini.ReadValue("Pet", "PetEquippedHpItemId", 0);
                    petEquippedMpItemId = ini.ReadValue("Pet", "PetEquippedMpItemId", 0);
                });
                // An id of 0, the default when the INI key is missing, shows no icon; the Mp block
                // below follows the same rule.
                if (petEquippedHpItemId > 0) {
                    var transform = charSelectCanvas.transform.Find("CharEquippedPanel/PetEquippedPanel/PetEquippedHp");
                    var imageObj = GyUtils.Instance.LoadImageNode(transform);
                    GyUtils.Instance.RectTransformCenter(imageObj);
                    var image = imageObj.GetComponent<UnityEngine.UI.Image>();
                    // Turning off raycastTarget lets pointer events pass through the icon to the
                    // slot beneath it.
                    image.raycastTarget = false;
                    var imgLink = GyUtils.GetImagePath(petEquippedHpItemId);
                    GyUtils.Instance.GetImage(imgLink, (sprite) => {
                        // The image may be destroyed before the download finishes. Unity's
                        // overloaded null check detects that and skips the assignment.
                        if (null == image) return;
                        image.sprite = sprite;
                        image.SetNativeSize();
                    });
                }

                if (petEquippedMpItemId > 0) {
                    var transform = charSelectCanvas.transform.Find("CharEquippedPanel/PetEquippedPanel/PetEquippedMp");
                    var imageObj = GyUtils.Instance.LoadImageNode(transform);
                    GyUtils.Instance.RectTransformCenter(imageObj);
                    var image = imageObj.GetComponent<UnityEngine.UI.Image>();
                    image.raycastTarget = false;
                    var imgLink = GyUtils.GetImagePath(petEquippedMpItemId);
                    GyUtils.Instance.GetImage(imgLink, (sprite) => {
                        if (null == image) return;
                        image.sprite = sprite;
                        image.SetNativeSize();
                    });
                }
            }
        }

        /// <summary>
        /// Loads the map JSON, builds the map from it with LoadAction in the callback, then
        /// schedules the completion steps.
        /// </summary>
        void LoadMap(Action loadedAction) {
            //登陆背景图
            string link;
            if (-1 == mapId) {
                link = "/UI/MapLogin.img.xml";
            } else {
                // The link for a map id is built from its nine-digit string and its first digit
                // group. For example, 100000000 gives /Map/Map/Map1/100000000.img.xml, and 12345
                // gives /Map/Map/Map0/000012345.img.xml.
                var strMapId = mapId.ToString().PadLeft(9, '0');
                // Integer division by 100000000, so every id below 100000000 lands in Map0.
                var firstDir = mapId / 100000000;
                link = string.Format("/Map/Map/Map{0}/{1}.img.xml", firstDir, strMapId);
            }
            GyUtils.Instance.GetJSON(link, (json) => {
                LoadAction(json);
                // loadedAction, isLoaded and the fade-out run in a StartDelayExecute callback with
                // zero delay instead of directly after LoadAction. IsLoaded becomes true after the
                // caller's action has run, and the login map (-1) gets no FadeOut.
                GyUtils.Instance.StartDelayExecute(() => {
                    //进入地图之后执行
                    if (null != loadedAction) {
                        loadedAction();
                    }
                    isLoaded = true;
                    if (-1 != mapId) {
                        GyUtils.Instance.FadeOut();
                    }
                }, 0f);
            }, true);
        }

        /// <summary>
        /// Order matters: info and minimap first, then backgrounds without front, the eight layers,
        /// footholds (which need the layers' fh children), ladders and portals, then front
        /// backgrounds. Front entries are therefore created after all layers.
        /// </summary>
        private void LoadAction(JSONObject mapRoot) {
            LoadInfo(mapRoot["info"]);
            LoadMiniMap(mapRoot["miniMap"]);

            // The same back node feeds two LoadBackground passes. The first, with isLoadFront
            // false, takes entries without front; the second takes entries marked front. Each pass
            // skips the other's entries.
            var backSrc = mapRoot["back"];
            LoadBackground(backSrc, false);
            // Layers must come before footholds, because LoadFoothold finds its parents with
            // GameObject.Find on layer_N/fh, and those nodes are created here.
            LoadLayers(mapRoot);
            LoadFoothold(mapRoot["foothold"]);
            LoadLadderRope(mapRoot["ladderRope"]);
            LoadPortal(mapRoot["portal"]);
            LoadBackground(backSrc, true);

            // LoadEffect assigns ShowHeadNumberRoot, which stays null until this step of the load.
            LoadEffect();
            LoadSeat(mapRoot["seat"]);

            // Only the presence of shipObj is checked; its value is not read.
            if (mapRoot.HasField("shipObj")) {
                GyUtils.Instance.PlayHttpAudio("/Object/Whistle");
            }
        }

        /// <summary>
        /// Creates one node per seat entry under a seat parent, each a 20 by 1 BoxCollider2D on
        /// layer 21 at the seat point. A point (100, 50) ends up at (100 + VIEW_CENTER.x, -(50 +
        /// VIEW_CENTER.y)); the y flip turns the map's downward y into Unity's upward y.
        /// </summary>
        void LoadSeat(JSONObject seatNode) {
            // A map without a seat node gets no seat parent at all.
            if (null == seatNode) {
                return;
            }
            var seatParentGo = GyUtils.Instance.LoadNodeNotImageFromPool(gamePanel, "seat");
            foreach (var key in seatNode.keys) {
                var pos = (Vector2)seatNode[key];
                pos += GlobalConstants.VIEW_CENTER;
                pos.y = -pos.y;
                var boxCollider2D = GyUtils.Instance.LoadNodeNotImageFromPool(seatParentGo, key).AddComponent<BoxCollider2D>();
                boxCollider2D.size = new Vector2(20, 1);
                RectTransform rectTransform = boxCollider2D.transform as RectTransform;
                rectTransform.anchoredPosition = pos;
                rectTransform.gameObject.layer = 21;
            }
        }

        void LoadEffect() {
            // Both effect roots are created directly under the game panel, each with its own
            // Canvas. The second is kept as ShowHeadNumberRoot.
            GyUtils.Instance.LoadNodeNotImageFromPool(gamePanel, "effect").AddComponent<Canvas>();
            var showHeadNumberRootGo = GyUtils.Instance.LoadNodeNotImageFromPool(gamePanel, "ShowHeadNumberRoot");
            showHeadNumberRoot = showHeadNumberRootGo.transform as RectTransform;
            showHeadNumberRootGo.AddComponent<Canvas>();
            GyUtils.Instance.ShowVioletDamage(1234567890, Vector2.zero, 32767, false);
        }

        /// <summary>
        /// Creates one Portal per entry under a portal parent that carries a Canvas. The GameObject
        /// is named by pn, and the JSON key is stored as index. The map JSON must contain a portal
        /// node, since its keys are read without a null check.
        /// </summary>
        private void LoadPortal(JSONObject portal) {
            GameObject parentObj = GyUtils.Instance.LoadNodeNotImageFromPool(gamePanel, "portal");
            parentObj.AddComponent<Canvas>();
            foreach (var id in portal.keys) {
                JSONObject obj = portal[id];
                var pn = (string)obj["pn"];
                var pt = (byte)obj["pt"];
                var portal2 = GyUtils.Instance.LoadNodeNotImageFromPool(parentObj, pn).AddComponent<Portal>();
                portal2.index = id;
                portal2.pn = pn;
                portal2.pt = pt;
                portal2.x = (float)obj["x"];
                portal2.y = (float)obj["y"];
                portal2.tm = (int)obj["tm"];
                portal2.tn = (string)obj["tn"];
            }
        }

        /// <summary>
        /// Each entry becomes a LadderRope node under ladderRope. It is created through LoadNode,
        /// which passes true to LoadNodeFromPool, whereas the other loaders here use the NotImage
        /// pool call. l is read as isLadder, together with x, y1 and y2.
        /// </summary>
        private void LoadLadderRope(JSONObject ladderRope) {
            GameObject panel = GyUtils.Instance.LoadNodeNotImageFromPool(gamePanel, "ladderRope");
            ladderRope.keys.ForEach(delegate (string id) {
                var ladderRope2 = LoadNode(panel, id).AddComponent<LadderRope>();
                JSONObject obj = ladderRope[id];
                ladderRope2.isLadder = (bool)obj["l"];
                ladderRope2.x = (float)obj["x"];
                ladderRope2.y1 = (float)obj["y1"];
                ladderRope2.y2 = (float)obj["y2"];
            });
        }

        /// <summary>
        /// Walks the life list and turns only entries whose type is "n" into PeltaRen.Npc
        /// components; other entries return early from the delegate. flip is true only when an f
        /// field exists and reads true.
        /// </summary>
        void LoadNPC(JSONObject life) {
            life.list.ForEach(delegate (JSONObject npc) {
                var type = (string)npc["type"];
                if (!"n".Equals(type)) {
                    return;
                }

                var generateNpc = GyUtils.Instance.LoadNodeNotImage().AddComponent<global::PeltaRen.Npc>();
                generateNpc.index = (int)npc["index"];
                generateNpc.id = (int)npc["id"];
                generateNpc.x = (short)npc["x"];
                generateNpc.y = (short)npc["y"];
                generateNpc.fh = (short)npc["fh"];
                generateNpc.cy = (short)npc["cy"];
                generateNpc.rx0 = (short)npc["rx0"];
                generateNpc.rx1 = (short)npc["rx1"];
                generateNpc.flip = npc.HasField("f") && (bool)npc["f"];
            });
        }

        /// <summary>
        /// Loads each layer's footholds into layer_&lt;id&gt;/fh, which widens the four static
        /// bounds. It then adds two full-height wall footholds at leftMost and rightMost, and on
        /// the main client sends the bounds over the WebSocket channel.
        /// </summary>
        private void LoadFoothold(JSONObject fhData) {
            fhData.keys.ForEach(delegate (string layerId) {
                var fhParent = GameObject.Find("layer_" + layerId + "/fh");
                List<JSONObject> layerList = fhData[layerId].list;

                LoadFoothold(layerList, fhParent);
            });
            // The walls go under layer_7's fh, which LoadLayers always creates, whether or not
            // layer 7 has footholds of its own.
            var fh = GameObject.Find("layer_7/fh");

            //限制left
            {
                var footholdGo = GyUtils.Instance.LoadNodeNotImageFromPool(fh, "Panel");
                footholdGo.name = "LeftMost";

                var foothold = footholdGo.AddComponent<global::PeltaRen.Foothold>();
                // The wall is 4 units wide, starting at leftMost cast to short, and spans y from
                // -16384 to 16383. For example, leftMost -812 gives x1 -812 and x2 -808. If no
                // foothold was loaded, leftMost is still 32767 from LoadAll.
                foothold.x1 = (short)leftMost;
                foothold.x2 = (short)(foothold.x1 + 4);
                foothold.y1 = -16384;
                foothold.y2 = 16383;
                foothold.isWall = true;
                // The walls take the last two slots of the 4096-entry footholdList, 4094 for left
                // and 4095 for right. Map foothold ids must stay below 4094 to leave them in
                // place, and an id of 4096 or more throws IndexOutOfRangeException.
                footholdList[4094] = foothold.hotFixEx as global::HotFix_Project.Foothold;
            }

            //限制right
            {
                var footholdGo = GyUtils.Instance.LoadNodeNotImageFromPool(fh, "Panel");
                footholdGo.name = "RightMost";

                var foothold = footholdGo.AddComponent<global::PeltaRen.Foothold>();
                // The right wall likewise starts at rightMost and extends 4 units further right,
                // e.g. rightMost 1500 gives 1500 to 1504.
                foothold.x1 = (short)rightMost;
                foothold.x2 = (short)(foothold.x1 + 4);
                foothold.y1 = -16384;
                foothold.y2 = 16383;
                foothold.isWall = true;
                footholdList[4095] = foothold.hotFixEx as global::HotFix_Project.Foothold;
            }

            //同步可视范围
            if (GyUtils.IsMainClient()) {
                // The border message is a short command followed by four ints in the order left,
                // top, right, bottom. With leftMost -500, topMost 200, rightMost 1000 and
                // bottomMost -300, it sends -120, 200, 1420 and -600. Left gets +380, top is
                // unchanged because -300 + 300 cancels, right gets +420, and bottom gets -300.
                var dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.UPDATE_MAP_BORDER);
                dos.WriteInt((int)leftMost + 400 - 20);
                dos.WriteInt((int)topMost - 300 + 300);
                dos.WriteInt((int)rightMost + 400 + 20);
                dos.WriteInt((int)bottomMost - 300);
                WebSocketChannelClient.Send(dos);
            }
        }

        // 载入layer fh
        void LoadFoothold(List<JSONObject> list, GameObject fhParent) {
            // Adds one PeltaRen.Foothold, named by its id, for every entry of every group in the
            // layer list, and widens the static bounds. The bounds use negated y: y1 -200 and y2
            // -100 give 200 and 100, so topMost becomes at least 200 and bottomMost at most 100.
            // x1 and x2 feed leftMost and rightMost directly.
            list.ForEach(delegate (JSONObject fhMap) {
                fhMap.keys.ForEach(delegate (string fhId) {
                    JSONObject foothold = fhMap[fhId];
                    var foothold1Go = GyUtils.Instance.LoadNodeNotImageFromPool(fhParent, "Panel");
                    foothold1Go.name = fhId;

                    var foothold1 = foothold1Go.AddComponent<global::PeltaRen.Foothold>();
                    foothold1.x1 = (short)foothold["x1"];
                    foothold1.x2 = (short)foothold["x2"];
                    foothold1.y1 = (short)foothold["y1"];
                    foothold1.y2 = (short)foothold["y2"];
                    foothold1.prev = (short)foothold["prev"];
                    foothold1.next = (short)foothold["next"];

                    var minF = Mathf.Min(foothold1.x1, foothold1.x2);
                    leftMost = Mathf.Min(leftMost, minF);
                    var maxF = Mathf.Max(foothold1.x1, foothold1.x2);
                    rightMost = Mathf.Max(rightMost, maxF);
                    var maxF2 = Mathf.Max(-foothold1.y1, -foothold1.y2);
                    topMost = Mathf.Max(topMost, maxF2);
                    var minF2 = Mathf.Min(-foothold1.y1, -foothold1.y2);
                    bottomMost = Mathf.Min(bottomMost, minF2);

                    // The slot is the foothold id parsed as an int. All layers share one array, so
                    // a repeated id in another layer overwrites the earlier entry, and a
                    // non-numeric id throws FormatException.
                    footholdList[int.Parse(fhId)] = foothold1.hotFixEx as Foothold;
                });
            });
        }

        void LoadLayers(JSONObject mapRoot) {
            // Loads layers "0" to "7" in order. Each one must exist in the map JSON, because
            // LoadLayer indexes into it without a null check.
            for (int i = 0; i <= 7; i++) {
                string strI = i.ToString();
                LoadLayer(mapRoot[strI], i);
            }
        }

        /// <summary>
        /// Creates layer_&lt;id&gt; under the game panel, with children in a fixed order: obj,
        /// reactor, tile, fh, npc, mob, otherPlayers, myPlayer, pet and drop. Objects and tiles are
        /// filled here; the other children start empty.
        /// </summary>
        void LoadLayer(JSONObject layerSrc, int layerId) {
            var tS = layerSrc["info"]["tS"];
            var layerGo = GyUtils.Instance.LoadNodeNotImageFromPool(gamePanel, "Panel");
            layerGo.name = "layer_" + layerId;
            string linkName = null;
            // tS is optional. Without it, linkName stays null and is passed as null to every tile
            // renderer of the layer.
            if (null != tS) {
                linkName = (string)tS;
            }

            LoadMapObjs(layerGo, layerSrc["obj"]);
            GyUtils.Instance.LoadNodeNotImageFromPool(layerGo, "reactor");
            LoadMapTiles(layerGo, layerSrc["tile"], linkName);
            GyUtils.Instance.LoadNodeNotImageFromPool(layerGo, "fh");
            // The npc, mob, otherPlayers and myPlayer children each get a Canvas and a
            // GraphicRaycaster with ignoreReversedGraphics off, so graphics flipped to face away
            // still receive raycasts. pet and drop get only a Canvas.
            GyUtils.Instance.LoadNodeNotImageFromPool(layerGo, "npc").AddComponent<Canvas>().gameObject.AddComponent<GraphicRaycaster>().ignoreReversedGraphics = false;
            GyUtils.Instance.LoadNodeNotImageFromPool(layerGo, "mob").AddComponent<Canvas>().gameObject.AddComponent<GraphicRaycaster>().ignoreReversedGraphics = false;
            GyUtils.Instance.LoadNodeNotImageFromPool(layerGo, "otherPlayers").AddComponent<Canvas>().gameObject.AddComponent<GraphicRaycaster>().ignoreReversedGraphics = false;
            GyUtils.Instance.LoadNodeNotImageFromPool(layerGo, "myPlayer").AddComponent<Canvas>().gameObject.AddComponent<GraphicRaycaster>().ignoreReversedGraphics = false;
            GyUtils.Instance.LoadNodeNotImageFromPool(layerGo, "pet").AddComponent<Canvas>();
            GyUtils.Instance.LoadNodeNotImageFromPool(layerGo, "drop").AddComponent<Canvas>();
        }

        /// <summary>
        /// A thin wrapper over LoadNodeFromPool with true as the third argument; in this class only
        /// LoadLadderRope calls it.
        /// </summary>
        static GameObject LoadNode(GameObject layerPanel, string name) {
            return GyUtils.Instance.LoadNodeFromPool(layerPanel, name, true);
        }

        /// <summary>
        /// Creates a tile parent and, for each tile key, a Panel with an Image child, named
        /// tile-&lt;key&gt;. Its LayerTileRender gets the tile JSON and the layer's linkName. Keys
        /// go through int.Parse, so "12" names the node tile-12 and a non-numeric key throws.
        /// </summary>
        void LoadMapTiles(GameObject layerPanel, JSONObject tiles, string linkName) {
            GameObject tileParent = GyUtils.Instance.LoadNodeNotImageFromPool(layerPanel, "tile");
            tiles.keys.ForEach(delegate (string key) {
                int intKey = int.Parse(key);
                GameObject gameObjectRoot = GyUtils.Instance.LoadNodeNotImageFromPool(tileParent, "Panel");
                GyUtils.Instance.LoadImageNodeFromPool(gameObjectRoot, "Image");
                gameObjectRoot.name = "tile-" + intKey;
                LayerTileRender layerTileRender = gameObjectRoot.AddComponent<LayerTileRender>();
                layerTileRender.tile = tiles[key];
                layerTileRender.linkName = linkName;
            });
        }

        /// <summary>
        /// Each object entry first gets its own key copied into an objIndex field, because sorting
        /// the value list by z loses the key order. Nodes are then created in ascending z, e.g. z 3
        /// before z 10, and named obj-&lt;objIndex&gt;. List.Sort is not stable, so entries with
        /// equal z may come out in any order.
        /// </summary>
        void LoadMapObjs(GameObject layerPanel, JSONObject objs) {
            GameObject objParent = GyUtils.Instance.LoadNodeNotImageFromPool(layerPanel, "obj");
            objParent.AddComponent<Canvas>();
            objs.keys.ForEach(delegate (string key) {
                objs[key].AddField("objIndex", key);
            });

            //排序
            objs.list.Sort(delegate (JSONObject o1, JSONObject o2) {
                return (int)o1["z"] - (int)o2["z"];
            });
            objs.list.ForEach(delegate (JSONObject obj) {
                int key = (int)obj["objIndex"];
                GameObject gameObject = GyUtils.Instance.LoadNodeNotImageFromPool(objParent, "Panel");
                GyUtils.Instance.LoadImageNodeFromPool(gameObject, "Image");
                gameObject.name = "obj-" + key;
                LayerObjRender layerObjRender = gameObject.AddComponent<LayerObjRender>();
                layerObjRender.obj = obj;
            });
        }

        /// <summary>
        /// Reads town, swim, fieldLimit and returnMap with their defaults, starts the background
        /// music, and reads the VR bounds only when VRTop is present.
        /// </summary>
        private void LoadInfo(JSONObject info) {
            //town
            isTown = info.HasField("town") ? (bool)info["town"] : false;

            //swim
            isSwim = info.HasField("swim") ? (bool)info["swim"] : false;

            //fieldLimit
            fieldLimit = info.HasField("fieldLimit") ? (int)info["fieldLimit"] : 0;

            //returnMap
            returnMap = info.HasField("returnMap") ? (int)info["returnMap"] : 999999999;

            //背景音乐 bgm
            var bgmPath = (string)info["bgm"];
            // Only the first character is upper-cased, e.g. bgm00/Floral becomes Bgm00/Floral. An
            // empty bgm makes Substring throw, so info must carry a non-empty bgm.
            bgmPath = bgmPath.Substring(0, 1).ToUpper() + bgmPath.Substring(1);
            PlayBGM(bgmPath);

            //测试结果,VR的数值和实际在未进入地图时的不一致，仅供参考用
            //视角限制，超出后镜头将不再向角色靠拢
            JSONObject VRTop = info["VRTop"];//上界，只有这一项有值才能使用VR区域
            isHave_VRTop = null != VRTop;//VRTop和VRLeft不为空代表VR区域存在
            if (isHave_VRTop) {
                // Only VRTop is checked; VRBottom, VRLeft and VRRight are read without checks and
                // are expected to appear alongside it.
                vrTop = (float)VRTop;
                vrBottom = (float)info["VRBottom"];
                vrLeft = (float)info["VRLeft"];
                vrRight = (float)info["VRRight"];

                //视窗限制
                mapWidth = vrRight - vrLeft;
                mapHeight = vrBottom - vrTop;
                vrTop *= -1;
                vrBottom *= -1;
            }
        }

        //播放背景音乐
        public void PlayBGM(string bgmPath, Action completed = null) {
            // Requests /<bgmPath>.mp3 and acts in the callback. Otherwise it records the path and
            // plays the clip in a loop on the game panel's AudioSource at GyUtils.audioVolume,
            // adding the AudioSource if it is missing, and then calls completed.
            GyUtils.Instance.GetAudio("/" + bgmPath + ".mp3", (audioClip) => {
                // If GlobalCache.BgmPath already equals bgmPath, the callback returns, so a track
                // that is already set is not restarted and completed is not called. The comparison
                // happens after the download, so of two quick calls with different paths,
                // whichever callback runs last decides the track.
                if (GlobalCache.BgmPath == bgmPath) {
                    return;
                }
                GlobalCache.BgmPath = bgmPath;
                var audioSource = gamePanel.GetComponent<AudioSource>();
                if (null == audioSource) {
                    audioSource = gamePanel.AddComponent<AudioSource>();
                }
                audioSource.clip = audioClip;
                audioSource.loop = true;
                audioSource.volume = GyUtils.audioVolume;
                audioSource.Play();
                if (null != completed) {
                    completed();
                }
            });
        }

        //载入小地图,map相关的assets
        void LoadMiniMap(JSONObject miniMap) {
            // Skipped entirely on the login map and when CharUI does not exist yet.
            if (-1 == mapId) {
                return;
            }

            Transform charUI = GameObject.Find("UICanvas").transform.Find("CharUI");
            if (null == charUI) {
                return;
            }

            Transform miniMapPanel = charUI.Find("MiniMapPanel");
            //显示小地图,切换地图时依需显示
            if (null == miniMapPanel.GetComponent<UnityEngine.Canvas>()) {
                // Canvas and GraphicRaycaster are added once; checking for an existing Canvas
                // stops repeated map loads from adding duplicates.
                miniMapPanel.gameObject.AddComponent<UnityEngine.Canvas>();
                miniMapPanel.gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
            }

            //地图名称
            GyUtils.Instance.StartDelayExecute(() => {
                // One second later, the map's street, name and description are written into
                // MapName as "street -> name", with the description on a new line in size 8 rich
                // text. Each part is left out when its field is null.
                GyUtils.Instance.GetStringMapInfoById(mapId, (mapNode) => {
                    var streetName = mapNode["streetName"];
                    var mapName = mapNode["mapName"];
                    var mapDesc = mapNode["mapDesc"];

                    string txt = "";
                    if (null != streetName) {
                        txt += (string)streetName + " -> ";
                    }
                    if (null != mapName) {
                        txt += (string)mapName;
                    }
                    if (null != mapDesc) {
                        string temp = (string)mapDesc;
                        txt += "\n<size=8px>" + temp + "</size>";
                    }

                    var mapNameText = miniMapPanel.Find("MapName");
                    var text = mapNameText.GetComponent<UnityEngine.UI.Text>();
                    text.text = txt;
                });
            }, 1.0f);

            //小地图图片
            var miniMapImageTransform = miniMapPanel.Find("MapMask/MiniMapImage") as RectTransform;

            // The image is reset before it is known whether a minimap exists: children removed,
            // anchors and pivot moved to the top-left corner, colour made clear. A map without a
            // minimap therefore shows nothing instead of the previous map's image.
            GyUtils.Instance.DeleteAllChildren(miniMapImageTransform, true);
            miniMapImageTransform.anchorMin = new Vector2(0, 1);
            miniMapImageTransform.anchorMax = new Vector2(0, 1);
            miniMapImageTransform.pivot = new Vector2(0, 1);
            var image = miniMapImageTransform.GetComponent<Image>();
            image.color = Color.clear;

            isHaveMiniMap = null != miniMap;
            if (!isHaveMiniMap) {
                return;
            }

            JSONObject size = miniMap["canvas"];
            float width = (float)size["width"];
            float height = (float)size["height"];

            // These overwrite the mapWidth and mapHeight that LoadInfo took from the VR bounds.
            mapWidth = (float)miniMap["width"];
            mapHeight = (float)miniMap["height"];
            var centerX = (float)miniMap["centerX"];
            var centerY = (float)miniMap["centerY"];
            // x and y are the centre's fraction of the map width and height. A map width or height
            // of 0 makes these float divisions infinite or NaN.
            var x = centerX / mapWidth;
            var y = centerY / mapHeight;

            miniMapScaleX = width / mapWidth;
            miniMapScaleY = height / mapHeight;

            // Example: canvas 200 by 100, map 1000 by 500, centre (500, 250). x and y are 0.5,
            // both scales are 0.2, and the origin is (-100, 50). Once the sprite arrives, the
            // image is placed at (-100 + 75, 50 - 50) = (-25, 0).
            miniMapOrigin = new Vector2(-width * x, height * y);
            if (mapId < 0) {
                return;
            }
            string link = string.Format("/Map/Map/Map{0}/{1}/miniMap.canvas.png", mapId / 100000000, mapId.ToString().PadLeft(9, '0'));
            // The sprite comes from the map's folder, e.g.
            // /Map/Map/Map1/100000000/miniMap.canvas.png for 100000000. On arrival it is made
            // visible, sized natively and placed at the origin plus (75, -50).
            GyUtils.Instance.GetImage(link, (sprite) => {
                image.sprite = sprite;
                image.color = Color.white;
                image.SetNativeSize();

                miniMapImageTransform.anchoredPosition = miniMapOrigin + new Vector2(75, -50);
            });
        }

        /// <summary>
        /// Builds the back or front parent and, for each matching entry, a Back node whose image
        /// child is filled once the background set's JSON arrives. The callback resolves the image
        /// size and origin, places the image, adds a mover for the scrolling types, and then tiles
        /// copies to cover the viewport. Each tile's sprite is loaded from a SpriteAtlas resource,
        /// with an http fallback.
        /// </summary>
        private void LoadBackground(JSONObject backSrc, bool isLoadFront) {
            GameObject bgParent;
            if (isLoadFront) {
                bgParent = GyUtils.Instance.LoadNodeNotImageFromPool(gamePanel, "front");
            } else {
                bgParent = GyUtils.Instance.LoadNodeNotImageFromPool(gamePanel, "back");
            }
            bgParent.AddComponent<Canvas>();
            // Keys are copied into backIndex because sorting backSrc.list reorders the values
            // without their keys; entries are then ordered by that copied key. This runs on both
            // passes over the same JSON node.
            backSrc.keys.ForEach(delegate (string key) {
                backSrc[key].AddField("backIndex", key);
            });

            //排序
            backSrc.list.Sort(delegate (JSONObject o1, JSONObject o2) {
                return (int)o1["backIndex"] - (int)o2["backIndex"];
            });
            foreach (var item in backSrc.list) {
                var backPartent = bgParent;

                var front = item["front"];
                // front and ani are optional and count as false when absent.
                bool isFront = null == front ? false : (bool)front;
                if (isLoadFront && !isFront) {
                    continue;
                } else if (!isLoadFront && isFront) {
                    continue;
                }

                var ani = item["ani"];
                bool isAnimate = null == ani ? false : (bool)ani;
                var no = (short)item["no"];

                var bS = (string)item["bS"];
                var type = (byte)item["type"];
                var backgroundType = (BackgroundType)type;
                // Entries with an empty or null bS produce no node.
                if ("" == bS || null == bS) {
                    continue;
                }
                var link = "/Map/Back/" + bS + "/";

                string imageName;
                // The image name selects both the JSON path and the sprite. Animated entry no 2
                // gives ani.2.0 and a still one gives back.2, so a still entry's imagePath is
                // /Map/Back/<bS>/back.2.png and its linkPath /Map/Back/<bS>.img.xml.
                if (isAnimate) {
                    imageName = string.Format("ani.{0}.0", no);
                } else {
                    imageName = string.Format("back.{0}", no);
                }

                var imagePath = link + imageName + ".png";
                var linkPath = "/Map/Back/" + bS + ".img.xml";

                var backRootNode = GyUtils.Instance.LoadNodeNotImageFromPool(backPartent, "Panel");
                // Every background root gets the tag Back.
                backRootNode.tag = "Back";
                var back = backRootNode.AddComponent<global::PeltaRen.Back>();
                // flip is stored on the HotFix_Project.Back reached through hotFixEx; the other
                // fields are set on the PeltaRen.Back component.
                var backHotFix = back.hotFixEx as global::HotFix_Project.Back;
                back.no = no;
                back.x = (short)item["x"];
                back.y = (short)item["y"];
                back.rx = (short)item["rx"];
                back.ry = (short)item["ry"];
                back.type = type;
                back.cx = (short)item["cx"];
                back.cy = (short)item["cy"];
                back.bS = bS;
                back.a = (short)item["a"];
                back.front = isFront;
                back.ani = isAnimate;
                var flip = false;
                var f = item["f"];
                if (null != f) {
                    flip = (bool)f;
                }
                backHotFix.flip = flip;

                backRootNode.name = imageName;

                var imageChild = GyUtils.Instance.LoadNodeNotImageFromPool(backRootNode, "Image");
                var imageChildTransform = imageChild.transform as RectTransform;
                GyUtils.Instance.GetJSON(linkPath, (linkItem) => {
                    // back and imageChild are compared with null using Unity's overloaded
                    // equality, which is true once the objects have been destroyed, so the
                    // callback then does nothing.
                    if (null == back) {
                        return;
                    }
                    if (null == imageChild) {
                        return;
                    }
                    var tempWidth = linkItem;
                    // The image name is walked as a path: back.2 reads linkItem["back"]["2"], and
                    // ani.2.0 reads linkItem["ani"]["2"]["0"].
                    var backNames = imageName.Split('.');
                    foreach (var backName in backNames) {
                        tempWidth = tempWidth[backName];
                    }
                    // A string node is a reference. Resolution starts at the node's parent; each
                    // .. climbs one more level and each other part descends. From back/2 holding
                    // ../other/back/5, it climbs from back to the root, then reads other, back and
                    // 5. Chains are followed until a non-string node is reached.
                    while (tempWidth.IsString) {
                        var path = (string)tempWidth;
                        tempWidth = tempWidth.ParentNode;

                        var ps = path.Split('/');
                        foreach (var pathPart in ps) {
                            if (".." == pathPart) {
                                tempWidth = tempWidth.ParentNode;
                                continue;
                            }
                            tempWidth = tempWidth[pathPart];
                        }
                    }
                    // A missing width or height is logged together with the resolved node, the
                    // set's JSON and both paths, and the entry is left without size or position.
                    try {
                        back.width = (float)tempWidth["width"];
                        back.height = (float)tempWidth["height"];
                        imageChildTransform.sizeDelta = new Vector2(back.width, back.height);
                    } catch (Exception e) {
                        Debug.LogError(
                        string.Format("NPE异常2: \n{0}\n{1}\nlinkPath: {2}\nimagePath: {3}\nno: {4}\n{5}\n{6}", tempWidth, linkItem, linkPath, imagePath, no, e.Message, e.StackTrace)
                        );
                        return;
                    }

                    var xy = (Vector2)item;
                    Vector2 position;
                    //地图的正上方是y周负半轴的开始,只有向上走y才相应的减小,背景的坐标系可参考地图的坐标系,范围大的小一些.具体ani为何不同也比较任性
                    if (isAnimate) {
                        position = xy + GlobalConstants.VIEW_CENTER;
                    } else {
                        try {
                            var itemOrigin = (Vector2)linkItem["back"][no.ToString()]["origin"];
                            // Animated images use the entry's x and y plus VIEW_CENTER directly.
                            // Still images also subtract the sprite origin from the set's JSON,
                            // e.g. x 100 with origin x 30 gives 70 before VIEW_CENTER. A flipped
                            // still image is shifted right by its width.
                            position = xy - itemOrigin + GlobalConstants.VIEW_CENTER;
                            if (flip) {
                                position += new Vector2(back.width, 0f);
                            }
                        } catch (Exception e) {
                            Debug.LogError(
                                string.Format("NPE异常: \n{0}\nlinkPath: {1}\nimagePath: {2}\nno: {3}\n{4}\n{5}", linkItem, linkPath, imagePath, no, e.Message, e.StackTrace)
                                );
                            return;
                        }
                    }
                    // The y flip converts the position to Unity's upward y. originPosition keeps
                    // this anchored value, and originPosition3D keeps the root's world position
                    // after InitRectTransform.
                    position.y = -position.y;
                    var imageRootTransform = backRootNode.transform as RectTransform;
                    GyUtils.Instance.InitRectTransform(imageRootTransform);
                    imageChildTransform.anchoredPosition = position;
                    back.originPosition = position;
                    back.originPosition3D = back.transform.position;
                    // Only ScrollingLeftward and ScrollingDownward get a mover component here,
                    // carrying the final position and rx or ry as speed. ScrollingDownward also
                    // gets topMost and bottomMost at position.y plus and minus cy, e.g. y -400
                    // with cy 300 gives -100 and -700.
                    switch (backgroundType) {
                        case BackgroundType.ScrollingLeftward:
                            bool isHorizontalTiled = !(bool)item["cx"];
                            var ratio = back.rx;
                            var backgroundHorizontalMove = imageChild.AddComponent<BackgroundHorizontalMove>();
                            backgroundHorizontalMove.originPosition = position;
                            backgroundHorizontalMove.isHorizontalTiled = isHorizontalTiled;
                            backgroundHorizontalMove.backgroundType = backgroundType;
                            backgroundHorizontalMove.speed = ratio;
                            break;

                        case BackgroundType.ScrollingDownward:
                            bool isVerticalTiled = !(bool)item["cy"];
                            var ratio1 = back.ry;
                            var backgroundVerticalMove = imageChild.AddComponent<BackgroundVerticalMove>();
                            backgroundVerticalMove.originPosition = position;
                            backgroundVerticalMove.topMost = position.y + back.cy;
                            backgroundVerticalMove.bottomMost = position.y - back.cy;
                            backgroundVerticalMove.isVerticalTiled = isVerticalTiled;
                            backgroundVerticalMove.backgroundType = backgroundType;
                            backgroundVerticalMove.speed = ratio1;
                            break;

                        case BackgroundType.Horizontal:
                            break;
                    }
                    // cx and cy are the tile steps. A step of 0 is replaced by the image size,
                    // e.g. width 640 gives a horizontal step of 640.
                    short cx = back.cx;
                    short cy = back.cy;

                    //重复填充
                    if (cx == 0) cx = (short)back.width;
                    if (cy == 0) cy = (short)back.height;

                    // Counts start at 1, so types not listed below draw a single image. The listed
                    // types add 4 to how many steps fit in the viewport, truncated: width 1280
                    // with cx 100 gives 12.8 + 4 = 16.8, so 16 columns. HorizontalAndVertical,
                    // HorizontalAndFixed and Horizontal1 do this in both directions.
                    int xTiledCount = 1;
                    int yTiledCount = 1;
                    // 相机当前视野的宽和高信息
                    Vector2 viewportSize = GyUtils.GetViewportSize();
                    float viewportSizeX = viewportSize.x;
                    float viewportSizeY = viewportSize.y;
                    switch (backgroundType) {
                        case BackgroundType.ScrollingRightward:
                        case BackgroundType.ScrollingLeftward:
                            xTiledCount = (int)(viewportSizeX / cx + 4);
                            break;

                        case BackgroundType.ScrollingUpward:
                        case BackgroundType.ScrollingDownward:
                            yTiledCount = (int)(viewportSizeY / cy + 4);
                            break;

                        case BackgroundType.HorizontalAndVertical:
                        case BackgroundType.HorizontalAndFixed:
                        case BackgroundType.Horizontal1:
                            xTiledCount = (int)(viewportSizeX / cx + 4);
                            yTiledCount = (int)(viewportSizeY / cy + 4);
                            break;
                    }

                    // These are the total spans the loops below cover; 16 columns with step 100
                    // give a row span of 1600, so i takes 0, 100, ..., 1500.
                    int everyRowTiledCount = cx * xTiledCount;
                    int everyColumnTiledCount = cy * yTiledCount;

                    float viewportCenterX = GlobalConstants.VIEW_CENTER.x;
                    // A、新位置基于相对压缩之后的视野宽度的中心点偏离百分比的换算
                    float offsetX = back.rx * viewportCenterX / 100 + viewportCenterX;
                    float viewportCenterY = GlobalConstants.VIEW_CENTER.y;
                    float offsetY = back.ry * viewportCenterY / 100 + viewportCenterY;
                    switch (backgroundType) {
                        case BackgroundType.ScrollingRightward:
                            imageChildTransform.Translate(-offsetX, 0f, 0f);
                            break;
                        case BackgroundType.ScrollingUpward:
                            imageChildTransform.Translate(0f, offsetY, 0f);
                            break;
                        case BackgroundType.HorizontalAndVertical:
                            // HorizontalAndVertical entries that are not front use fixed offsets
                            // of two thirds of the viewport, e.g. 1280 by 720 gives about 853 and
                            // 480. Front entries keep the rx-based offset and, when rx is 0, add
                            // the root's world x.
                            if (!isFront) {
                                offsetX = viewportSizeX / 1.5f;
                                offsetY = viewportSizeY / 1.5f;
                            } else if (back.rx == 0) {
                                offsetX += back.originPosition3D.x;
                            }
                            imageChildTransform.Translate(-offsetX, offsetY, 0f);
                            break;
                    }

                    // Each horizontal step becomes a Column_<n> node holding one Image per
                    // vertical step at (i, -j), so the tiles extend right and down from the placed
                    // image. Each tile is turned 180 degrees around y when flip is set.
                    for (int i = 0, columnIndex = 0; i < everyRowTiledCount; i += cx, columnIndex++) {
                        var childByIndex = GyUtils.Instance.LoadNodeNotImageFromPool(imageChild, "Column_" + columnIndex);
                        var childByIndexTransform = childByIndex.transform;
                        for (int j = 0; j < everyColumnTiledCount; j += cy) {
                            var bgImageTransformParent = GyUtils.Instance.LoadImageNodeFromPool(childByIndex, "Image");
                            (bgImageTransformParent.transform as RectTransform).anchoredPosition = new Vector2(i, -j);

                            var tileImage = bgImageTransformParent.GetComponent<UnityEngine.UI.Image>();
                            tileImage.raycastTarget = false;
                            if (flip) {
                                tileImage.transform.localEulerAngles = new Vector3(0, 180f, 0);
                            }

                            // Each tile first looks for the SpriteAtlas resource
                            // SpriteAtlas/Map/Back/<bS> and a sprite in it named after imageName.
                            // If the atlas or the sprite is missing, it downloads imagePath with
                            // the http prefix instead. Both routes check tileImage for null first,
                            // because the callbacks can run after the tile is gone.
                            GyUtils.LoadResourcesAsync<UnityEngine.U2D.SpriteAtlas>("SpriteAtlas/Map/Back/" + bS, (spriteAtlas) => {
                                if (null == tileImage) {
                                    return;
                                }
                                if (null == spriteAtlas) {
                                    GyUtils.Instance.GetImage("http" + imagePath, (spriteHttp) => {
                                        if (null == tileImage) return;
                                        tileImage.sprite = spriteHttp;
                                        tileImage.SetNativeSize();
                                    });
                                    return;
                                }
                                var sprite = spriteAtlas.GetSprite(imageName);
                                if (null == sprite) {
                                    GyUtils.Instance.GetImage("http" + imagePath, (spriteHttp) => {
                                        if (null == tileImage) return;
                                        tileImage.sprite = spriteHttp;
                                        tileImage.SetNativeSize();
                                    });
                                    return;
                                }
                                tileImage.sprite = sprite;
                                tileImage.SetNativeSize();
                            });

                            // For animated entries, the static Image is destroyed and a
                            // BackgroundAnimate takes over, getting the ani node for no, the raw x
                            // and y, bS and no. Destroy is deferred to the end of the frame; after
                            // that, the sprite callback's null check skips the assignment.
                            if (isAnimate) {
                                GameObject.Destroy(tileImage);
                                var backgroundAnimate = bgImageTransformParent.AddComponent<BackgroundAnimate>();
                                backgroundAnimate.aniSrc = linkItem["ani"][no.ToString()];
                                backgroundAnimate.rawPosition = xy;
                                backgroundAnimate.bS = bS;
                                backgroundAnimate.no = no;
                            }
                        }
                    }
                }, true);
            }
        }
    }
}
