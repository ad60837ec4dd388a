/*
 * Reads player-related channel commands from a DataInputStream and applies them to the scene and
 * the client caches. PlayerHandle is the entry point: it maps a command code to one reader, which
 * pulls that command's fields from the stream in a fixed order and then acts on the result. Some
 * readers are methods of this partial class, and the others live on PlayerHandler. Four readers
 * are defined here: skill balls, bullets, the keyboard reload and skill hit animations.
 * ReloadKeyboard does the most work. It rebuilds GlobalCache.KeyBoardCache from the base layout
 * plus the player's own bindings, then clears and repaints three key panels under UICanvas.
 */
using System.Collections.Generic;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine;

namespace HotFix_Project
{
    public partial class WebSocketChannelClient
    {
        /// <summary>
        /// Returns true when cmd matches a case and false otherwise. Each matched reader gets the
        /// same stream and must consume its fields in the exact order they were written, because a
        /// field skipped or read twice shifts every value that follows.
        /// </summary>
        private bool PlayerHandle(short cmd, DataInputStream dis)
        {
            // Every case only forwards dis to a reader, so any reading or validation of the
            // payload happens inside that reader.
            switch (cmd)
            {
                case ChannelCommandConstants.CHANGE_MAP:
                    ChangeMap(dis);
                    break;
                case ChannelCommandConstants.ENTER_GAME:
                    EnterGame(dis);
                    break;
                case ChannelCommandConstants.PICK_UP:
                    PickUp(dis);
                    break;
                case ChannelCommandConstants.PLAY_AUDIO_PICK_UP:
                    PlayAudioPickUp();
                    break;
                case ChannelCommandConstants.PLAY_AUDIO_USE_ITEM:
                    PlayAudioUseItem(dis);
                    break;
                case ChannelCommandConstants.GET_ALL_INVENTORY_ITEM:
                    GetAllInventoryItem(dis);
                    break;
                case ChannelCommandConstants.ADD_ITEM_TO_INVENTORY:
                    AddItemToInventory(dis);
                    break;
                case ChannelCommandConstants.DELETE_INVENTORY_ITEM:
                    DeleteInventoryItem(dis);
                    break;
                case ChannelCommandConstants.HEAL_HP_BY_USE_ITEM:
                    HealHpByUseItem(dis);
                    break;
                case ChannelCommandConstants.HEAL_MP_BY_USE_ITEM:
                    HealMpByUseItem(dis);
                    break;
                case ChannelCommandConstants.GAIN_EXP:
                    GainExp(dis);
                    break;
                case ChannelCommandConstants.LEVEL_UP:
                    LevelUp(dis);
                    break;
                case ChannelCommandConstants.UP_PLAYER_STATS_STRENGTH:
                    UpPlayerStatsStrength(dis);
                    break;
                case ChannelCommandConstants.UP_PLAYER_STATS_DEXTERITY:
                    UpPlayerStatsDexterity(dis);
                    break;
                case ChannelCommandConstants.UP_PLAYER_STATS_INTELLIGENCE:
                    UpPlayerStatsIntelligence(dis);
                    break;
                case ChannelCommandConstants.UP_PLAYER_STATS_LUCK:
                    UpPlayerStatsLuck(dis);
                    break;
                case ChannelCommandConstants.PLAYER_SHOW_DAMAGE:
                    PlayerShowDamage(dis);
                    break;
                case ChannelCommandConstants.UPDATE_PLAYER_STATS_HP:
                    UpdatePlayerStatsHp(dis);
                    break;
                case ChannelCommandConstants.REPEL_PLAYER_BY_MOB:
                    RepelPlayerByMob(dis);
                    break;
                case ChannelCommandConstants.PLAYER_DIED:
                    PlayerDied(dis);
                    break;
                case ChannelCommandConstants.PLAYER_RELIVE_BY_SKILL_2321006:
                    PlayerReliveBySkill_2321006(dis);
                    break;
                case ChannelCommandConstants.ITEM_MOVE:
                    ItemMove(dis);
                    break;
                case ChannelCommandConstants.EQUIP_DRESS:
                    EquipDress(dis);
                    break;
                case ChannelCommandConstants.EQUIP_UNDRESS:
                    EquipUndress(dis);
                    break;
                case ChannelCommandConstants.PLAYER_RELIVE_TO_NEAR_CITY:
                    PlayerReliveToNearCity(dis);
                    break;
                case ChannelCommandConstants.PLAYER_CHAT:
                    PlayerChat(dis);
                    break;
                case ChannelCommandConstants.PLAYER_MOVE:
                    PlayerMove(dis);
                    break;
                case ChannelCommandConstants.FACE_TO_LEFT:
                    FaceToLeft(dis);
                    break;
                case ChannelCommandConstants.FACE_TO_RIGHT:
                    FaceToRight(dis);
                    break;
                case ChannelCommandConstants.CHANGE_MOTION:
                    ChangeMotion(dis);
                    break;
                case ChannelCommandConstants.RELOAD_ALL_QUEST:
                    ReloadAllQuest(dis);
                    break;
                case ChannelCommandConstants.GIVE_UP_QUEST:
                    GiveUpQuest(dis);
                    break;
                case ChannelCommandConstants.CHANGE_MAP_BY_NPC:
                    ChangeMapByNpc(dis);
                    break;
                case ChannelCommandConstants.CHANGE_JOB_SUCCESS:
                    ChangeJobSuccess(dis);
                    break;
                case ChannelCommandConstants.GAIN_SP:
                    GainSp(dis);
                    break;
                case ChannelCommandConstants.RELOAD_All_SKILL:
                    ReloadAllSkill(dis);
                    break;
                case ChannelCommandConstants.SKILL_LEVEL_UP:
                    SkillLevelUp(dis);
                    break;
                case ChannelCommandConstants.FIXED_RATE_HEAL_HP_MP_BY_STAND_MOTION:
                    FixedRateHealHpMpByStandMotion(dis);
                    break;
                case ChannelCommandConstants.USE_SKILL:
                    UseSkill(dis);
                    break;
                case ChannelCommandConstants.PUSH_CHAT_BOX_MESSAGE:
                    PushChatBoxMessage(dis);
                    break;
                case ChannelCommandConstants.SHOW_WINDOW_TOP_MESSAGE:
                    ShowWindowTopMessage(dis);
                    break;
                case ChannelCommandConstants.SHOW_SKILL_BUFF_ICON:
                    ShowSkillBuffIcon(dis);
                    break;
                case ChannelCommandConstants.SHOW_ITEM_BUFF_ICON:
                    ShowItemBuffIcon(dis);
                    break;
                case ChannelCommandConstants.CANCEL_SKILL_BUFF_ICON:
                    CancelSkillBuffIcon(dis);
                    break;
                case ChannelCommandConstants.PLAY_SKILL_HIT_ANIMATION:
                    PlaySkillHitAnimation(dis);
                    break;
                case ChannelCommandConstants.UPDATE_PLAYER_STATS_MP:
                    UpdatePlayerStatsMp(dis);
                    break;
                case ChannelCommandConstants.RELOAD_KEYBOARD:
                    ReloadKeyboard(dis);
                    break;
                case ChannelCommandConstants.SHOOT_BULLET:
                    ShootBullet(dis);
                    break;
                case ChannelCommandConstants.SHOOT_SKILL_BALL:
                    ShootSkillBall(dis);
                    break;
                // From this case on, dispatch goes to PlayerHandler instead of a method of this
                // class, and the stream is passed on in the same state.
                case ChannelCommandConstants.RESET_CHARACTER_4_STATS:
                    PlayerHandler.ResetCharacter4Stats(dis);
                    break;
                case ChannelCommandConstants.PRE_CHANGE_MAP:
                    PlayerHandler.PreChangeMap(dis);
                    break;
                case ChannelCommandConstants.UPDATE_ALL_INVENTORY_MAX_SLOT:
                    PlayerHandler.UpdateAllInventoryMaxSlot(dis);
                    break;
                case ChannelCommandConstants.PLAYER_PAUSE_MOTION_ANIMATE:
                    PlayerHandler.PlayerPauseMotionAnimate(dis);
                    break;
                case ChannelCommandConstants.PLAYER_RELOAD_ALL:
                    PlayerHandler.PlayerReloadAll(dis);
                    break;
                case ChannelCommandConstants.GAIN_EXP_PARTY:
                    PlayerHandler.GainExpParty(dis);
                    break;
                case ChannelCommandConstants.SHOW_HP_MP_BAR:
                    PlayerHandler.ShowHpMpBar(dis);
                    break;
                case ChannelCommandConstants.DELETE_HP_MP_BAR:
                    PlayerHandler.DeleteHpMpBar(dis);
                    break;
                case ChannelCommandConstants.FAME_UP:
                    PlayerHandler.FameUp(dis);
                    break;
                case ChannelCommandConstants.FAME_DOWN:
                    PlayerHandler.FameDown(dis);
                    break;
                case ChannelCommandConstants.TRADE_INVITE:
                    PlayerHandler.TradeInvite(dis);
                    break;
                case ChannelCommandConstants.TRADE_INVITE_AGREE:
                    PlayerHandler.TradeInviteAgree(dis);
                    break;
                case ChannelCommandConstants.TRADE_ITEM_PANEL_REFRESH_ITEMS:
                    PlayerHandler.TradeItemPanelRefreshItems(dis);
                    break;
                case ChannelCommandConstants.TRADE_ITEM_PANEL_REFRESH_MESO:
                    PlayerHandler.TradeItemPanelRefreshMeso(dis);
                    break;
                case ChannelCommandConstants.TRADE_CANCEL:
                    PlayerHandler.TradeCancel(dis);
                    break;
                case ChannelCommandConstants.TRADE_LOCK:
                    PlayerHandler.TradeLock(dis);
                    break;
                case ChannelCommandConstants.TRADE_COMPLETE:
                    PlayerHandler.TradeComplete(dis);
                    break;
                case ChannelCommandConstants.TRADE_CHAT:
                    PlayerHandler.TradeChat(dis);
                    break;
                case ChannelCommandConstants.FRIEND_ADD:
                    PlayerHandler.FriendAdd(dis);
                    break;
                case ChannelCommandConstants.FRIEND_LIST_REFRESH:
                    PlayerHandler.FriendListRefresh(dis);
                    break;
                case ChannelCommandConstants.FRIEND_OFFLINE_TO_ONLINE:
                    PlayerHandler.FriendOfflineToOnline(dis);
                    break;
                case ChannelCommandConstants.FRIEND_ONLINE_TO_OFFLINE:
                    PlayerHandler.FriendOnlineToOffline(dis);
                    break;
                case ChannelCommandConstants.REPEL_PLAYER_BY_ME:
                    PlayerHandler.RepelPlayerByMe(dis);
                    break;
                case ChannelCommandConstants.UPDATE_PK_POINT:
                    PlayerHandler.UpdatePkPoint(dis);
                    break;
                case ChannelCommandConstants.CHANGE_PLAYER_NAME_COLOR_TO_GREY:
                    PlayerHandler.ChangePlayerNameColorToGrey(dis);
                    break;
                case ChannelCommandConstants.STOP_ATTACK:
                    PlayerHandler.StopAttack(dis);
                    break;
                case ChannelCommandConstants.USE_SKILL_CLEAR:
                    PlayerHandler.UseSkillClear(dis);
                    break;
                case ChannelCommandConstants.PLAYER_ADD_BUFF:
                    PlayerHandler.PlayerAddBuff(dis);
                    break;
                case ChannelCommandConstants.CHANGE_MAP_UNLOCK:
                    PlayerHandler.ChangeMapUnlock(dis);
                    break;
                case ChannelCommandConstants.START_EVENT_TIMER:
                    PlayerHandler.StartEventTimer(dis);
                    break;
                case ChannelCommandConstants.GAIN_CASH_POINT:
                    PlayerHandler.GainCashPoint(dis);
                    break;
                case ChannelCommandConstants.PLAY_SKILL_EFFECT_ANIMATION:
                    PlayerHandler.PlaySkillEffectAnimation(dis);
                    break;
                case ChannelCommandConstants.PLAY_SKILL_AFFECTED_ANIMATION:
                    PlayerHandler.PlaySkillAffectedAnimation(dis);
                    break;
                case ChannelCommandConstants.PLAY_SKILL_SPECIAL_ANIMATION:
                    PlayerHandler.PlaySkillSpecialAnimation(dis);
                    break;
                case ChannelCommandConstants.PLAY_SKILL_PREPARE_ANIMATION:
                    PlayerHandler.PlaySkillPrepareAnimation(dis);
                    break;
                case ChannelCommandConstants.PLAY_SKILL_KEYDOWN_ANIMATION:
                    PlayerHandler.PlaySkillKeydownAnimate(dis);
                    break;
                case ChannelCommandConstants.PLAY_TELEPORT_ANIMATION:
                    PlayerHandler.PlayTeleportAnimation(dis);
                    break;
                case ChannelCommandConstants.PLAYER_TELEPORT:
                    PlayerHandler.PlayerTeleport(dis);
                    break;
                case ChannelCommandConstants.UPDATE_PLAYER_POSITION:
                    PlayerHandler.UpdatePlayerPosition(dis);
                    break;
                case ChannelCommandConstants.SKILL_RANGE_CHECK:
                    PlayerHandler.SkillRangeCheck(dis);
                    break;
                case ChannelCommandConstants.SKILL_RANGE_CHECK_4211006:
                    PlayerHandler.SkillRangeCheck_4211006(dis);
                    break;
                case ChannelCommandConstants.PLAYER_TRIGGER_FINAL_ATTACK:
                    PlayerHandler.PlayerTriggerFinalAttack(dis);
                    break;
                case ChannelCommandConstants.UPDATE_CLIENT_MAX_HP_MP:
                    PlayerHandler.UpdateClientMaxHpMp(dis);
                    break;
                case ChannelCommandConstants.PLAYER_FAR_DISTANCE_REPEL_MOB:
                    PlayerHandler.PlayerFarDistanceRepelMob(dis);
                    break;
                case ChannelCommandConstants.PLAYER_FAR_DISTANCE_REPEL_PLAYER:
                    PlayerHandler.PlayerFarDistanceRepelPlayer(dis);
                    break;
                case ChannelCommandConstants.PLAYER_CHANGE_FACE:
                    PlayerHandler.PlayerChangeFace(dis);
                    break;
                case ChannelCommandConstants.SIT_SEAT:
                    PlayerHandler.SitSeat(dis);
                    break;
                case ChannelCommandConstants.USE_EQUIP_SCROLL:
                    PlayerHandler.UseEquipScroll(dis);
                    break;
                case ChannelCommandConstants.USE_GOLD_HAMMER:
                    PlayerHandler.UseGoldHammer(dis);
                    break;
                case ChannelCommandConstants.PLAY_ROOT_EFFECT_FOLDER_ANIMATION:
                    PlayerHandler.PlayRootEffectFolderAnimation(dis);
                    break;
                case ChannelCommandConstants.RESET_AP_SUCCESS:
                    PlayerHandler.ResetApSuccess(dis);
                    break;
                case ChannelCommandConstants.CHANGE_FACE:
                    PlayerHandler.ChangeFace(dis);
                    break;
                case ChannelCommandConstants.CHANGE_HAIR:
                    PlayerHandler.ChangeHair(dis);
                    break;
                case ChannelCommandConstants.CHANGE_SKIN:
                    PlayerHandler.ChangeSkin(dis);
                    break;
                case ChannelCommandConstants.UPDATE_ATTACK_PATTERN_ID:
                    PlayerHandler.UpdateAttackPatternId(dis);
                    break;
                case ChannelCommandConstants.MAKE_BODY_TRANSLUCENCE:
                    PlayerHandler.MakeBodyTranslucence(dis);
                    break;
                case ChannelCommandConstants.UPDATE_QUEST_KILL_MOB_COUNT:
                    PlayerHandler.UpdateQuestKillMobCount(dis);
                    break;
                case ChannelCommandConstants.TELEPORT_RELOAD_ALL:
                    PlayerHandler.TeleportReloadAll(dis);
                    break;
                case ChannelCommandConstants.PLAY_HIT_REACTOR_ANIMATION:
                    PlayerHandler.PlayHitReactorAnimation(dis);
                    break;
                case ChannelCommandConstants.RELOAD_SKILL_BUFF_STATE_1111002:
                    PlayerHandler.ReloadSkillBuffState_1111002(dis);
                    break;
                case ChannelCommandConstants.PLAY_SKILL_FINISH_ANIMATION:
                    PlayerHandler.PlaySkillFinishAnimation(dis);
                    break;
                case ChannelCommandConstants.SPAWN_PORTAL_BY_SKILL_2311002:
                    PlayerHandler.SpawnPortalBySkill_2311002(dis);
                    break;
                case ChannelCommandConstants.CHANGE_MOTION_BY_SPAWN_SKILL:
                    PlayerHandler.ChangeMotionBySpawnSkill(dis);
                    break;
                case ChannelCommandConstants.DELETE_CHARACTER_SUCCESS:
                    PlayerHandler.DeleteCharacterSuccess(dis);
                    break;
                case ChannelCommandConstants.OPEN_MACRO_PANEL:
                    PlayerHandler.OpenMacroPanel(dis);
                    break;
                case ChannelCommandConstants.MACRO_REFRESH_VERIFICATION_CODE_IMAGE:
                    PlayerHandler.MacroRefreshVerificationCodeImage(dis);
                    break;
                case ChannelCommandConstants.MACRO_VERIFY_HANDLE:
                    PlayerHandler.MacroVerifyHandle(dis);
                    break;
                case ChannelCommandConstants.PLAY_MOB_SKILL_HIT_ANIMATION:
                    PlayerHandler.PlayMobSkillHitAnimation(dis);
                    break;
                case ChannelCommandConstants.ITEM_PROTECTOR:
                    PlayerHandler.ItemProtector(dis);
                    break;
                case ChannelCommandConstants.SHOW_FLOAT_NOTICE:
                    PlayerHandler.ShowFloatNotice(dis);
                    break;
                case ChannelCommandConstants.SHOW_GUILD_NAME:
                    PlayerHandler.ShowGuildName(dis);
                    break;
                case ChannelCommandConstants.PLAY_MOB_EFFECT_ANIMATION:
                    PlayerHandler.PlayMobEffectAnimation(dis);
                    break;
                case ChannelCommandConstants.USE_SKILL_SUMMON_3111002_CHECK:
                    PlayerHandler.UseSkillSummon_3111002_Check(dis);
                    break;
                case ChannelCommandConstants.USE_SKILL_SUMMON_3111002:
                    PlayerHandler.UseSkillSummon_3111002(dis);
                    break;
                case ChannelCommandConstants.USE_SKILL_SUMMON_3111002_CHANGE_MOTION:
                    PlayerHandler.UseSkillSummon_3111002_ChangeMotion(dis);
                    break;
                case ChannelCommandConstants.SKILL_HANDLE_2221006:
                    PlayerHandler.SkillHandle_2221006(dis);
                    break;
                case ChannelCommandConstants.PLAY_SKILL_BALL_ANIMATION_2221006:
                    PlayerHandler.PlaySkillBallAnimation_2221006(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_EVENT_PASS_TIME_PANEL:
                    PlayerHandler.OpenRankEventPassTimePanel(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_EVENT_PASS_TIME_PAGE:
                    PlayerHandler.OpenRankEventPassTimePage(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_LEVEL_PANEL:
                    PlayerHandler.OpenRankLevelPanel(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_LEVEL_PAGE:
                    PlayerHandler.OpenRankLevelPage(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_LEVEL_AND_JOB_PANEL:
                    PlayerHandler.OpenRankLevelAndJobPanel(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_LEVEL_AND_JOB_PAGE:
                    PlayerHandler.OpenRankLevelAndJobPage(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_MESO_PANEL:
                    PlayerHandler.OpenRankMesoPanel(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_MESO_PAGE:
                    PlayerHandler.OpenRankMesoPage(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_FAME_PANEL:
                    PlayerHandler.OpenRankFamePanel(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_FAME_PAGE:
                    PlayerHandler.OpenRankFamePage(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_GUILD_SUM_LEVEL_PANEL:
                    PlayerHandler.OpenRankGuildSumLevelPanel(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_GUILD_SUM_LEVEL_PAGE:
                    PlayerHandler.OpenRankGuildSumLevelPage(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_LEVEL_AND_JOB_ID_PANEL:
                    PlayerHandler.OpenRankLevelAndJobIdPanel(dis);
                    break;
                case ChannelCommandConstants.OPEN_RANK_LEVEL_AND_JOB_ID_PAGE:
                    PlayerHandler.OpenRankLevelAndJobIdPage(dis);
                    break;
                case ChannelCommandConstants.UPDATE_ENERGY_BAR_5110001:
                    PlayerHandler.UpdateEnergyBar_5110001(dis);
                    break;
                case ChannelCommandConstants.USE_SKILL_SUMMON_5211001_CHECK:
                    PlayerHandler.UseSkillSummon_5211001_Check(dis);
                    break;
                case ChannelCommandConstants.USE_SKILL_SUMMON_5211001:
                    PlayerHandler.UseSkillSummon_5211001(dis);
                    break;
                case ChannelCommandConstants.CLEAR_SKILL_COOL_TIME_BY_SKILL_5121010:
                    PlayerHandler.ClearSkillCoolTimeBySkill_5121010(dis);
                    break;
                case ChannelCommandConstants.PLAY_SKILL_SPECIAL_ANIMATION_2121001:
                    PlayerHandler.PlaySkillSpecialAnimation_2121001(dis);
                    break;
                case ChannelCommandConstants.CUSTOM_UI_DOWNLOAD:
                    PlayerHandler.CustomUiDownload(dis);
                    break;
                case ChannelCommandConstants.OPEN_AUTO_ATTACK_MONSTER_PANEL:
                    PlayerHandler.OpenAutoAttackMonsterPanel(dis);
                    break;
                case ChannelCommandConstants.RELOAD_MOB_BOOK:
                    PlayerHandler.ReloadMobBook(dis);
                    break;
                // An unknown code reads nothing from dis and reports false, so the stream is still
                // positioned at the start of that command's payload.
                default:
                    return false;
            }

            // Reached only after a matched reader has returned, so true means the command was
            // dispatched, not that the reader found its target.
            return true;
        }

        /// <summary>
        /// Reads, in order, a UTF nickname, an int skill id, two signed bytes for attack count and
        /// action, a short hit count, and int x and y. It then asks GyUtils to play a skill-ball
        /// animation from the named player's object.
        /// </summary>
        private void ShootSkillBall(DataInputStream dis)
        {
            string nick = dis.ReadUTF();
            int skillId = dis.ReadInt();
            sbyte attackCount = dis.ReadSByte();
            sbyte attackAction = dis.ReadSByte();
            short hitCount = dis.ReadShort();
            int x = dis.ReadInt();
            int y = dis.ReadInt();

            // All seven fields are read before the lookup, so the stream is fully consumed even
            // when no player object matches nick and the method returns without drawing anything.
            GameObject go = GyUtils.Instance.FindPlayer(nick);
            if (null == go) return;
            GyUtils.Instance.PlaySkillBallAnimate(go, skillId, attackCount, attackAction, hitCount, x, y);
        }

        /// <summary>
        /// Unlike ShootSkillBall, this payload has a single int coordinate and the skill id as a
        /// short, followed by the target object's id. The read order must match that layout.
        /// </summary>
        private void ShootBullet(DataInputStream dis)
        {
            string nick = dis.ReadUTF();
            int x = dis.ReadInt();
            short skillId = dis.ReadShort();
            int targetObjectID = dis.ReadInt();

            // As in ShootSkillBall, the payload is read in full before the player lookup, so an
            // unknown nick drops the bullet without unbalancing the stream.
            GameObject go = GyUtils.Instance.FindPlayer(nick);
            if (null == go) return;
            GyUtils.Instance.ShowBullet(go, x, skillId, targetObjectID);
        }

        /// <summary>
        /// Rebuilds the key binding cache, then redraws the key config panel, the unused key panel
        /// and the bottom quick slot bar from it. Cache rebuild comes first because the drawing
        /// loop at the end walks keyCache.Values, which by then holds the base layout merged with
        /// the player's bindings.
        /// </summary>
        private void ReloadKeyboard(DataInputStream dis)
        {
            // Clearing before copying GlobalConstants.KEYBOARD_BASE means each reload starts from
            // the base layout alone, with no binding left over from an earlier reload.
            var keyCache = GlobalCache.KeyBoardCache;
            keyCache.Clear();
            foreach (var item in GlobalConstants.KEYBOARD_BASE)
            {
                keyCache.Add(item.Key, item.Value);
            }

            // Custom bindings are collected here and only added after every one has been read, so
            // the removals in the loop below only ever delete base or earlier cache entries, never
            // a custom binding from this same payload.
            List<KeyboardBean> playerKeys = new List<KeyboardBean>();
            //自定义按键更新
            short length = dis.ReadShort();
            // The count is a signed short, so a zero or negative length skips the loop and leaves
            // only the base layout in the cache.
            for (int i = 0; i < length; i++)
            {
                KeyboardBean keyBoardBean = new KeyboardBean();
                keyBoardBean.keyType = dis.ReadSByte();
                keyBoardBean.keyName = dis.ReadUTF();
                keyBoardBean.keyContent = dis.ReadUTF();
                // Types 0 and 3 carry one more UTF string after keyContent, their system key name.
                // Every other type reads nothing more and reuses keyName. Reading that extra
                // string for the wrong types would misalign every later entry.
                if (keyBoardBean.keyType == 0)
                {
                    keyBoardBean.systemKeyName = dis.ReadUTF();
                }
                else if (3 == keyBoardBean.keyType) //系统按键
                {
                    keyBoardBean.systemKeyName = dis.ReadUTF();
                }
                else
                {
                    keyBoardBean.systemKeyName = keyBoardBean.keyName;
                }

                // Removing both the system name and the key name drops any base entry bound to the
                // same physical key or the same system action. The custom binding then replaces it
                // instead of sitting beside it.
                playerKeys.Add(keyBoardBean);
                keyCache.Remove(keyBoardBean.systemKeyName);
                keyCache.Remove(keyBoardBean.keyName);
            }

            // Added by keyName only if that name is not already present. When two custom entries
            // share a keyName, the first one read is kept and the later ones are dropped.
            foreach (var item in playerKeys)
            {
                if (!keyCache.ContainsKey(item.keyName))
                {
                    keyCache.Add(item.keyName, item);
                }
            }

            //清除快捷栏
            Transform canvas = GameObject.Find("UICanvas").transform;
            Transform keyIconPanel = canvas.Find("CharUI/KeyConfigPanel/KeyIconPanel");
            int childCount = keyIconPanel.childCount;
            // Each key config slot is reset to an empty state: its tag goes back to QuickKey, its
            // sprite is removed, it is made fully transparent, and its child objects are deleted.
            for (int i = 0; i < childCount; i++)
            {
                Transform child = keyIconPanel.GetChild(i);
                child.tag = "QuickKey";
                var image = child.GetComponent<UnityEngine.UI.Image>();
                image.sprite = null;
                image.color = Color.clear;
                GyUtils.Instance.DeleteAllChildren(child, true);
            }

            //清除未使用的快捷栏
            Transform unusedKeyPanel = canvas.Find("CharUI/KeyConfigPanel/UnusedKeyPanel");
            // Unused key slots only lose their sprite and colour. Their tags and children are left
            // as they were, unlike the other two panels.
            childCount = unusedKeyPanel.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform child = unusedKeyPanel.GetChild(i);
                var image = child.GetComponent<UnityEngine.UI.Image>();
                image.sprite = null;
                image.color = Color.clear;
            }

            //清除底部快捷栏
            Transform quickItemPanel = canvas.Find("CharUI/BottomStat/QuickSlot/QuickIconPanel");
            // The bottom quick slot bar gets the same reset as the key config panel, since both
            // panels are filled from the same bindings below.
            childCount = quickItemPanel.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform child = quickItemPanel.GetChild(i);
                child.tag = "QuickKey";
                var image = child.GetComponent<UnityEngine.UI.Image>();
                image.sprite = null;
                image.color = Color.clear;
                GyUtils.Instance.DeleteAllChildren(child, true);
            }

            // Destroy is given a component, so only the ShowConsumeItemIconAndAmount script is
            // removed and its slot object stays. Unity carries out the removal at the end of the
            // current frame, not at once.
            foreach (var icon in keyIconPanel.GetComponentsInChildren<ShowConsumeItemIconAndAmount>())
            {
                GameObject.Destroy(icon);
            }

            foreach (var icon in quickItemPanel.GetComponentsInChildren<ShowConsumeItemIconAndAmount>())
            {
                GameObject.Destroy(icon);
            }

            // Only ReuseQuickKeyDragStart is stripped from the unused panel, because that is the
            // component the type 3 branch below adds back.
            foreach (var item in unusedKeyPanel.GetComponentsInChildren<ReuseQuickKeyDragStart>())
            {
                GameObject.Destroy(item);
            }

            //需要可重复按的键的索引
            int index = 0;
            // Walks every cached binding, base and custom, and draws each by keyType. Types other
            // than 0 to 3 are skipped and leave their slot empty. Each lambda captures bean from
            // this foreach, and since C# 5 that variable is fresh on each pass, so each callback
            // sees its own binding.
            foreach (var bean in keyCache.Values)
            {
                switch (bean.keyType)
                {
                    case 0:
                        // Type 0 loads its icon from keyContent under /UI, or under /UI_tw when
                        // GyUtils.isTw is set. The same image is requested twice, once for the key
                        // config panel and once for the quick slot bar.
                        GyUtils.Instance.GetImage("/UI" + (GyUtils.isTw ? "_tw" : "") + "/UIWindow/" + bean.keyContent + ".png", sprite =>
                        {
                            // The slot is matched by keyName. When a panel has no child of that
                            // name, the callback returns and that panel shows nothing for the key.
                            Transform t = GyUtils.FindChild(keyIconPanel, bean.keyName);
                            if (null == t)
                            {
                                return;
                            }

                            Image image = t.GetComponent<Image>();
                            image.sprite = sprite;
                            image.color = Color.white;
                            t.gameObject.AddComponent<QuickKeyDragStart>();
                        });
                        // Same load as above, but this callback targets the bottom quick slot bar,
                        // so a key can appear on one panel, both, or neither.
                        GyUtils.Instance.GetImage("/UI" + (GyUtils.isTw ? "_tw" : "") + "/UIWindow/" + bean.keyContent + ".png", sprite =>
                        {
                            Transform t = GyUtils.FindChild(quickItemPanel, bean.keyName);
                            if (null == t)
                            {
                                return;
                            }

                            Image image = t.GetComponent<Image>();
                            image.sprite = sprite;
                            image.color = Color.white;
                            t.gameObject.AddComponent<QuickKeyDragStart>();
                        });
                        break;
                    case 1:
                        // For type 1, keyContent holds an item id as text. int.Parse throws a
                        // FormatException if it is not an integer, which stops the redraw part way
                        // through.
                        int itemId = int.Parse(bean.keyContent);
                        // Here Transform.Find looks the slot up by name among direct children,
                        // while the image branches use GyUtils.FindChild. Drawing the icon and
                        // amount is left to ShowConsumeItemIconAndAmount, which receives only the
                        // item id.
                        Transform trans = keyIconPanel.Find(bean.keyName);
                        if (null != trans)
                        {
                            trans.gameObject.AddComponent<ShowConsumeItemIconAndAmount>().itemId = itemId;
                            trans.gameObject.AddComponent<QuickKeyDragStart>();
                        }

                        trans = quickItemPanel.Find(bean.keyName);
                        if (null != trans)
                        {
                            trans.gameObject.AddComponent<ShowConsumeItemIconAndAmount>().itemId = itemId;
                            trans.gameObject.AddComponent<QuickKeyDragStart>();
                        }

                        break;
                    case 2:
                        // For type 2, keyContent holds a skill id, and integer division by 10000
                        // gives the folder number. For example, 2321006 gives 232, which builds
                        // /Skill/232/skill.2321006.icon.png. A skill id of 1000 gives 0, padded by
                        // D3 and D7 to /Skill/000/skill.0001000.icon.png.
                        int skillId = int.Parse(bean.keyContent);
                        int job = skillId / 10000;
                        GyUtils.Instance.GetImage(string.Format("/Skill/{0:D3}/skill.{1:D7}.icon.png", job, skillId), sprite =>
                        {
                            Transform t = GyUtils.FindChild(keyIconPanel, bean.keyName);
                            if (null == t)
                            {
                                return;
                            }

                            Image image = t.GetComponent<Image>();
                            image.sprite = sprite;
                            image.color = Color.white;
                            t.gameObject.AddComponent<QuickKeyDragStart>();
                        });
                        // Same icon load as the one above it, this time placed on the quick slot
                        // bar by keyName.
                        GyUtils.Instance.GetImage(string.Format("/Skill/{0:D3}/skill.{1:D7}.icon.png", job, skillId), sprite =>
                        {
                            Transform t = GyUtils.FindChild(quickItemPanel, bean.keyName);
                            //可能快捷栏上一个按键都没有
                            if (null == t)
                            {
                                return;
                            }

                            Image image = t.GetComponent<Image>();
                            image.sprite = sprite;
                            image.color = Color.white;
                            t.gameObject.AddComponent<QuickKeyDragStart>();
                        });
                        break;
                    case 3:
                        // Type 3 always loads from /UI, with no _tw variant. Its slot is not
                        // looked up by name but taken by position from the unused panel and
                        // renamed to systemKeyName. Taking slots by position gives each type 3
                        // binding its own slot even when two share a name.
                        GyUtils.Instance.GetImage("/UI/UIWindow/" + bean.keyContent + ".png", sprite =>
                        {
                            //可能有两个绑定相同按键的情况
                            Transform t = unusedKeyPanel.GetChild(index++);
                            t.name = bean.systemKeyName;
                            Image image = t.GetComponent<Image>();
                            image.sprite = sprite;
                            image.color = Color.white;
                            t.gameObject.AddComponent<ReuseQuickKeyDragStart>();
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Reads an int skill id, a signed byte direction, float x and y, and a flip flag, then
        /// asks GyUtils to play the hit animation at that point.
        /// </summary>
        private void PlaySkillHitAnimation(DataInputStream dis)
        {
            int skillId = dis.ReadInt();
            sbyte direction = dis.ReadSByte();
            float x = dis.ReadFloat();
            float y = dis.ReadFloat();
            bool flipX = dis.ReadBool();
            // Only skill ids 1211002 and 1221009 carry one more int, a motion type. The extra read
            // must stay tied to exactly these two ids, or the stream would be read past or short
            // of this payload.
            if (1211002 == skillId || 1221009 == skillId)
            {
                int motionType = dis.ReadInt();
                GyUtils.Instance.PlaySkillHitAnimate(skillId, direction, x, y, flipX, motionType);
                return;
            }

            // For every other skill no motion type is read, and -1 is passed in its place.
            GyUtils.Instance.PlaySkillHitAnimate(skillId, direction, x, y, flipX, -1);
        }
    }
}
