/*
 * Client-side handlers for login, channel lists, character selection and creation, entering and
 * changing maps, inventory, stats and pick-ups. The two dispatch methods return true when they
 * consume a command and false otherwise, so another handler can try it. Every reader takes fields
 * from the DataInputStream in exact wire order, so a skipped field misaligns everything after it.
 * Character records go through one shared decoder: with MapLoader.mapId -1 (the login screen) it
 * lays characters out three to a page, and otherwise it puts them in the map's player layers.
 * State is shared through the static ids, GlobalCache and
 * PlayerMoveController.oldAnchoredPosition.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    /**
     * 登录, 频道, 选角色/新建角色, 进入游戏, 换地图, 背包和角色属性的服务器指令
     * 角色数据(指令 4, 11, 12, 78, 339 共用)见 ReadCharDataAndCreateCharNode
     */
    public partial class WebSocketChannelClient
    {
        /// <summary>当前频道, 从0开始</summary>
        public static short channelId;

        /// <summary>
        /// World id from the login reply; it is also given to the character-select button.
        /// </summary>
        public static short worldId;

        // 登录界面各页的镜头高度: 0 首页, 600 频道, 1200 选角色, 1800 新建角色(GoNewCharPage)
        private const float CHANNEL_PAGE_Y = 600f;
        private const float CHAR_SELECT_PAGE_Y = 1200f;

        // 选角色页: 每页3个角色的位置
        private const float CHAR_SELECT_X = 250f;
        /// <summary>
        /// The slot for position i sits at x = 250 + 150 × (i % 3), that is 250, 400 or 550, and
        /// always at y 869.
        /// </summary>
        private const float CHAR_SELECT_SPACING = 150f;
        private const float CHAR_SELECT_Y = 869f;

        /// <summary>
        /// Instantiated only when a character node has no CharacterName child.
        /// </summary>
        private const string CHARACTER_NAME_PREFAB = "Assets/Editor/HotFixResources/Prefabs/Character/CharacterName.prefab";

        /**
         * 新建角色的回复
         */
        // ←2, 3, 57-60, 212: (空); ←11: 角色数据
        private bool NewCharHandle(short cmd, DataInputStream dis)
        {
            // Handles eight commands. Only the new-character success case reads more from the
            // stream; the others just show an alert.
            switch (cmd)
            {
                case ChannelCommandConstants.CHARACTER_NAME_REPEAT_CHECK_SUCCESS:
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T("该名字可以使用"));
                    return true;
                case ChannelCommandConstants.CHARACTER_NAME_REPEAT_CHECK_FAILURE:
                    GyUtils.Instance.AlertError(GyUtils.S2T("该名字已被使用"));
                    return true;
                case ChannelCommandConstants.NEW_CHAR_SUCCESS:
                    NewCharSuccess(dis);
                    return true;
                case ChannelCommandConstants.ERROR_NEW_CHAR_STAT_NOT_23:
                    GyUtils.Instance.AlertError(GyUtils.S2T("能力值总和必须为23"));
                    return true;
                case ChannelCommandConstants.ERROR_NEW_CHAR_EQUIP_ILLEGAL_MODIFIED:
                    GyUtils.Instance.AlertError(GyUtils.S2T("装备被非法修改"));
                    return true;
                case ChannelCommandConstants.ERROR_NEW_CHAR_SAVE_FAILURE:
                    GyUtils.Instance.AlertError(GyUtils.S2T("角色保存失败"));
                    return true;
                case ChannelCommandConstants.ERROR_NEW_CHAR_NAME_TOO_LONG:
                    GyUtils.Instance.AlertError(GyUtils.S2T("角色名太长"));
                    return true;
                case ChannelCommandConstants.CHARACTER_NAME_CHECK_ERROR:
                    GyUtils.Instance.AlertError(GyUtils.S2T("角色名含有非法字符"));
                    return true;
            }

            // False lets the caller pass the command to another handler.
            return false;
        }

        /**
         * 登录, 频道和连接相关的指令
         */
        private bool ChannelHandle(short cmd, DataInputStream dis)
        {
            switch (cmd)
            {
                case ChannelCommandConstants.ENTER_GAME:
                    // 频道已连接时是进入游戏的回复(PlayerHandle), 否则来自登录服务器
                    if (null != Ws && Ws.IsOpen)
                    {
                        // When the channel socket is open, the command is left for the handler of
                        // in-game replies.
                        return false;
                    }
                    LoginSuccess(dis);
                    return true;
                case ChannelCommandConstants.GET_ACCOUNT_ALL_CHARACTERS:
                    ShowCharacterList(dis);
                    return true;
                case ChannelCommandConstants.NOTICE_OK:
                case ChannelCommandConstants.NOTICE_ERROR:
                    // ←8, 9: UTF content; 登录界面上同时结束进入游戏时的淡入, 恢复按钮
                    GyUtils.Instance.AlertError(dis.ReadUTF());
                    // A map id of -1 means the login screen; only there are the fade ended and the
                    // buttons enabled again.
                    if (-1 == MapLoader.mapId)
                    {
                        GyUtils.Instance.FadeOut();
                        ResetLoginButtons();
                    }
                    return true;
                case ChannelCommandConstants.NOTICE_BLUE_OK:
                    // ←25: UTF content
                    GyUtils.Instance.AlertBlueOK(dis.ReadUTF());
                    return true;
                case ChannelCommandConstants.CHANGE_MAP_ERROR:
                    ChangeMapError(dis);
                    return true;
                case ChannelCommandConstants.RENDER_ALL_MOB_IN_MAP:
                    // ←23: short count, 怪物(←63)×count
                    for (int i = 0, count = dis.ReadShort(); i < count; i++)
                    {
                        SpawnMob(dis);
                    }
                    return true;
                case ChannelCommandConstants.GET_ALL_DROP_ITEM:
                    // ←36: short count, 掉落(←35)×count
                    for (int i = 0, count = dis.ReadShort(); i < count; i++)
                    {
                        DropItem(dis);
                    }
                    return true;
                case ChannelCommandConstants.HEART_BEAT:
                    // ←30: long serverTime(毫秒)
                    GyUtils.serverTimeOffset = dis.ReadLong() - System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    return true;
                case ChannelCommandConstants.CHANGE_MAIN_CLIENT_TRUE:
                    // ←81, 82, 214, 223: (空)
                    PeltaRen.MobMove.isMainClient = true;
                    return true;
                case ChannelCommandConstants.CHANGE_MAIN_CLIENT_FALSE:
                    PeltaRen.MobMove.isMainClient = false;
                    return true;
                case ChannelCommandConstants.ENTER_GAME_AGAIN_ERROR:
                    GyUtils.Instance.FadeOut();
                    GyUtils.Instance.AlertError(GyUtils.S2T("重新进入游戏失败"), ok => GyUtils.GoBackLoginPage());
                    return true;
                case ChannelCommandConstants.FADE_OUT:
                    GyUtils.Instance.FadeOut();
                    return true;
                case ChannelCommandConstants.EXIT_CLIENT:
                    // ←236: UTF reason
                    if (null != Ws)
                    {
                        // The socket is closed before the alert, and the app quits once the player
                        // confirms.
                        Ws.Close();
                    }
                    GyUtils.Instance.AlertError(dis.ReadUTF(), ok => Application.Quit());
                    return true;
                case ChannelCommandConstants.PRE_CHANGE_CHANNEL:
                    ChangeChannel(dis);
                    return true;
                case ChannelCommandConstants.REENTER_MAP:
                    ReenterMap(dis);
                    return true;
                case ChannelCommandConstants.UPDATE_CLIENT_SEND_DATA_TIMEOUT_TIME:
                    // ←361: int step
                    GyUtils.clientSendTimeoutStep = dis.ReadInt();
                    return true;
            }

            return false;
        }

        /**
         * 登录成功: 记录账号, 显示频道列表
         */
        // ←12(登录服务器): UTF accountUid, short worldId, short channelCount, [short channelId, UTF ip, int port]×channelCount
        private void LoginSuccess(DataInputStream dis)
        {
            // The account uid and world id come before the channel entries, which must be read in
            // this order.
            GlobalCache.AccountUid = dis.ReadUTF();
            worldId = dis.ReadShort();
            int count = dis.ReadShort();
            var slots = GameObject.Find("UICanvas/UIPanel").GetComponentsInChildren<ChannelInfo>(true);
            for (var i = 0; i < count; i++)
            {
                var id = dis.ReadShort();
                var ip = dis.ReadUTF();
                var port = dis.ReadInt();
                // Channels beyond the number of UI slots are still read, which keeps the stream
                // aligned, but they are not shown.
                if (i >= slots.Length)
                {
                    continue;
                }
                slots[i].channelId = id;
                slots[i].ip = ip;
                slots[i].port = port;
            }

            // 频道按钮: ChannelPanel 的第 i 个子节点, 多余的隐藏
            for (var i = 0; i < slots.Length; i++)
            {
                // Each slot's parent button is shown only if the slot index is below count; for
                // example, 3 channels with 5 slots shows slots 0 to 2.
                slots[i].transform.parent.gameObject.SetActive(i < count);
            }

            // The world id is handed to the GoCharSelectPage component; this needs one to exist in
            // the scene.
            Object.FindObjectOfType<GoCharSelectPage>().worldId = worldId;

            ResetLoginButtons();
            // Moves both cameras to the channel page.
            MoveLoginCameras(CHANNEL_PAGE_Y);
        }

        /**
         * 账号的全部角色, 显示在选角色页
         */
        // ←4: short count, 角色数据×count
        private void ShowCharacterList(DataInputStream dis)
        {
            var loadingPanel = GameObject.Find("FrameCanvas/LoadingPanel");
            if (null != loadingPanel)
            {
                Object.Destroy(loadingPanel);
            }

            // The selection is cleared and the old nodes are deleted before the new list is built,
            // so each character appears only once.
            GlobalCache.SelectedCharacterUid = null;
            GyUtils.Instance.DeleteAllChildren(CharSelectArea(), true);
            int count = dis.ReadShort();
            for (var i = 0; i < count; i++)
            {
                ReadCharDataAndCreateCharNode(dis, false);
            }

            // A fresh list always opens on the first page.
            ShowCharSelectPage(0);
            MoveLoginCameras(CHAR_SELECT_PAGE_Y);
        }

        /**
         * 新建角色成功: 加入选角色页, 回到选角色页
         */
        // ←11: 角色数据
        private void NewCharSuccess(DataInputStream dis)
        {
            GyUtils.Instance.RemovePlayer("0");
            var newCharPanel = GameObject.Find("UICanvas/UIPanel/NewCharPanel");
            if (null != newCharPanel)
            {
                // The creation panel is removed before the new character is shown on the selection
                // page.
                Object.Destroy(newCharPanel);
            }

            var newChar = ReadCharDataAndCreateCharNode(dis, false);
            // Opens the page that holds the new node: sibling index 7 gives page 7 / 3 = 2.
            ShowCharSelectPage(newChar.transform.GetSiblingIndex() / 3);
            MoveLoginCameras(CHAR_SELECT_PAGE_Y);
        }

        /**
         * 读取角色数据并创建角色节点
         * 登录界面: 放在选角色页(layer_7/otherPlayers), 点击选择; 地图中: 放在 layer_7/myPlayer 或 otherPlayers, 可移动
         */
        // ←角色数据: UTF uid, short index(频道内编号), UTF name, byte gender, short level, int jobId, short ap, short sp, short fame, long meso, long hp, long mp, long maxHp, long maxMp, short str, short dex, short int, short luk, int skin, int face, int hair, float x, float y(anchoredPosition), short equippedCount, 已穿装备(GyUtils.ReadSingleEquipData)×equippedCount
        public GameObject ReadCharDataAndCreateCharNode(DataInputStream dis, bool isMyPlayer)
        {
            var uid = dis.ReadUTF();
            var index = dis.ReadShort();

            // A node that already has this uid is removed immediately, so FindPlayer and the
            // sibling indexes used below no longer see it.
            var old = GyUtils.Instance.FindPlayer(uid);
            if (null != old)
            {
                Object.DestroyImmediate(old);
            }
            if (isMyPlayer)
            {
                // Only the player's own record sets the selected uid; LevelUp later compares
                // against it.
                GlobalCache.SelectedCharacterUid = uid;
            }

            var go = GyUtils.Instance.CreatePlayer(uid);
            go.name = uid;
            var characterLoader = go.GetComponent<PeltaRen.CharacterLoader>();
            var characterBean = go.GetComponent<CharacterBean>();
            // A CharacterBean is added if the created object lacks one, so the loader always gets
            // a bean.
            if (null == characterBean)
            {
                characterBean = go.AddComponent<CharacterBean>();
            }
            characterLoader.characterBean = characterBean;

            characterBean.uid = uid;
            characterBean.characterName = dis.ReadUTF();
            characterBean.gender = dis.ReadByte();
            characterBean.level = dis.ReadShort();
            characterBean.jobId = dis.ReadInt();
            characterBean.ap = dis.ReadShort();
            characterBean.sp = dis.ReadShort();
            characterBean.fame = dis.ReadShort();
            characterBean.meso = dis.ReadLong();

            var stats = characterBean.characterStatsBean;
            stats.hp = dis.ReadLong();
            stats.mp = dis.ReadLong();
            stats.maxHp = dis.ReadLong();
            stats.maxMp = dis.ReadLong();
            stats.strength = dis.ReadShort();
            stats.dexterity = dis.ReadShort();
            stats.intelligence = dis.ReadShort();
            stats.luck = dis.ReadShort();

            characterLoader.skin = dis.ReadInt();
            characterLoader.face = dis.ReadInt();
            characterLoader.hair = dis.ReadInt();
            // C# evaluates the arguments left to right, so x is read before y, as the wire order
            // needs.
            var position = new Vector2(dis.ReadFloat(), dis.ReadFloat());

            // 已穿的装备: 放入装备列表(位置<0), 并换上外观
            int equippedCount = dis.ReadShort();
            // Each equipped item is added to the bean's inventory lists and also sets the matching
            // appearance slot on the loader.
            for (var i = 0; i < equippedCount; i++)
            {
                var itemEquipBean = GyUtils.ReadSingleEquipData(dis);
                GyUtils.AddInventoryItem(characterBean, itemEquipBean);
                UpdateCharacterLoaderEquipId(characterLoader, itemEquipBean.equipId, true, itemEquipBean.position, -1);
            }

            var characterBeanEx = characterBean.hotFixEx as CharacterBeanEx;
            // index is stored only when the bean's hotFixEx is a CharacterBeanEx.
            if (null != characterBeanEx)
            {
                characterBeanEx.index = index;
            }

            // 名字
            var nameTag = go.transform.Find("CharacterName");
            // The name tag is instantiated only when it is missing, so a node that already has one
            // does not get a second.
            if (null == nameTag)
            {
                nameTag = GyUtils.Instance.InstantiateGameObject(CHARACTER_NAME_PREFAB, go).transform;
            }
            var nameText = nameTag.GetComponentInChildren<Text>(true);
            if (null != nameText)
            {
                nameText.text = characterBean.characterName;
            }

            var rt = go.transform as RectTransform;

            // 登录界面的选角色页
            if (-1 == MapLoader.mapId)
            {
                var area = CharSelectArea();
                rt.SetParent(area, false);
                // After SetParent the node is the last child, so its sibling index is its slot;
                // slot 4 is at x 250 + 150 × 1 = 400 on page 1.
                var slot = rt.GetSiblingIndex();
                rt.anchoredPosition = new Vector2(CHAR_SELECT_X + CHAR_SELECT_SPACING * (slot % 3), CHAR_SELECT_Y);
                var charSelectPage = Object.FindObjectOfType<CharSelectPage>();
                // The node is visible only if its slot lies on the current page, or on page 0 when
                // there is no CharSelectPage.
                go.SetActive(slot / 3 == (null == charSelectPage ? 0 : charSelectPage.page));
                go.AddComponent<CharSelectEffect>();
                (characterLoader.hotFixEx as CharacterLoader).ReloadAll(true);
                return go;
            }

            rt.SetParent(GameObject.Find("GameCanvas/GamePanel/layer_7/" + (isMyPlayer ? "myPlayer" : "otherPlayers")).transform, false);
            // Only in a map is the position from the record used.
            rt.anchoredPosition = position;

            // 特效节点和受击碰撞盒(第18层)
            if (null == go.transform.Find("AnimationEffect"))
            {
                // The effect node is created only if missing; CancelSkillAction later looks for
                // skill effects under it.
                GyUtils.Instance.LoadNodeNotImage(go, "AnimationEffect");
            }
            if (null == go.transform.Find("PlayerInjured"))
            {
                var injured = GyUtils.Instance.LoadNodeNotImage(go, "PlayerInjured");
                // Layer 18 with a 30 × 60 box raised by 30 covers from the character's origin to
                // 60 units above it.
                injured.layer = 18;
                var box = injured.AddComponent<BoxCollider2D>();
                box.size = new Vector2(30, 60);
                box.offset = new Vector2(0, 30);
            }

            (characterLoader.hotFixEx as CharacterLoader).ReloadAll(true);
            // A new movement controller gets the in-channel index from the record.
            go.AddComponent<PlayerMoveController>().index = index;
            AddMiniMapPlayer(go, isMyPlayer);
            GyUtils.ReloadRingNameTag(characterBean);
            GyUtils.ReloadMedalNameTag(characterBean);
            return go;
        }

        /**
         * 进入游戏: 载入地图, 创建自己的角色
         */
        // ←12: int mapId, short spawnPoint, long exp, long levelUpExp, 角色数据
        private void EnterGame(DataInputStream dis)
        {
            // A zero position tells PlaceMyPlayer there is no stored spot, so with no portal name
            // it uses the spawn point.
            EnterMap(dis, Vector2.zero);
        }

        /**
         * 断线重连(→213)或换频道之后重新进入地图, 角色回到原来的位置
         */
        // ←339: 同 ←12
        private void ReenterMap(DataInputStream dis)
        {
            // The stored position is read and cleared at once, so a later EnterGame or ReenterMap
            // cannot reuse it.
            var position = PlayerMoveController.oldAnchoredPosition;
            PlayerMoveController.oldAnchoredPosition = Vector2.zero;
            EnterMap(dis, position);
        }

        private void EnterMap(DataInputStream dis, Vector2 position)
        {
            // The map header must be read before the character record that follows it in the same
            // message.
            var mapId = dis.ReadInt();
            GlobalCache.MapSpawnPoint = dis.ReadShort();
            var exp = dis.ReadLong();
            var levelUpExp = dis.ReadLong();

            // The player is placed in the LoadAll callback; if that callback runs before the node
            // below exists, PlaceMyPlayer finds no player and only unlocks map changes.
            new MapLoader(mapId).LoadAll(() => PlaceMyPlayer(null, position));

            var characterBean = ReadCharDataAndCreateCharNode(dis, true).GetComponent<CharacterBean>();
            var stats = characterBean.characterStatsBean;
            // The record's current HP and MP are passed as both the old and the new value.
            GyUtils.Instance.UpdateCharacterHp(characterBean, stats.hp, stats.hp);
            GyUtils.Instance.UpdateCharacterMp(characterBean, stats.mp, stats.mp);
            GyUtils.Instance.UpdateCharacterMeso(characterBean.meso);
            GyUtils.Instance.UpdateCharacterJob(characterBean.jobId);
            GyUtils.Instance.UpdateCharacterSp(characterBean.sp);
            GyUtils.Instance.UpdateCharacterEquippedPanel();
            GyUtils.Instance.UpdateCharacterDetailPanel();
            GyUtils.Instance.UpdateCharacter4StatePanel();
            UpdateExpBar(exp, levelUpExp);
        }

        /**
         * 换地图: 保留自己的角色(背包, buff), 载入新地图后放到目标传送口
         */
        // ←20: int mapId, UTF portalName(空为出生点)
        private void ChangeMap(DataInputStream dis)
        {
            var mapId = dis.ReadInt();
            var portalName = dis.ReadUTF();

            // The player is taken out of the old map's layer and its movement controller is
            // removed before the new map loads; both are restored below.
            var my = GyUtils.Instance.FindMyPlayer();
            if (null != my)
            {
                Object.DestroyImmediate(my.GetComponent<PlayerMoveController>());
                my.transform.SetParent(null, false);
            }

            new MapLoader(mapId).LoadAll(() => PlaceMyPlayer(portalName, Vector2.zero));

            // Without an own player, only the map is loaded.
            if (null == my)
            {
                return;
            }
            my.transform.SetParent(GameObject.Find("GameCanvas/GamePanel/layer_7/myPlayer").transform, false);
            // The new controller keeps the in-channel index stored on CharacterBeanEx.
            my.AddComponent<PlayerMoveController>().index = (my.GetComponent<CharacterBean>().hotFixEx as CharacterBeanEx).index;
            AddMiniMapPlayer(my, true);
            (my.GetComponent<PeltaRen.CharacterLoader>().hotFixEx as CharacterLoader).ReloadAll(true);
        }

        /**
         * 小地图上的角色点, 跟随角色移动; 组队/家族/好友的颜色由各自的列表刷新
         */
        private static void AddMiniMapPlayer(GameObject player, bool isMyPlayer)
        {
            // Maps without a mini map get no dot.
            if (!MapLoader.isHaveMiniMap)
            {
                return;
            }
            var miniMapImage = GameObject.Find("UICanvas/CharUI/MiniMapPanel/MapMask/MiniMapImage");
            var dot = GyUtils.Instance.LoadImageNode(miniMapImage, "MiniMapPlayer");
            var miniMapPlayer = dot.AddComponent<MiniMapPlayer>();
            miniMapPlayer.isMyPlayer = isMyPlayer;
            miniMapPlayer.characterName = player.GetComponent<CharacterBean>().characterName;
            miniMapPlayer.player = player.transform as RectTransform;
            miniMapPlayer.origin = MapLoader.miniMapOrigin;
            miniMapPlayer.scale = new Vector2(MapLoader.miniMapScaleX, MapLoader.miniMapScaleY);
            var image = dot.GetComponent<Image>();
            // Your own player and other players get different icons; the sprite arrives
            // asynchronously, and SetNativeSize then sizes the dot to it.
            MapLoader.minimapSpriteAtlas.GetImage(isMyPlayer ? "/Map/MapHelper/minimap.user.png" : "/Map/MapHelper/minimap.another.png", sprite =>
            {
                image.sprite = sprite;
                image.SetNativeSize();
            });
        }

        /**
         * 地图载入后放置自己的角色: 指定位置, 传送口, 或出生点; 解锁传送
         */
        private static void PlaceMyPlayer(string portalName, Vector2 position)
        {
            // Map changes are unlocked first, even if the player is not found.
            GlobalCache.ChangeMapLock = false;
            var my = GyUtils.Instance.FindMyPlayer();
            if (null == my)
            {
                return;
            }

            var rt = my.transform as RectTransform;
            var portal = string.IsNullOrEmpty(portalName) ? null : GyUtils.Instance.FindPortal(portalName);
            // Placement order: a non-zero stored position, then the named portal, then the spawn
            // point; a stored position of exactly zero counts as none.
            if (Vector2.zero != position)
            {
                rt.anchoredPosition = position;
            }
            else if (null != portal)
            {
                rt.anchoredPosition = portal.anchoredPosition;
            }
            else
            {
                GyUtils.Instance.UpdatePositionToSpawnPoint(rt);
            }

            var playerMoveController = my.GetComponent<PlayerMoveController>();
            if (null != playerMoveController)
            {
                // The controller's newPosition is set to the placed spot.
                playerMoveController.newPosition = rt.anchoredPosition;
            }
        }

        /**
         * 换地图失败: 解锁传送
         */
        // ←22: UTF message(空为不提示)
        private void ChangeMapError(DataInputStream dis)
        {
            var message = dis.ReadUTF();
            // Both the global map lock and the controller's teleport lock are released, so another
            // map change can start.
            GlobalCache.ChangeMapLock = false;
            var my = GyUtils.Instance.FindMyPlayer();
            var playerMoveController = null == my ? null : my.GetComponent<PlayerMoveController>();
            if (null != playerMoveController)
            {
                playerMoveController.isTeleportLock = false;
            }

            GyUtils.Instance.FadeOut();
            // An empty message ends the fade without an alert.
            if (!string.IsNullOrEmpty(message))
            {
                GyUtils.Instance.AlertBlueOK(message);
            }
        }

        /**
         * 换频道(→256 的回复): 连接新频道, 连接后发送 →213 重新进入(回复 ←339)
         */
        // ←256: short channelId, UTF ip, int port
        private void ChangeChannel(DataInputStream dis)
        {
            // All three fields are read now, since the fade callback runs later.
            var newChannelId = dis.ReadShort();
            var ip = dis.ReadUTF();
            var port = dis.ReadInt();

            GyUtils.Instance.FadeIn(() =>
            {
                var my = GyUtils.Instance.FindMyPlayer();
                if (null != my)
                {
                    // Saves the current spot for ReenterMap to restore after reconnecting.
                    PlayerMoveController.oldAnchoredPosition = (my.transform as RectTransform).anchoredPosition;
                }

                var oldClient = GameObject.Find("Init").GetComponent<PeltaRen.WebSocketChannelClient>();
                if (null != oldClient)
                {
                    // The old channel component is closed and destroyed before the new connection
                    // is made.
                    oldClient.Close();
                    Object.Destroy(oldClient);
                }

                ConnectServer(null, ip, port);
                channelId = newChannelId;
                // Set on the new client instance, so that once it connects it sends the re-enter
                // request with the selected character uid.
                PeltaRen.WebSocketChannelClient.Instance.connectedAction = () =>
                {
                    var dos = new DataOutputStream();
                    dos.WriteShort(ChannelCommandConstants.ENTER_GAME_AGAIN);
                    dos.WriteUTF(GlobalCache.SelectedCharacterUid);
                    Send(dos.ToByteArray());
                };
            });
        }

        /**
         * 拾取: 掉落物飞向拾取的角色或宠物后消失
         */
        // ←38: UTF characterUid, UTF dropUnique, bool byPet, short petIndex
        private void PickUp(DataInputStream dis)
        {
            // All four fields are read before searching, even when no drop matches.
            var characterUid = dis.ReadUTF();
            var unique = dis.ReadUTF();
            var byPet = dis.ReadBool();
            var petIndex = dis.ReadShort();

            // Looks up the drop by unique id among objects tagged DropItem; only the first match
            // is animated, and nothing happens if none matches.
            foreach (var dropNode in GameObject.FindGameObjectsWithTag("DropItem"))
            {
                var dataBean = dropNode.GetComponent<DropDataBean>();
                if (null == dataBean || unique != dataBean.unique)
                {
                    continue;
                }

                // The collider and movement controller are removed at once, so the drop cannot be
                // picked up again and stops its own movement during the 0.3 s fly-out.
                Object.DestroyImmediate(dropNode.GetComponent<BoxCollider2D>());
                Object.DestroyImmediate(dropNode.GetComponent<DropItemMoveController>());
                var picker = byPet ? GyUtils.FindPet(petIndex) : GyUtils.Instance.FindPlayer(characterUid);
                var start = dropNode.transform.position;
                var img = dropNode.GetComponent<Image>();
                GyUtils.Instance.Transition(time =>
                {
                    // The node may be gone before a step runs; that step is then skipped.
                    if (null == dropNode)
                    {
                        return;
                    }
                    if (null != picker)
                    {
                        // The target is 30 units above the picker and is read again at each step,
                        // so the drop follows a moving picker; with no picker it only fades.
                        dropNode.transform.position = Vector3.Lerp(start, picker.transform.position + new Vector3(0, 30, 0), time);
                    }
                    if (null != img)
                    {
                        var color = img.color;
                        // Alpha is Lerp(1, 0, time); for example, time 0.5 gives 0.5.
                        color.a = Mathf.Lerp(1, 0, time);
                        img.color = color;
                    }
                }, 0.3f, () =>
                {
                    if (null != dropNode)
                    {
                        // At the end the node goes back to the pool rather than being destroyed.
                        GyUtils.Instance.DeleteGameObjectToPool(dropNode);
                    }
                });
                return;
            }
        }

        // ←64: (空)
        private void PlayAudioPickUp()
        {
            GyUtils.Instance.PlayHttpAudio("/Game/PickUp");
        }

        // ←67: UTF characterUid, int itemId
        private void PlayAudioUseItem(DataInputStream dis)
        {
            var characterUid = dis.ReadUTF();
            var itemId = dis.ReadInt();
            var player = GyUtils.Instance.FindPlayer(characterUid);
            if (null == player)
            {
                return;
            }

            // The item id is padded to eight digits, so 2000000 becomes "/Item/02000000.Use"; the
            // sound plays at the user's position.
            GyUtils.Instance.PlayHttpAudio(string.Format("/Item/{0:D8}.Use", itemId), player.transform.position);
        }

        /**
         * 自己的全部背包物品(含已穿装备)
         */
        // ←65: short equipCount, 装备(GyUtils.ReadSingleEquipData)×equipCount, short itemCount, 物品(GyUtils.ReadSingleItemNotEquip)×itemCount
        private void GetAllInventoryItem(DataInputStream dis)
        {
            var characterBean = GyUtils.Instance.FindMyPlayerData();
            if (null != characterBean)
            {
                // All five lists are emptied, so the full list replaces the inventory instead of
                // adding to it.
                characterBean.itemEquipList.Clear();
                characterBean.itemConsumeList.Clear();
                characterBean.itemInstallList.Clear();
                characterBean.itemEtcList.Clear();
                characterBean.itemCashList.Clear();
            }

            // Equipment records come first and then the others; each count is read just before its
            // records.
            for (int i = 0, equipCount = dis.ReadShort(); i < equipCount; i++)
            {
                GyUtils.AddInventoryItem(characterBean, GyUtils.ReadSingleEquipData(dis));
            }
            for (int i = 0, itemCount = dis.ReadShort(); i < itemCount; i++)
            {
                GyUtils.AddInventoryItem(characterBean, GyUtils.ReadSingleItemNotEquip(dis));
            }

            RefreshMyInventory();
        }

        /**
         * 背包增加一个物品(同 uid 的旧物品被替换, 如数量变化)
         */
        // ←66: bool isEquip, 装备(GyUtils.ReadSingleEquipData) 或 物品(GyUtils.ReadSingleItemNotEquip)
        private void AddItemToInventory(DataInputStream dis)
        {
            // The leading bool selects which record reader consumes the rest of the message.
            IItem item = dis.ReadBool() ? GyUtils.ReadSingleEquipData(dis) : GyUtils.ReadSingleItemNotEquip(dis);
            GyUtils.AddInventoryItem(GyUtils.Instance.FindMyPlayerData(), item);
            RefreshMyInventory();
        }

        // ←47: UTF itemUid
        private void DeleteInventoryItem(DataInputStream dis)
        {
            GyUtils.RemoveInventoryItem(GyUtils.Instance.FindMyPlayerData(), dis.ReadUTF());
            RefreshMyInventory();
        }

        private static void RefreshMyInventory()
        {
            // Shared by the three inventory handlers, so the item panel and the equipped panel are
            // both refreshed.
            ChangeItemsPanelContent.RefreshInventory();
            GyUtils.Instance.UpdateCharacterEquippedPanel();
        }

        // ←56: UTF characterUid, long hp
        private void HealHpByUseItem(DataInputStream dis)
        {
            var characterUid = dis.ReadUTF();
            var hp = dis.ReadLong();
            var characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            if (null == characterBean)
            {
                return;
            }

            var oldHp = characterBean.characterStatsBean.hp;
            // The blue number shows only a gain: new HP 150 over 100 shows 50, while a drop shows
            // nothing but still updates the bar.
            if (hp > oldHp)
            {
                GyUtils.Instance.ShowBlueDamage(hp - oldHp, (characterBean.transform as RectTransform).anchoredPosition, 64, true);
            }
            characterBean.characterStatsBean.hp = hp;
            GyUtils.Instance.UpdateCharacterHp(characterBean, oldHp, hp);
        }

        // ←115: UTF characterUid, long mp
        private void HealMpByUseItem(DataInputStream dis)
        {
            var characterUid = dis.ReadUTF();
            var mp = dis.ReadLong();
            var characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            if (null == characterBean)
            {
                return;
            }

            // MP is set without a floating number, unlike HP.
            var oldMp = characterBean.characterStatsBean.mp;
            characterBean.characterStatsBean.mp = mp;
            GyUtils.Instance.UpdateCharacterMp(characterBean, oldMp, mp);
        }

        // ←34: int gainedExp, long exp, long levelUpExp
        private void GainExp(DataInputStream dis)
        {
            var gainedExp = dis.ReadInt();
            var exp = dis.ReadLong();
            var levelUpExp = dis.ReadLong();
            GyUtils.Instance.PushChatBoxMessage(string.Format(GyUtils.S2T("获得经验值 (+{0})"), gainedExp), Color.yellow);
            UpdateExpBar(exp, levelUpExp);
        }

        /**
         * 升级(→49 的回复, 广播): 升级动画, HP/MP 回满
         */
        // ←49: UTF characterUid, short level, short ap, short sp, long maxHp, long maxMp, long exp, long levelUpExp
        private void LevelUp(DataInputStream dis)
        {
            var characterUid = dis.ReadUTF();
            var level = dis.ReadShort();
            var ap = dis.ReadShort();
            var sp = dis.ReadShort();
            var maxHp = dis.ReadLong();
            var maxMp = dis.ReadLong();
            var exp = dis.ReadLong();
            var levelUpExp = dis.ReadLong();

            var characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            if (null == characterBean)
            {
                return;
            }

            characterBean.level = level;
            GyUtils.PlayLevelUpAnimation(characterBean.gameObject);
            GyUtils.Instance.PlayHttpAudio("/Game/LevelUp", characterBean.transform.position);

            var stats = characterBean.characterStatsBean;
            // The old values are kept before they are overwritten, so the bar updates receive both
            // the old and the new values.
            long oldHp = stats.hp, oldMp = stats.mp, oldMaxHp = stats.maxHp, oldMaxMp = stats.maxMp;
            stats.maxHp = maxHp;
            stats.maxMp = maxMp;
            // A level-up refills HP and MP to the new maxima.
            stats.hp = maxHp;
            stats.mp = maxMp;
            GyUtils.Instance.UpdateCharacterHp(characterBean, oldHp, maxHp, oldMaxHp);
            GyUtils.Instance.UpdateCharacterMp(characterBean, oldMp, maxMp, oldMaxMp);

            // Other players only get the level, the animation and the bars; AP, SP, the panels and
            // the exp bar belong to the selected character.
            if (characterUid != GlobalCache.SelectedCharacterUid)
            {
                return;
            }

            characterBean.ap = ap;
            characterBean.sp = sp;
            GyUtils.Instance.UpdateCharacterSp(sp);
            GyUtils.Instance.UpdateCharacterDetailPanel();
            GyUtils.Instance.UpdateCharacter4StatePanel();
            UpdateExpBar(exp, levelUpExp);
        }

        // ←50: short strength, short ap
        private void UpPlayerStatsStrength(DataInputStream dis)
        {
            UpPlayerStats(dis, (stats, value) => stats.strength = value);
        }

        // ←51: short dexterity, short ap
        private void UpPlayerStatsDexterity(DataInputStream dis)
        {
            UpPlayerStats(dis, (stats, value) => stats.dexterity = value);
        }

        // ←52: short intelligence, short ap
        private void UpPlayerStatsIntelligence(DataInputStream dis)
        {
            UpPlayerStats(dis, (stats, value) => stats.intelligence = value);
        }

        // ←53: short luck, short ap
        private void UpPlayerStatsLuck(DataInputStream dis)
        {
            UpPlayerStats(dis, (stats, value) => stats.luck = value);
        }

        /// <summary>
        /// Shared body of the four stat handlers; setStat chooses which stat gets the value.
        /// </summary>
        private static void UpPlayerStats(DataInputStream dis, System.Action<CharacterStatsBean, short> setStat)
        {
            // Both shorts are read before the null check, so the message is consumed even when the
            // player is missing.
            var value = dis.ReadShort();
            var ap = dis.ReadShort();
            var characterBean = GyUtils.Instance.FindMyPlayerData();
            if (null == characterBean)
            {
                return;
            }

            setStat(characterBean.characterStatsBean, value);
            characterBean.ap = ap;
            GyUtils.Instance.UpdateCharacterDetailPanel();
            GyUtils.Instance.UpdateCharacter4StatePanel();
        }

        // ←44: UTF characterUid, int damage (角色受到的伤害)
        private void PlayerShowDamage(DataInputStream dis)
        {
            var characterUid = dis.ReadUTF();
            var damage = dis.ReadInt();
            var player = GyUtils.Instance.FindPlayer(characterUid);
            if (null == player)
            {
                return;
            }

            // The violet number is placed at the character's anchored position.
            GyUtils.Instance.ShowVioletDamage(damage, (player.transform as RectTransform).anchoredPosition, 64, true);
        }

        /**
         * 反应堆(可破坏的地图物体)
         */
        // ←261: int index, int id, UTF name, int x, int y(anchoredPosition), bool flip, sbyte state
        private void SpawnReactor(DataInputStream dis)
        {
            var index = dis.ReadInt();
            var id = dis.ReadInt();
            var reactorName = dis.ReadUTF();
            var x = dis.ReadInt();
            var y = dis.ReadInt();
            var flip = dis.ReadBool();
            var state = dis.ReadSByte();

            var parent = GameObject.Find("GameCanvas/GamePanel/layer_7/reactor");
            // Without the reactor layer, the record is read but dropped.
            if (null == parent)
            {
                return;
            }

            // Any reactor with the same index is destroyed first, so a reactor sent again replaces
            // the old one.
            foreach (var old in Object.FindObjectsOfType<Reactor>())
            {
                if (index == old.index)
                {
                    Object.DestroyImmediate(old.gameObject);
                }
            }

            var reactor = GyUtils.Instance.LoadNodeNotImage(parent, index.ToString()).AddComponent<Reactor>();
            reactor.index = index;
            reactor.id = id;
            reactor.reactorName = reactorName;
            reactor.x = x;
            reactor.y = y;
            reactor.flip = flip;
            reactor.state = state;
        }

        /**
         * 技能 buff 结束后撤销它对角色的影响: 仍在施放则停止, 去掉技能特效, 变身恢复外观
         */
        private void CancelSkillAction(CharacterBean characterBean, int skillId, PeltaRen.CharacterLoader characterLoader, CharacterLoader ex)
        {
            // Returns when there is no bean or extension loader; the caller may pass either as
            // null.
            if (null == characterBean || null == ex)
            {
                return;
            }

            ex.StopAttack(skillId, false);

            var animationEffect = characterBean.transform.Find("AnimationEffect");
            if (null != animationEffect)
            {
                var prefix = string.Format("PlaySkillEffectAnimate_{0}_", skillId);
                // Walks the children backwards and removes every effect whose name starts with
                // this skill's prefix.
                for (var i = animationEffect.childCount - 1; i >= 0; i--)
                {
                    var child = animationEffect.GetChild(i);
                    if (child.name.StartsWith(prefix))
                    {
                        Object.Destroy(child.gameObject);
                    }
                }
            }

            // 变身, 超级变身
            if (5111005 == skillId || 5121003 == skillId)
            {
                ex.ReloadAll(false);
            }
        }

        // 经验条: CharUI/BottomStat/Gauge/ExpBar 的填充比例和 ExpText(同 HpBar, HpText)
        private static void UpdateExpBar(long exp, long levelUpExp)
        {
            var gauge = GameObject.Find("UICanvas").transform.Find("CharUI/BottomStat/Gauge");
            if (null == gauge)
            {
                return;
            }

            // The fill is exp / levelUpExp clamped to 0..1, so 250 / 1000 gives 0.25; a levelUpExp
            // of zero or less shows an empty bar and avoids dividing by zero.
            gauge.Find("ExpBar").GetComponent<Image>().fillAmount = levelUpExp > 0 ? Mathf.Clamp01((float)exp / levelUpExp) : 0f;
            // The text shows both numbers, for example "[250/1000]".
            gauge.Find("ExpText").GetComponent<Text>().text = string.Format("[{0}/{1}]", exp, levelUpExp);
        }

        private static Transform CharSelectArea()
        {
            // The selection page uses the same otherPlayers layer as other players in a map.
            return GameObject.Find("GameCanvas/GamePanel/layer_7/otherPlayers").transform;
        }

        // 选角色页: 角色按顺序排位, 只显示第 page 页的3个角色
        private static void ShowCharSelectPage(int page)
        {
            Object.FindObjectOfType<CharSelectPage>().page = page;

            var area = CharSelectArea();
            // Slots are recomputed from child order: child 5 goes to x 250 + 150 × 2 = 550 and is
            // visible only on page 1.
            for (var i = 0; i < area.childCount; i++)
            {
                (area.GetChild(i) as RectTransform).anchoredPosition = new Vector2(CHAR_SELECT_X + CHAR_SELECT_SPACING * (i % 3), CHAR_SELECT_Y);
                area.GetChild(i).gameObject.SetActive(i / 3 == page);
            }
        }

        // 删除角色后: 剩下的角色重新排位, 留在当前页(该页已空时到最后一页)
        internal static void ReloadCharSelectPage()
        {
            var charSelectPage = Object.FindObjectOfType<CharSelectPage>();
            if (null != charSelectPage)
            {
                // The last page is (childCount − 1) / 3, and at least 0: with 4 characters left on
                // page 2, min(2, 1) = 1; with none left, the page is 0.
                ShowCharSelectPage(Mathf.Min(charSelectPage.page, Mathf.Max(0, (CharSelectArea().childCount - 1) / 3)));
            }
        }

        // 登录界面翻页(同 GoHomePage, GoNewCharPage)
        private static void MoveLoginCameras(float y)
        {
            // Both the main camera and the UI camera move to the same y over 0.5 s, so the two
            // stay aligned.
            GyUtils.Instance.PlayResourceAudio("UI/ScrollUp");
            var position = Camera.main.transform.position;
            position.y = y;
            GyUtils.Instance.StartCoroutine(GyUtils.Instance.MovePosition(Camera.main.transform, position, 0.5f, null));
            GyUtils.Instance.StartCoroutine(GyUtils.Instance.MovePosition(GameObject.Find("UICamera").transform, position, 0.5f, null));
        }

        // 登录按钮和进入游戏按钮在发送请求时禁用, 收到回复后恢复
        private static void ResetLoginButtons()
        {
            ResetButton(Object.FindObjectOfType<LoginAction>());
            ResetButton(Object.FindObjectOfType<HotFix_Project.EnterGame>());
        }

        private static void ResetButton(Component component)
        {
            // A missing component or ButtonEffect is ignored.
            var buttonEffect = null == component ? null : component.GetComponent<ButtonEffect>();
            if (null != buttonEffect)
            {
                buttonEffect.ResetClick();
            }
        }
    }
}
