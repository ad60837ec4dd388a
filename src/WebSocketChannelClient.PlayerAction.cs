/*
 * Decodes player-related messages from the channel server and applies them to the scene, the
 * caches and the UI. Each handler receives a DataInputStream and reads its fields in a fixed order
 * that must match what the server writes. It usually finds the character through GyUtils and
 * returns quietly when the character is not loaded. Panel refreshes and dialogs happen only when
 * the character is GlobalCache.SelectedCharacterUid. Appearance changes go through the
 * PeltaRen.CharacterLoader component and the hot-fix CharacterLoader stored in its hotFixEx field;
 * the dress and undress handlers share UpdateCharacterLoaderEquipId. PlayerDied sends relive
 * requests back with Send.
 */
using BestHTTP;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

namespace HotFix_Project
{
    /**
     * Web Socket Channel, 客户端
     * 
     * 热修复中不要向Unity引擎发起请求, 例如: timeScale, 因为服务器中没有该逻辑
     * 在热修复中发起请求, 可能造成服务器中断连接甚至退出程序
     */
    public partial class WebSocketChannelClient
    {



        /**
         * 重新载入任务列表
         */
        private void ReloadAllQuest(DataInputStream dis)
        {
            // 读取列表长度
            int size = dis.ReadInt();

            // 清除现有任务列表
            GlobalCache.AllQuestState.Clear();
            // The cache is cleared before the loop, so a size of zero leaves an empty quest list
            // while the icons and the panel below are still refreshed. Each quest record is npcId
            // int, questId int, state sbyte, then a counted list of kill conditions and a counted
            // list of item conditions; each count is an int.
            for (int i = 0; i< size; i++)
            {
                // 创建任务bean
                QuestStateBean questStateBean = new QuestStateBean();
                // These three reads must stay in this order and at these widths. A shift of one
                // byte would misalign every later record in the stream.
                questStateBean.npcId = dis.ReadInt(); // 首次出现NPC的ID
                questStateBean.questId = dis.ReadInt();
                questStateBean.state = dis.ReadSByte();

                // 创建扩展对象
                QuestStateBeanEx questStateBeanEx = new QuestStateBeanEx();
                // The condition lists below are filled through this extension object, so it has to
                // be attached before the loops.
                questStateBean.hotFixEx = questStateBeanEx;

                // 任务完成条件: 杀死指定怪物
                int killMobSize = dis.ReadInt();
                // Each kill condition is three values: mobId as an int, then killedCount and
                // needKillCount as shorts. For example, two conditions take 2 × (4 + 2 + 2) = 16
                // bytes after the count.
                for (int j = 0; j < killMobSize; j++)
                {
                    QuestEndKillMobBean q = new QuestEndKillMobBean();
                    q.mobId = dis.ReadInt();
                    q.killedCount = dis.ReadShort();
                    q.needKillCount = dis.ReadShort();

                    // Kill and item conditions stay in the order the server sent them.
                    questStateBeanEx.questEndKillMobList.Add(q);
                }

                // 任务完成条件: 上交物品
                int needItemSize = dis.ReadInt();
                // Each item condition is an int itemId and a short needCount. Unlike kill
                // conditions, no current count is read here.
                for (int j = 0; j < needItemSize; j++)
                {
                    QuestEndNeedItemBean q = new QuestEndNeedItemBean();
                    q.itemId = dis.ReadInt();
                    q.needCount = dis.ReadShort();

                    questStateBeanEx.questEndNeedItemList.Add(q);
                }

                // Entries are keyed by questId. npcId is kept only as a field on the bean.
                GlobalCache.AllQuestState.Add(questStateBean.questId, questStateBean);
            }
            // NPC icons are refreshed only after the whole list is rebuilt, so they never read a
            // half-filled cache.
            GyUtils.Instance.RefreshAllNpcQuestIconInCurrentMap();

            // Reload Ui
            GameObject questPanelNode = GameObject.Find("UICanvas").transform.Find("CharUI/QuestPanel").gameObject;
            // The panel is found by a fixed path under "UICanvas". It reloads from the cache that
            // was just rebuilt.
            QuestPanel questPanel = questPanelNode.GetComponent<QuestPanel>();
            questPanel.Reload();
        }

        /**
         * 改变角色动作
         */
        private void ChangeMotion(DataInputStream dis)
        {
            // Wire order is uid, motion name, facing, ladder/rope flag, layer index, attacking
            // flag. All six values are read before any lookup, so the stream is consumed in full
            // even when the character is missing.
            String characterUid = dis.ReadUTF();
            String motionName = dis.ReadUTF();
            bool faceToRight = dis.ReadBool();
            bool onLadderRope = dis.ReadBool();
            sbyte layerIndex = dis.ReadSByte();
            bool isAttacking = dis.ReadBool();

            // isSelf only selects the parent node under the layer. Every other step applies the
            // same way to any player.
            bool isSelf = characterUid == GlobalCache.SelectedCharacterUid;
            CharacterBean characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            // Nothing below runs unless both the character data and its CharacterLoader exist.
            if (null == characterBean) return;

            PeltaRen.CharacterLoader characterLoader = characterBean.GetComponent<PeltaRen.CharacterLoader>();
            if (null == characterLoader) return;

            // 同步是否在爬梯子
            PlayerMoveController playerMoveController = characterBean.GetComponent<PlayerMoveController>();
            if (null != playerMoveController)
            {
                // The ladder/rope flag is set before the motion change at the end of the method.
                playerMoveController.isOnLadderRope = onLadderRope;
            }

            // 更换角色层级
            GameObject searchNode = GameObject.Find($"GameCanvas/GamePanel/layer_{layerIndex}/" + (isSelf? "myPlayer" : "otherPlayers"));
            if (null != searchNode)
            {
                // Reparenting moves the character into that layer's container, which changes which
                // scene objects it is drawn among.
                characterBean.transform.SetParent(searchNode.transform);
            }

            // 设置攻击状态
            characterLoader.isAttacking = isAttacking;

            // 设置角色动作
            CharacterLoader hotFixCharacterLoader = characterLoader.hotFixEx as CharacterLoader;
            // The facing that came with the message is passed straight into the motion change. No
            // separate FaceToRight/FaceToLeft call is made here.
            hotFixCharacterLoader.ChangeMotion(motionName, false, faceToRight);
        }

        /**
         * 朝向角色右
         */
        private void FaceToRight(DataInputStream dis)
        {
            // Only a uid follows the command. The facing is implied by which handler the message
            // reached.
            String characterUid = dis.ReadUTF();
            CharacterBean characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            if (null == characterBean) return;

            PeltaRen.CharacterLoader characterLoader = characterBean.GetComponent<PeltaRen.CharacterLoader>();
            // The flip is scheduled through StartDelayExecute with a zero delay rather than called
            // directly. The null-conditional operator covers a character that has no
            // CharacterLoader component.
            GyUtils.Instance.StartDelayExecute(() => 
            {
                characterLoader?.FaceToRight();
            }, 0);
        }

        /**
         * 朝向角色左
         */
        private void FaceToLeft(DataInputStream dis)
        {
            // Mirror of FaceToRight: reads a uid and schedules FaceToLeft through
            // StartDelayExecute with zero delay.
            String characterUid = dis.ReadUTF();
            CharacterBean characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            if (null == characterBean) return;

            PeltaRen.CharacterLoader characterLoader = characterBean.GetComponent<PeltaRen.CharacterLoader>();
            GyUtils.Instance.StartDelayExecute(() =>
            {
                // This runs when the delayed call fires. characterLoader was captured when the
                // message was handled.
                characterLoader?.FaceToLeft();
            }, 0);
        }

        /**
         * 角色移动
         */
        private void PlayerMove(DataInputStream dis)
        {
            // Wire order is player id (short), facing (bool), then x and y as floats. Players are
            // looked up by this short channel id here, not by uid as in the other handlers.
            short Channel_player_id = dis.ReadShort();
            bool faceToRight = dis.ReadBool();

            // 读取XY坐标
            float x = dis.ReadFloat();
            // x and y are the target position. Which of the two positions below they become
            // depends on the camera check.
            float y = dis.ReadFloat();

            GameObject player = GyUtils.Instance.FindPlayer(Channel_player_id);
            // The method stops without changes when the player or its PlayerMoveController is
            // missing.
            if (null == player) return;

            // 获取角色控制器
            PlayerMoveController playerMoveController = player.GetComponent<PlayerMoveController>();
            if (null == playerMoveController)
            {
                return;
            }

            // The hot-fix loader is taken from hotFixEx and is used below only for the facing
            // checks.
            PeltaRen.CharacterLoader characterLoader = player.GetComponent<PeltaRen.CharacterLoader>();
            CharacterLoader hotFixCharacterLoader = characterLoader.hotFixEx as CharacterLoader;
            // 校验是否在附近, 不在附近则隐藏
            if (GyUtils.IsNearByCamera(playerMoveController.rt.position))
            {
                // The check uses the character's current rt.position, before the new coordinates
                // are applied. A player who is about to move into view is shown only on a later
                // message.
                characterLoader.actionOffset?.SetActive(true);
            }
            else
            {
                // Away from the camera, the visuals under actionOffset are hidden.
                characterLoader.actionOffset?.SetActive(false);
                // 终止后续代码执行
                playerMoveController.newPosition = new Vector2(x, y);
                // Only this branch writes anchoredPosition. In the visible branch only newPosition
                // changes, leaving PlayerMoveController to move the character toward it.
                playerMoveController.rt.anchoredPosition = playerMoveController.newPosition;
                return;
            }

            // 更新坐标
            playerMoveController.newPosition = new Vector2(x, y);

            // 角色朝向左边
            if (!faceToRight)
            {
                // FaceToLeft is called only when the current facing differs, so repeated move
                // messages with the same facing do nothing here.
                if (hotFixCharacterLoader.IsFacingRight())
                {
                    hotFixCharacterLoader.FaceToLeft();
                }
            }

            // 角色朝向右边
            if (faceToRight)
            {
                // Same check for the right side: the flip happens only when the character is not
                // already facing right.
                if (!hotFixCharacterLoader.IsFacingRight())
                {
                    hotFixCharacterLoader.FaceToRight();
                }
            }
        }

        /**
         * 玩家聊天
         */
        private void PlayerChat(DataInputStream dis)
        {
            // The uid and the text are both read before the lookup, so the stream is consumed in
            // full even when the speaker is not loaded.
            String characterUid = dis.ReadUTF();
            String message = dis.ReadUTF();

            CharacterBean characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            if (null == characterBean) return;

            // The text is shown in a balloon tied to this character's data through
            // GyUtils.ReloadRingChatBalloon.
            GyUtils.ReloadRingChatBalloon(characterBean, message);
        }

        /**
         * 玩家死亡后自动复活到最近的城镇
         */
        private void PlayerReliveToNearCity(DataInputStream dis)
        {
            // 最大HP
            long maxHp = dis.ReadLong();
            // The stream carries only the new max HP and the target map. No uid is sent, so this
            // handler always acts on the selected character.
            int toMap = dis.ReadInt();

            // The lookup uses GlobalCache.SelectedCharacterUid rather than a uid from the stream.
            CharacterBean characterBean = GyUtils.Instance.FindPlayerData(GlobalCache.SelectedCharacterUid);
            if (null == characterBean) return;

            // VK #3717
            long hp = characterBean.characterStatsBean.hp;
            // The display gets the cached current hp together with the max value from the server.
            GyUtils.Instance.UpdateCharacterHp(characterBean, hp, maxHp);

            // 淡入效果
            GyUtils.Instance.FadeIn(() => 
            {
                // The map change runs as the callback of FadeIn, so it starts only when the fade
                // finishes. "sp" is passed through to ChangeMap unchanged.
                GyUtils.ChangeMap(toMap, "sp");
            });
        }


        /// <summary>
        /// Handles an equipment removal. Wire order is uid, equip id (int), slot position (short),
        /// then the new max HP and max MP as longs. The flow is: update stats, remove the inventory
        /// entry at that slot, clear the slot on the loaders, redraw, refresh HP/MP and name tags,
        /// then refresh the selected character's panels.
        /// </summary>
        private void EquipUndress(DataInputStream dis)
        {
            // All five values are read before the character lookup, so the stream stays aligned
            // when the character is absent.
            String characterUid = dis.ReadUTF();
            int equipId = dis.ReadInt();
            short position = dis.ReadShort();
            long maxHp = dis.ReadLong();
            long maxMp = dis.ReadLong();

            // Stats are changed only for a character that is currently loaded.
            CharacterBean characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            if (null == characterBean) return;

            // VK #3717, #3785
            long hp = characterBean.characterStatsBean.hp; // 获取依然使用旧的MaxHp
            // hp and mp are read before the max values below are overwritten, so they hold the
            // values from before the change.
            long mp = characterBean.characterStatsBean.mp; // 获取依然使用旧的MaxMp
            // Both loaders are needed: some slots live on the base component and others on the
            // hot-fix object, as UpdateCharacterLoaderEquipId shows.
            PeltaRen.CharacterLoader characterLoader = characterBean.GetComponent<PeltaRen.CharacterLoader>();
            CharacterLoader hotFixCharacterLoader = characterLoader.hotFixEx as CharacterLoader;

            // The server values replace the stored maxima before the HP/MP displays are refreshed
            // further down.
            characterBean.characterStatsBean.maxHp = maxHp; // 角色最大生命值
            characterBean.characterStatsBean.maxMp = maxMp; // 角色最大魔力值

            // 背包中移除指定部位的装备
            ItemEquipBean itemEquipBean = GyUtils.Instance.GetInventoryEquipByPosition(position, characterBean);
            if (null != itemEquipBean)
            {
                GyUtils.RemoveInventoryItem(characterBean, itemEquipBean.uid);
            }

            // 脱
            UpdateCharacterLoaderEquipId(characterLoader, equipId, false, -1, position);
            // ReloadAll runs after the slot ids change, so the character is redrawn without the
            // item.
            hotFixCharacterLoader.ReloadAll(false);

            // 使用获取到的MaxHp替换掉旧的MaxHp
            GyUtils.Instance.UpdateCharacterHp(characterBean, hp, hp);
            GyUtils.Instance.UpdateCharacterMp(characterBean, mp, mp);

            //VK #3789, #3956
            GyUtils.ReloadRingNameTag(characterBean); // 不能拆分为卸载戒指和装备戒指
            // Ring and medal name tags are rebuilt on every dress or undress, whatever the slot,
            // and for any character, not only the selected one.
            GyUtils.ReloadMedalNameTag(characterBean); // 不能拆分为卸载勋章和装备勋章

            // 不是自己角色退出
            if (characterUid != GlobalCache.SelectedCharacterUid) return;

            // 更新角色详情面板
            GyUtils.Instance.UpdateCharacterDetailPanel(0);

            // 更新4状态面板
            GyUtils.Instance.UpdateCharacter4StatePanel(null);
        }

        /**
         * 穿
         */
        private void EquipDress(DataInputStream dis)
        {
            // Wire order for dressing is uid, max HP and max MP as longs, then a full equip
            // record. Equip id and position are taken from that record rather than read as
            // separate fields.
            String characterUid = dis.ReadUTF();
            long maxHp = dis.ReadLong();
            long maxMp = dis.ReadLong();

            // ReadSingleEquipData consumes the equip record from the stream. It is read before the
            // lookup, so the stream stays aligned when the character is absent.
            ItemEquipBean itemEquipBean = GyUtils.ReadSingleEquipData(dis);
            int equipId = itemEquipBean.equipId;
            short position = itemEquipBean.position;

            CharacterBean characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            // When the character is not loaded, the equip record has still been read in full but
            // is not stored anywhere.
            if (null == characterBean) return;

            // VK #3717, #3785
            long hp = characterBean.characterStatsBean.hp; // 获取依然使用旧的MaxHp
            // Current hp and mp are read before the max values change, the same as in
            // EquipUndress.
            long mp = characterBean.characterStatsBean.mp; // 获取依然使用旧的MaxMp
            PeltaRen.CharacterLoader characterLoader = characterBean.GetComponent<PeltaRen.CharacterLoader>();
            // The hot-fix loader comes from hotFixEx and is redrawn after the slot update.
            CharacterLoader hotFixCharacterLoader = characterLoader.hotFixEx as CharacterLoader;

            characterBean.characterStatsBean.maxHp = maxHp; // 角色最大生命值
            // The stored maxima are replaced before the HP/MP refresh below.
            characterBean.characterStatsBean.maxMp = maxMp; // 角色最大魔力值

            // 在背包中移除指定部位的装备
            ItemEquipBean itemInventoryEquipBean = GyUtils.Instance.GetInventoryEquipByPosition(position, characterBean);
            // Whatever the cache holds at the target slot is removed first, so the new item does
            // not share its position with an old entry.
            if (null != itemInventoryEquipBean)
            {
                // The old entry is removed by its uid. The new record is added next.
                GyUtils.RemoveInventoryItem(characterBean, itemInventoryEquipBean.uid);
            }

            // 添加新读取的装备
            // VK. #3215, case_101
            GyUtils.AddInventoryItem(characterBean, itemEquipBean);

            // isDress true writes equipId into the matching slot. The position goes in as
            // equippedPosition, while oldPosition stays at -1.
            UpdateCharacterLoaderEquipId(characterLoader, equipId, true, position, -1);
            // ReloadAll is called after the slot update, so the new item appears on the character.
            hotFixCharacterLoader.ReloadAll(false);

            // 使用获取到的MaxHp替换掉旧的MaxHp
            GyUtils.Instance.UpdateCharacterHp(characterBean, hp, hp);
            // Same as EquipUndress: the current hp and mp values are passed as both arguments
            // after the maxima change.
            GyUtils.Instance.UpdateCharacterMp(characterBean, mp, mp);

            //VK #3789, #3956
            GyUtils.ReloadRingNameTag(characterBean); // 不能拆分为卸载戒指和装备戒指
            // Ring and medal tags are rebuilt for every dress message, for the same reason given
            // in EquipUndress.
            GyUtils.ReloadMedalNameTag(characterBean); // 不能拆分为卸载勋章和装备勋章

            // 不是自己角色退出
            if (characterUid != GlobalCache.SelectedCharacterUid) return;

            // 更新已装备面板
            ChangeItemsPanelContent.RefreshInventory();
            // The remaining calls refresh the inventory, equipped, detail and four-state panels,
            // close open detail panels and play a sound. None of them runs for other players.
            GyUtils.Instance.UpdateCharacterEquippedPanel();
            GyUtils.Instance.UpdateCharacterDetailPanel(0);
            GyUtils.Instance.CloseAllDetailPanel();
            GyUtils.Instance.UpdateCharacter4StatePanel(null);
            // The drag-end sound plays only for the selected character's own equip change.
            GyUtils.Instance.PlayResourceAudio("UI/DragEnd");
        }

        /**
         * 根据装备类型更换CharacterLoader装备
         */
        private static void UpdateCharacterLoaderEquipId(PeltaRen.CharacterLoader characterLoader, int oldEquipId, bool isDress,
            short equippedPosition = -1, short oldPosition = -1)
        {
            // Maps an equip id to one loader field and writes either that id (dress) or -1
            // (undress). The id given as oldEquipId is always used for the type and cash lookups,
            // even when undressing, so the field that gets cleared is the one the item occupied.
            CharacterLoader hotFixCharacterLoader = characterLoader.hotFixEx as CharacterLoader;

            // 自动识别是脱还是穿
            string equipType = GyUtils.Instance.GetEquipType(oldEquipId);
            // For example, dressing equip 1302000 writes 1302000. Undressing the same id writes -1
            // into the same field.
            int newEquipId = oldEquipId;
            if (!isDress)
            {
                newEquipId = -1;
            }

            // 改变装备
            switch (equipType)
            {
                // For a type string that matches no case, nothing changes. The caller still calls
                // ReloadAll afterwards.
                case "Cap":
                    // Each slot has a cash variant and a normal variant, chosen by IsCashShopItem
                    // on the same id. A cash cap and a normal cap can therefore be set
                    // independently.
                    if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                    {
                        hotFixCharacterLoader.cashCap = newEquipId;
                    }
                    else
                    {
                        // The normal cap, coat, pants, shoes and weapon are stored on the base
                        // PeltaRen loader. Their cash variants and the other slots use the hot-fix
                        // loader.
                        characterLoader.cap = newEquipId;
                    }
                    break;

                case "Cape":
                    if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                    {
                        hotFixCharacterLoader.cashCape = newEquipId;
                    }
                    else
                    {
                        // Unlike cap, coat, pants and shoes, the normal cape is stored on the
                        // hot-fix loader.
                        hotFixCharacterLoader.cape = newEquipId;
                    }
                    break;

                case "Coat":
                    if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                    {
                        hotFixCharacterLoader.cashCoat = newEquipId;
                    }
                    else
                    {
                        characterLoader.coat = newEquipId;
                    }
                    break;

                case "Pants":
                    if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                    {
                        hotFixCharacterLoader.cashPants = newEquipId;
                    }
                    else
                    {
                        characterLoader.pants = newEquipId;
                    }
                    break;

                case "Shoes":
                    if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                    {
                        hotFixCharacterLoader.cashShoes = newEquipId;
                    }
                    else
                    {
                        characterLoader.shoes = newEquipId;
                    }
                    break;

                case "Weapon":
                    if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                    {
                        hotFixCharacterLoader.cashWeapon = newEquipId;
                    }
                    else
                    {
                        characterLoader.weapon = newEquipId;
                    }

                    // 武器必须动到
                    characterLoader.sfx = null;
                    break;

                case "TamingMob":
                    // Integer division keeps the leading digits. For example, 1902000 / 10000 =
                    // 190, which selects the taming-mob field, and 1912000 gives 191, which
                    // selects the saddle. Any other result under TamingMob changes nothing.
                    int mainId = oldEquipId / 10000;
                    bool isTamingMob = 190 == mainId;
                    bool isTamingSaddle = 191 == mainId;

                    if (isTamingMob)
                    {
                        if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                        {
                            hotFixCharacterLoader.cashTamingMob = newEquipId;
                        }
                        else
                        {
                            hotFixCharacterLoader.tamingMob = newEquipId;
                        }
                    }
                    else if (isTamingSaddle)
                    {
                        if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                        {
                            hotFixCharacterLoader.cashTamingSaddle = newEquipId;
                        }
                        else
                        {
                            hotFixCharacterLoader.tamingSaddle = newEquipId;
                        }
                    }
                    break;

                case "Accessory":
                    // mainId was declared in the TamingMob section. C# switch sections share one
                    // scope, so it is reused here and assigned again.
                    mainId = oldEquipId / 10000;
                    // The first three kinds come from the id prefix, for example 1022000 / 10000 =
                    // 102 for eye. Necklace, belt and medal are decided by GyUtils helpers
                    // instead.
                    bool isAccessoryFrontlet = 101 == mainId;
                    bool isAccessoryEye = 102 == mainId;
                    bool isAccessoryEar = 103 == mainId;
                    bool isAccessoryNecklace = GyUtils.Instance.IsAccessoryNecklace(oldEquipId);
                    bool isAccessoryBelt = GyUtils.Instance.IsAccessoryBelt(oldEquipId);
                    bool isAccessoryMedal = GyUtils.Instance.IsAccessoryMedal(oldEquipId);

                    // The checks run in a fixed order and only the first match is written, so an
                    // id that matches a prefix never reaches the helper-based branches.
                    if (isAccessoryFrontlet)
                    {
                        if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                        {
                            hotFixCharacterLoader.cashAccessoryFrontlet = newEquipId;
                        }
                        else
                        {
                            hotFixCharacterLoader.accessoryFrontlet = newEquipId;
                        }
                    }
                    else if (isAccessoryEye)
                    {
                        if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                        {
                            hotFixCharacterLoader.cashAccessoryEye = newEquipId;
                        }
                        else
                        {
                            hotFixCharacterLoader.accessoryEye = newEquipId;
                        }
                    }
                    else if (isAccessoryEar)
                    {
                        if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                        {
                            hotFixCharacterLoader.cashAccessoryEar = newEquipId;
                        }
                        else
                        {
                            hotFixCharacterLoader.accessoryEar = newEquipId;
                        }
                    }
                    else if (isAccessoryNecklace)
                    {
                        if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                        {
                            hotFixCharacterLoader.cashAccessoryNecklace = newEquipId;
                        }
                        else
                        {
                            hotFixCharacterLoader.accessoryNecklace = newEquipId;
                        }
                    }
                    else if (isAccessoryBelt)
                    {
                        // Belt and medal have no cash variant here. The id is written to the
                        // normal field even when IsCashShopItem would return true.
                        hotFixCharacterLoader.accessoryBelt = newEquipId;
                    }
                    else if (isAccessoryMedal)
                    {
                        hotFixCharacterLoader.accessoryMedal = newEquipId;
                    }
                    break;

                case "Glove":
                    if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                    {
                        hotFixCharacterLoader.cashGlove = newEquipId;
                    }
                    else
                    {
                        hotFixCharacterLoader.glove = newEquipId;
                    }
                    break;

                case "Shield":
                    if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                    {
                        hotFixCharacterLoader.cashShield = newEquipId;
                    }
                    else
                    {
                        hotFixCharacterLoader.shield = newEquipId;
                    }
                    break;

                case "Longcoat":
                    if (GyUtils.Instance.IsCashShopItem(oldEquipId))
                    {
                        hotFixCharacterLoader.cashLongcoat = newEquipId;
                    }
                    else
                    {
                        hotFixCharacterLoader.longcoat = newEquipId;
                    }
                    break;

                // Ring slots are chosen by position, not by id. The unused position argument is
                // -1, which matches no slot. For example, dressing at -13 sets ring2 to the id,
                // and undressing from -74 sets cashRing3 to -1.
                case "Ring":
                    // ring1 = -12
                    if (-12 == equippedPosition || -12 == oldPosition)
                    {
                        hotFixCharacterLoader.ring1 = newEquipId;
                    }
                    // ring2 = -13
                    else if (-13 == equippedPosition || -13 == oldPosition)
                    {
                        hotFixCharacterLoader.ring2 = newEquipId;
                    }
                    // ring3 = -14
                    else if (-14 == equippedPosition || -14 == oldPosition)
                    {
                        hotFixCharacterLoader.ring3 = newEquipId;
                    }

                    // ring4 = -15
                    else if (-15 == equippedPosition || -15 == oldPosition)
                    {
                        hotFixCharacterLoader.ring4 = newEquipId;
                    }

                    // ring5 = -16
                    else if (-16 == equippedPosition || -16 == oldPosition)
                    {
                        hotFixCharacterLoader.ring5 = newEquipId;
                    }

                    // ring6 = -17
                    else if (-17 == equippedPosition || -17 == oldPosition)
                    {
                        hotFixCharacterLoader.ring6 = newEquipId;
                    }

                    // cashRing1 = -72
                    else if (-72 == equippedPosition || -72 == oldPosition)
                    {
                        hotFixCharacterLoader.cashRing1 = newEquipId;
                    }

                    // cashRing2 = -73
                    else if (-73 == equippedPosition || -73 == oldPosition)
                    {
                        hotFixCharacterLoader.cashRing2 = newEquipId;

                    }

                    // cashRing3 = -74
                    else if (-74 == equippedPosition || -74 == oldPosition)
                    {
                        hotFixCharacterLoader.cashRing3 = newEquipId;
                    }

                    // cashRing4 = -75
                    else if (-75 == equippedPosition || -75 == oldPosition)
                    {
                        hotFixCharacterLoader.cashRing4 = newEquipId;
                    }

                    // cashRing5 = -76
                    else if (-76 == equippedPosition || -76 == oldPosition)
                    {
                        hotFixCharacterLoader.cashRing5 = newEquipId;
                    }

                    // cashRing6 = -77
                    else if (-77 == equippedPosition || -77 == oldPosition)
                    {
                        hotFixCharacterLoader.cashRing6 = newEquipId;
                    }
                    // A ring position outside -12..-17 and -72..-77 changes no field.
                    break;
            }
        }

        /**
         * 玩家角色装备移动
         */
        private void ItemMove(DataInputStream dis)
        {
            // Wire order is tab (byte), then source and destination positions as shorts. Tabs 1 to
            // 5 select the equip, consume, install, etc and cash lists of the selected character;
            // any other value skips to the UI refresh.
            byte workingTabIndex = dis.ReadByte();
            short source = dis.ReadShort();
            short destination = dis.ReadShort();

            switch (workingTabIndex)
            {
                case 1: // 装备
                    // The lookups cross on purpose: the entry now at destination is stored as
                    // "Source", because it moves to source, and the entry at source moves to
                    // destination. For example, with source 3 and destination 7, the item at 7
                    // goes to 3 and the item at 3 goes to 7.
                    ItemEquipBean itemEquipSource = GyUtils.Instance.GetInventoryEquipByPosition(destination);
                    ItemEquipBean itemEquipDestination = GyUtils.Instance.GetInventoryEquipByPosition(source);
                    // An empty destination makes this a plain move: only the entry from source
                    // changes position.
                    if (null != itemEquipSource) itemEquipSource.position = source;
                    itemEquipDestination.position = destination;
                    break;

                case 2: // 消耗
                    // Same crossed swap for the consume list.
                    ItemConsumeBean itemConsumeSource = GyUtils.Instance.GetInventoryConsumeByPosition(destination);
                    ItemConsumeBean itemConsumeDestination = GyUtils.Instance.GetInventoryConsumeByPosition(source);
                    if (null != itemConsumeSource) itemConsumeSource.position = source;
                    itemConsumeDestination.position = destination;
                    break;

                case 3: // 设置
                    // Same crossed swap for the install list.
                    ItemInstallBean itemInstallSource = GyUtils.Instance.GetInventoryInstallByPosition(destination);
                    ItemInstallBean itemInstallDestination = GyUtils.Instance.GetInventoryInstallByPosition(source);
                    if (null != itemInstallSource) itemInstallSource.position = source;
                    itemInstallDestination.position = destination;
                    break;

                case 4: // 其他
                    // Same crossed swap for the etc list.
                    ItemEtcBean itemEtcSource = GyUtils.Instance.GetInventoryEtcByPosition(destination);
                    ItemEtcBean itemEtcDestination = GyUtils.Instance.GetInventoryEtcByPosition(source);
                    if (null != itemEtcSource) itemEtcSource.position = source;
                    itemEtcDestination.position = destination;
                    break;

                case 5: // 现金
                    // Same crossed swap for the cash list.
                    ItemCashBean itemCashBeanSource = GyUtils.Instance.GetInventoryCashByPosition(destination);
                    ItemCashBean itemCashBeanDestination = GyUtils.Instance.GetInventoryCashByPosition(source);
                    if (null != itemCashBeanSource) itemCashBeanSource.position = source;
                    itemCashBeanDestination.position = destination;
                    break;
            }

            // The refresh and drag cleanup run for every tab value, including ones that match no
            // case.
            ChangeItemsPanelContent.RefreshInventory();
            // The temporary drag objects are removed by name once the server confirms the move.
            UnityEngine.Object.Destroy(GameObject.Find("DraggingItem"));
            UnityEngine.Object.Destroy(GameObject.Find("DraggingEquipped"));
            // The equipped panel is refreshed after the inventory, so both reflect the new
            // positions.
            GyUtils.Instance.UpdateCharacterEquippedPanel();
        }

        /**
         * 玩家角色死亡
         */
        private void PlayerDied(DataInputStream dis)
        {
            // Only a uid is read. A missing character is logged as a warning, unlike most handlers
            // here, which return silently.
            String characterUid = dis.ReadUTF();
            CharacterBean characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            if (null == characterBean)
            {
                Debug.LogWarning("角色死亡失败, 不存在的角色: " + characterUid);
                return;
            }

            // 隐藏底部BoxCollider2D
            Transform tomHorizonHomePrefab = characterBean.transform.Find("PlayerInjured");
            if (null != tomHorizonHomePrefab)
            {
                // This assumes the child carries a BoxCollider2D whenever it exists.
                tomHorizonHomePrefab.GetComponent<BoxCollider2D>().enabled = false;
            }

            PeltaRen.CharacterLoader characterLoader = characterBean.GetComponent<PeltaRen.CharacterLoader>();
            // 死亡动作
            try
            {
                // The motion change is wrapped in try/catch so that a failure is logged and the
                // tomb and the relive dialog below still appear.
                characterLoader.ChangeMotion("dead", true, true);
            }
            catch (Exception e)
            {
                Debug.LogError($"角色死亡改变动作失败\n{e}");
            }

            // 检查是否存在, 如果不存在则加载
            Transform searchTransform = characterBean.transform.Find("DiedAnimation");
            // The tomb is created only when no "DiedAnimation" child exists, so a repeated death
            // message does not stack tombs or replay the sound.
            if (null == searchTransform)
            {
                GameObject animationNode = GyUtils.Instance.LoadNodeNotImage(characterBean.gameObject, "DiedAnimation");
                RectTransform animationRt = animationNode.transform as RectTransform;
                // SetAsFirstSibling puts the tomb first among the character's children, so it is
                // drawn behind them.
                animationRt.SetAsFirstSibling();
                animationRt.anchoredPosition = new Vector2(0, 300);
                // The tomb starts 300 units above the character and slides to the character's
                // origin over 0.960 seconds.
                PeltaRen.GyUtils.Instance.StartCoroutine(GyUtils.Instance.MoveAnchoredPosition(animationRt, Vector2.zero, 0.960f));

                GameObject imageNode = GyUtils.Instance.LoadImageNode(animationNode);
                // Frame data comes from the tomb effect JSON. The imageNode null check covers a
                // node destroyed before the data arrives, for example after a relive.
                GyUtils.Instance.GetJSON("/Effect/Tomb.img.xml", (JSONObject root) =>
                {
                    if (null == imageNode) return;

                    JSONObject fallNode = root["fall"];
                    // The frame chain starts at index 0 and schedules itself until the frames run
                    // out.
                    PlayPlayerDiedAnimation(fallNode, imageNode, 0);
                }, true);

                // 播放死亡音效
                GyUtils.Instance.PlayHttpAudio("/Game/Tombstone", characterBean.transform.position);
            }

            // 不是自己角色退出
            if (characterUid != GlobalCache.SelectedCharacterUid) return;

            // 如果有道具
            if (GyUtils.Instance.HaveItem(5510000))
            {
                // When the character holds item 5510000, a confirm dialog sends one of two
                // commands. The first callback requests a relive by item; the second requests a
                // return to the nearest town.
                ConfirmImp confirmImp = GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("是否使用#g原地复活术#k? 如果不使用则返回最近城镇"), (ok) =>
                {
                    DataOutputStream reliveBySkill = new DataOutputStream();
                    reliveBySkill.WriteShort(ChannelCommandConstants.PLAYER_RELIVE_BY_ITEM_5510000);
                    // Each callback builds a new stream holding only the command short and sends
                    // it.
                    Send(reliveBySkill.ToByteArray());
                }, (no) => {
                    DataOutputStream reliveToNearCity = new DataOutputStream();
                    reliveToNearCity.WriteShort(ChannelCommandConstants.PLAYER_RELIVE_TO_NEAR_CITY);
                    Send(reliveToNearCity.ToByteArray());
                });
                // The dialog is moved up 100 units so that it sits higher on screen.
                confirmImp.transform.Translate(0, 100, 0);
            }
            // 没有道具显示返回按钮
            else
            {
                // Without the item, the only offered action is the return-to-town request.
                ConfirmImp confirmImp = GyUtils.Instance.AlertBlueOK(GyUtils.S2T("是否返回最近城镇?"), (ok) =>
                {
                    DataOutputStream reliveToNearCity = new DataOutputStream();
                    reliveToNearCity.WriteShort(ChannelCommandConstants.PLAYER_RELIVE_TO_NEAR_CITY);
                    Send(reliveToNearCity.ToByteArray());
                });
                // Same upward offset as the confirm dialog, so both dialogs appear at the same
                // place.
                confirmImp.transform.Translate(0, 100, 0);
            }
        }

        /**
         * 玩家被原地复活术复活了
         */
        private void PlayerReliveBySkill_2321006(DataInputStream dis)
        {
            // Reverses the death visuals for any character. Dialog cleanup is done only for the
            // selected one.
            String characterUid = dis.ReadUTF();
            CharacterBean characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            if (null == characterBean) return;

            // 销毁死亡动作
            Transform searchTransform = characterBean.transform.Find("DiedAnimation");
            if (null != searchTransform)
            {
                // Removing the "DiedAnimation" child also lets a later PlayerDied create a fresh
                // tomb, because that handler checks for this child.
                UnityEngine.Object.Destroy(searchTransform.gameObject);
            }

            //显示底部BoxCollider2D
            Transform tomHorsonHomePrefab = characterBean.transform.Find("PlayerInjured");
            if (null != tomHorsonHomePrefab)
            {
                // This enables again the collider that PlayerDied disabled.
                tomHorsonHomePrefab.GetComponent<BoxCollider2D>().enabled = true;
            }

            // 不是自己角色退出
            if (characterUid != GlobalCache.SelectedCharacterUid) return;

            // AlertBlueOK
            for (int i = 0; i < 10; i++)
            {
                // Up to ten dialogs with this name are removed, one per pass. Passes that find
                // nothing do nothing.
                GameObject alertBlueOK = GameObject.Find("AlertBlueOK");
                if (null != alertBlueOK)
                {
                    // DestroyImmediate is used because Destroy only removes the object at the end
                    // of the frame. GameObject.Find would then keep returning the same dialog on
                    // every pass.
                    UnityEngine.Object.DestroyImmediate(alertBlueOK);
                }
            }

            // AlertBlueConfirm
            for (int i = 0; i < 10; i++)
            {
                GameObject alertBlueConfirm = GameObject.Find("AlertBlueConfirm");
                if (null != alertBlueConfirm)
                {
                    // Same immediate removal for the confirm dialog opened by PlayerDied when the
                    // relive item is held.
                    UnityEngine.Object.DestroyImmediate(alertBlueConfirm);
                }
            }
        }

        /**
         * 播放玩家死亡动画
         */
        private void PlayPlayerDiedAnimation(JSONObject fallNode, GameObject imageNode, int index)
        {
            // Shows one tomb-fall frame and schedules the next. The chain stops when fallNode has
            // no entry at the index.
            JSONObject node = fallNode[index];
            // The cast to object makes this a plain reference check, which bypasses any ==
            // overload on JSONObject.
            if (null == (object)node) return;

            // The path is built before index is incremented below, so it names the current frame.
            // The image loads asynchronously and may arrive after the next frame has been
            // scheduled.
            GyUtils.Instance.GetImage($"/Effect/Tomb/fall.{index}.png", (Sprite sprite) =>
            {
                // This guard stops the callback from writing into a destroyed tomb after a relive.
                if (null == imageNode) return;

                Vector2 origin = (Vector2)node["origin"];
                // The x offset is negated, which mirrors the frame: an origin of (20, 50) is
                // placed at (-20, 50).
                origin.x = -origin.x; // 水平翻转

                // 动画效果的偏移量
                RectTransform foregroundRt = imageNode.transform as RectTransform;
                foregroundRt.anchoredPosition = origin;

                // 更换图片
                Image image = imageNode.GetComponent<Image>();
                image.sprite = sprite;
                // SetNativeSize resizes the image to match each frame's sprite.
                image.SetNativeSize();
            });

            // Node.delay 毫秒
            index++;
            float delay = (Single)node["delay"];
            // The frame delay is in milliseconds and is converted to seconds: 120 becomes 0.12.
            delay /= 1000;
            GyUtils.Instance.StartDelayExecute(() =>
            {
                // The delayed call repeats this method for the next frame until fallNode[index] is
                // null.
                PlayPlayerDiedAnimation(fallNode, imageNode, index);
            }, delay);
        }

        /**
         * 怪物碰撞玩家
         */
        private void RepelPlayerByMob(DataInputStream dis)
        {
            // Wire order is character uid (string), then mob uid (int). Nothing happens if either
            // side is not loaded.
            String characterUid = dis.ReadUTF();
            int mobBeanUid = dis.ReadInt();

            CharacterBean characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            if (null == characterBean) return;

            PeltaRen.Mob mobBean = GyUtils.Instance.FindMob(mobBeanUid);
            if (null == mobBean) return;

            // 是否发动剥落, 角色不受击退 @2022/03/29
            bool isSuccess = false;
            // isSuccess is read right after HaveBuff returns, so only a callback that runs during
            // that call can change it. Without buff 1121002, isSuccess stays false.
            GyUtils.Instance.HaveBuff(characterBean, 1121002, (SkillBuffBean buff) =>
            {
                SkillBuffBeanEx skillBuffBeanEx = buff.hotFixEx as SkillBuffBeanEx;
                // Random.Range with int bounds returns 0 to 99, so a prop of 30 succeeds on 30 of
                // 100 values, a 30% chance.
                if (UnityEngine.Random.Range(0, 100) < skillBuffBeanEx.prop)
                {
                    isSuccess = true;
                }
            });

            if (isSuccess)
            {
                PeltaRen.CharacterLoader characterLoader = characterBean.gameObject.GetComponent<PeltaRen.CharacterLoader>();
                CharacterLoader hotFixCharacterLoader = characterLoader.hotFixEx as CharacterLoader;
                // When the roll succeeds, only the face changes to "hit" and the character is not
                // pushed back.
                hotFixCharacterLoader.ChangeFace("hit");
            }
            else
            {
                RectTransform characterRt = characterBean.transform as RectTransform;
                RectTransform mobRt = mobBean.transform as RectTransform;
                PlayerMoveController playerMoveController = characterBean.gameObject.GetComponent<PlayerMoveController>();
                // faceToRight is true when the mob is to the character's right. For example,
                // character x 100 and mob x 250 give true, so the character is hit facing the mob.
                bool faceToRight = characterRt.anchoredPosition.x < mobRt.anchoredPosition.x;
                // The push-back itself is handled by PlayerMoveController.PlayerInjured.
                playerMoveController.PlayerInjured(faceToRight, false);
            }
        }

        /**
         * 更新角色的HP
         */
        private void UpdatePlayerStatsHp(DataInputStream dis)
        {
            String characterUid = dis.ReadUTF();
            // The value named maxHp is read as an int and becomes the current hp on the next
            // lines.
            int maxHp = dis.ReadInt();

            CharacterBean characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            if (null == characterBean) return;

            // 修改角色的实际HP, 而不是MaxHp
            long hp = characterBean.characterStatsBean.hp;
            // The old hp was stored just before this line, so UpdateCharacterHp receives both the
            // value before and the value after.
            characterBean.characterStatsBean.hp = maxHp;

            // 更新HP和Mp面板
            GyUtils.Instance.UpdateCharacterHp(characterBean, hp, maxHp);
        }

        /**
         * 更新角色的MP
         */
        private void UpdatePlayerStatsMp(DataInputStream dis)
        {
            String characterUid = dis.ReadUTF();
            // Same pattern for MP: the int read here replaces the current mp, and the previous
            // value is kept for the panel update.
            int maxMp = dis.ReadInt();

            CharacterBean characterBean = GyUtils.Instance.FindPlayerData(characterUid);
            if (null == characterBean) return;

            long mp = characterBean.characterStatsBean.mp;
            // After this line, mp still holds the previous value and the stats bean holds the new
            // one; both are passed to UpdateCharacterMp.
            characterBean.characterStatsBean.mp = maxMp;

            // 更新HP和Mp面板
            GyUtils.Instance.UpdateCharacterMp(characterBean, mp, maxMp);
        }
    }
}
