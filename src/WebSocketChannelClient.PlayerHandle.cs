using System.Collections.Generic;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine;

namespace HotFix_Project
{
    public partial class WebSocketChannelClient
    {
        private bool PlayerHandle(short cmd, DataInputStream dis)
        {
            switch (cmd)
            {
                case 20:
                    ChangeMap(dis);
                    break;
                case 12:
                    EnterGame(dis);
                    break;
                case 38:
                    PickUp(dis);
                    break;
                case 64:
                    PlayAudioPickUp();
                    break;
                case 67:
                    PlayAudioUseItem(dis);
                    break;
                case 65:
                    GetAllInventoryItem(dis);
                    break;
                case 66:
                    AddItemToInventory(dis);
                    break;
                case 47:
                    DeleteInventoryItem(dis);
                    break;
                case 56:
                    HealHpByUseItem(dis);
                    break;
                case 115:
                    HealMpByUseItem(dis);
                    break;
                case 34:
                    GainExp(dis);
                    break;
                case 49:
                    LevelUp(dis);
                    break;
                case 50:
                    UpPlayerStatsStrength(dis);
                    break;
                case 51:
                    UpPlayerStatsDexterity(dis);
                    break;
                case 52:
                    UpPlayerStatsIntelligence(dis);
                    break;
                case 53:
                    UpPlayerStatsLuck(dis);
                    break;
                case 44:
                    PlayerShowDamage(dis);
                    break;
                case 45:
                    UpdatePlayerStatsHp(dis);
                    break;
                case 54:
                    RepelPlayerByMob(dis);
                    break;
                case 46:
                    PlayerDied(dis);
                    break;
                case 313:
                    PlayerReliveBySkill_2321006(dis);
                    break;
                case 68:
                    ItemMove(dis);
                    break;
                case 69:
                    EquipDress(dis);
                    break;
                case 70:
                    EquipUndress(dis);
                    break;
                case 48:
                    PlayerReliveToNearCity(dis);
                    break;
                case 71:
                    PlayerChat(dis);
                    break;
                case 15:
                    PlayerMove(dis);
                    break;
                case 16:
                    FaceToLeft(dis);
                    break;
                case 17:
                    FaceToRight(dis);
                    break;
                case 80:
                    ChangeMotion(dis);
                    break;
                case 89:
                    ReloadAllQuest(dis);
                    break;
                case 95:
                    GiveUpQuest(dis);
                    break;
                case 96:
                    ChangeMapByNpc(dis);
                    break;
                case 97:
                    ChangeJobSuccess(dis);
                    break;
                case 98:
                    GainSp(dis);
                    break;
                case 99:
                    ReloadAllSkill(dis);
                    break;
                case 100:
                    SkillLevelUp(dis);
                    break;
                case 101:
                    FixedRateHealHpMpByStandMotion(dis);
                    break;
                case 102:
                    UseSkill(dis);
                    break;
                case 40:
                    PushChatBoxMessage(dis);
                    break;
                case 345:
                    ShowWindowTopMessage(dis);
                    break;
                case 103:
                    ShowSkillBuffIcon(dis);
                    break;
                case 283:
                    ShowItemBuffIcon(dis);
                    break;
                case 104:
                    CancelSkillBuffIcon(dis);
                    break;
                case 105:
                    PlaySkillHitAnimation(dis);
                    break;
                case 107:
                    UpdatePlayerStatsMp(dis);
                    break;
                case 108:
                    ReloadKeyboard(dis);
                    break;
                case 114:
                    ShootBullet(dis);
                    break;
                case 116:
                    ShootSkillBall(dis);
                    break;
                case 119:
                    PlayerHandler.ResetCharacter4Stats(dis);
                    break;
                case 122:
                    PlayerHandler.PreChangeMap(dis);
                    break;
                case 125:
                    PlayerHandler.UpdateAllInventoryMaxSlot(dis);
                    break;
                case 141:
                    PlayerHandler.PlayerPauseMotionAnimate(dis);
                    break;
                case 142:
                    PlayerHandler.PlayerReloadAll(dis);
                    break;
                case 143:
                    PlayerHandler.GainExpParty(dis);
                    break;
                case 144:
                    PlayerHandler.ShowHpMpBar(dis);
                    break;
                case 145:
                    PlayerHandler.DeleteHpMpBar(dis);
                    break;
                case 146:
                    PlayerHandler.FameUp(dis);
                    break;
                case 147:
                    PlayerHandler.FameDown(dis);
                    break;
                case 148:
                    PlayerHandler.TradeInvite(dis);
                    break;
                case 149:
                    PlayerHandler.TradeInviteAgree(dis);
                    break;
                case 152:
                    PlayerHandler.TradeItemPanelRefreshItems(dis);
                    break;
                case 154:
                    PlayerHandler.TradeItemPanelRefreshMeso(dis);
                    break;
                case 155:
                    PlayerHandler.TradeCancel(dis);
                    break;
                case 157:
                    PlayerHandler.TradeLock(dis);
                    break;
                case 156:
                    PlayerHandler.TradeComplete(dis);
                    break;
                case 158:
                    PlayerHandler.TradeChat(dis);
                    break;
                case 161:
                    PlayerHandler.FriendAdd(dis);
                    break;
                case 163:
                    PlayerHandler.FriendListRefresh(dis);
                    break;
                case 164:
                    PlayerHandler.FriendOfflineToOnline(dis);
                    break;
                case 165:
                    PlayerHandler.FriendOnlineToOffline(dis);
                    break;
                case 175:
                    PlayerHandler.RepelPlayerByMe(dis);
                    break;
                case 177:
                    PlayerHandler.UpdatePkPoint(dis);
                    break;
                case 178:
                    PlayerHandler.ChangePlayerNameColorToGrey(dis);
                    break;
                case 179:
                    PlayerHandler.StopAttack(dis);
                    break;
                case 180:
                    PlayerHandler.UseSkillClear(dis);
                    break;
                case 181:
                    PlayerHandler.PlayerAddBuff(dis);
                    break;
                case 184:
                    PlayerHandler.ChangeMapUnlock(dis);
                    break;
                case 189:
                    PlayerHandler.StartEventTimer(dis);
                    break;
                case 199:
                    PlayerHandler.GainCashPoint(dis);
                    break;
                case 200:
                    PlayerHandler.PlaySkillEffectAnimation(dis);
                    break;
                case 201:
                    PlayerHandler.PlaySkillAffectedAnimation(dis);
                    break;
                case 314:
                    PlayerHandler.PlaySkillSpecialAnimation(dis);
                    break;
                case 321:
                    PlayerHandler.PlaySkillPrepareAnimation(dis);
                    break;
                case 340:
                    PlayerHandler.PlaySkillKeydownAnimate(dis);
                    break;
                case 202:
                    PlayerHandler.PlayTeleportAnimation(dis);
                    break;
                case 203:
                    PlayerHandler.PlayerTeleport(dis);
                    break;
                case 21:
                    PlayerHandler.UpdatePlayerPosition(dis);
                    break;
                case 204:
                    PlayerHandler.SkillRangeCheck(dis);
                    break;
                case 267:
                    PlayerHandler.SkillRangeCheck_4211006(dis);
                    break;
                case 207:
                    PlayerHandler.PlayerTriggerFinalAttack(dis);
                    break;
                case 208:
                    PlayerHandler.UpdateClientMaxHpMp(dis);
                    break;
                case 209:
                    PlayerHandler.PlayerFarDistanceRepelMob(dis);
                    break;
                case 210:
                    PlayerHandler.PlayerFarDistanceRepelPlayer(dis);
                    break;
                case 216:
                    PlayerHandler.PlayerChangeFace(dis);
                    break;
                case 218:
                    PlayerHandler.SitSeat(dis);
                    break;
                case 221:
                    PlayerHandler.UseEquipScroll(dis);
                    break;
                case 233:
                    PlayerHandler.UseGoldHammer(dis);
                    break;
                case 222:
                    PlayerHandler.PlayRootEffectFolderAnimation(dis);
                    break;
                case 224:
                    PlayerHandler.ResetApSuccess(dis);
                    break;
                case 226:
                    PlayerHandler.ChangeFace(dis);
                    break;
                case 227:
                    PlayerHandler.ChangeHair(dis);
                    break;
                case 360:
                    PlayerHandler.ChangeSkin(dis);
                    break;
                case 229:
                    PlayerHandler.UpdateAttackPatternId(dis);
                    break;
                case 234:
                    PlayerHandler.MakeBodyTranslucence(dis);
                    break;
                case 238:
                    PlayerHandler.UpdateQuestKillMobCount(dis);
                    break;
                case 241:
                    PlayerHandler.TeleportReloadAll(dis);
                    break;
                case 259:
                    PlayerHandler.PlayHitReactorAnimation(dis);
                    break;
                case 262:
                    PlayerHandler.ReloadSkillBuffState_1111002(dis);
                    break;
                case 263:
                    PlayerHandler.PlaySkillFinishAnimation(dis);
                    break;
                case 264:
                    PlayerHandler.SpawnPortalBySkill_2311002(dis);
                    break;
                case 266:
                    PlayerHandler.ChangeMotionBySpawnSkill(dis);
                    break;
                case 269:
                    PlayerHandler.DeleteCharacterSuccess(dis);
                    break;
                case 270:
                    PlayerHandler.OpenMacroPanel(dis);
                    break;
                case 271:
                    PlayerHandler.MacroRefreshVerificationCodeImage(dis);
                    break;
                case 272:
                    PlayerHandler.MacroVerifyHandle(dis);
                    break;
                case 278:
                    PlayerHandler.PlayMobSkillHitAnimation(dis);
                    break;
                case 280:
                    PlayerHandler.ItemProtector(dis);
                    break;
                case 282:
                    PlayerHandler.ShowFloatNotice(dis);
                    break;
                case 286:
                    PlayerHandler.ShowGuildName(dis);
                    break;
                case 302:
                    PlayerHandler.PlayMobEffectAnimation(dis);
                    break;
                case 318:
                    PlayerHandler.UseSkillSummon_3111002_Check(dis);
                    break;
                case 317:
                    PlayerHandler.UseSkillSummon_3111002(dis);
                    break;
                case 320:
                    PlayerHandler.UseSkillSummon_3111002_ChangeMotion(dis);
                    break;
                case 322:
                    PlayerHandler.SkillHandle_2221006(dis);
                    break;
                case 323:
                    PlayerHandler.PlaySkillBallAnimation_2221006(dis);
                    break;
                case 325:
                    PlayerHandler.OpenRankEventPassTimePanel(dis);
                    break;
                case 326:
                    PlayerHandler.OpenRankEventPassTimePage(dis);
                    break;
                case 327:
                    PlayerHandler.OpenRankLevelPanel(dis);
                    break;
                case 328:
                    PlayerHandler.OpenRankLevelPage(dis);
                    break;
                case 329:
                    PlayerHandler.OpenRankLevelAndJobPanel(dis);
                    break;
                case 330:
                    PlayerHandler.OpenRankLevelAndJobPage(dis);
                    break;
                case 331:
                    PlayerHandler.OpenRankMesoPanel(dis);
                    break;
                case 332:
                    PlayerHandler.OpenRankMesoPage(dis);
                    break;
                case 333:
                    PlayerHandler.OpenRankFamePanel(dis);
                    break;
                case 334:
                    PlayerHandler.OpenRankFamePage(dis);
                    break;
                case 335:
                    PlayerHandler.OpenRankGuildSumLevelPanel(dis);
                    break;
                case 336:
                    PlayerHandler.OpenRankGuildSumLevelPage(dis);
                    break;
                case 337:
                    PlayerHandler.OpenRankLevelAndJobIdPanel(dis);
                    break;
                case 338:
                    PlayerHandler.OpenRankLevelAndJobIdPage(dis);
                    break;
                case 346:
                    PlayerHandler.UpdateEnergyBar_5110001(dis);
                    break;
                case 349:
                    PlayerHandler.UseSkillSummon_5211001_Check(dis);
                    break;
                case 348:
                    PlayerHandler.UseSkillSummon_5211001(dis);
                    break;
                case 352:
                    PlayerHandler.ClearSkillCoolTimeBySkill_5121010(dis);
                    break;
                case 354:
                    PlayerHandler.PlaySkillSpecialAnimation_2121001(dis);
                    break;
                case 357:
                    PlayerHandler.CustomUiDownload(dis);
                    break;
                case 362:
                    PlayerHandler.OpenAutoAttackMonsterPanel(dis);
                    break;
                case 363:
                    PlayerHandler.ReloadMobBook(dis);
                    break;
                default:
                    return false;
            }

            return true;
        }

        private void ShootSkillBall(DataInputStream dis)
        {
            string nick = dis.ReadUTF();
            int skillId = dis.ReadInt();
            sbyte attackCount = dis.ReadSByte();
            sbyte attackAction = dis.ReadSByte();
            short hitCount = dis.ReadShort();
            int x = dis.ReadInt();
            int y = dis.ReadInt();

            GameObject go = GyUtils.Instance.FindPlayer(nick);
            if (null == go) return;
            GyUtils.Instance.PlaySkillBallAnimate(go, skillId, attackCount, attackAction, hitCount, x, y);
        }

        private void ShootBullet(DataInputStream dis)
        {
            string nick = dis.ReadUTF();
            int x = dis.ReadInt();
            short skillId = dis.ReadShort();
            int targetObjectID = dis.ReadInt();

            GameObject go = GyUtils.Instance.FindPlayer(nick);
            if (null == go) return;
            GyUtils.Instance.ShowBullet(go, x, skillId, targetObjectID);
        }

        private void ReloadKeyboard(DataInputStream dis)
        {
            var keyCache = GlobalCache.KeyBoardCache;
            keyCache.Clear();
            foreach (var item in GlobalConstants.KEYBOARD_BASE)
            {
                keyCache.Add(item.Key, item.Value);
            }

            List<KeyboardBean> playerKeys = new List<KeyboardBean>();
            //自定义按键更新
            short length = dis.ReadShort();
            for (int i = 0; i < length; i++)
            {
                KeyboardBean keyBoardBean = new KeyboardBean();
                keyBoardBean.keyType = dis.ReadSByte();
                keyBoardBean.keyName = dis.ReadUTF();
                keyBoardBean.keyContent = dis.ReadUTF();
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

                playerKeys.Add(keyBoardBean);
                keyCache.Remove(keyBoardBean.systemKeyName);
                keyCache.Remove(keyBoardBean.keyName);
            }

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

            foreach (var icon in keyIconPanel.GetComponentsInChildren<ShowConsumeItemIconAndAmount>())
            {
                GameObject.Destroy(icon);
            }

            foreach (var icon in quickItemPanel.GetComponentsInChildren<ShowConsumeItemIconAndAmount>())
            {
                GameObject.Destroy(icon);
            }

            foreach (var item in unusedKeyPanel.GetComponentsInChildren<ReuseQuickKeyDragStart>())
            {
                GameObject.Destroy(item);
            }

            //需要可重复按的键的索引
            int index = 0;
            foreach (var bean in keyCache.Values)
            {
                switch (bean.keyType)
                {
                    case 0:
                        GyUtils.Instance.GetImage("/UI" + (GyUtils.isTw ? "_tw" : "") + "/UIWindow/" + bean.keyContent + ".png", sprite =>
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
                        int itemId = int.Parse(bean.keyContent);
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

        private void PlaySkillHitAnimation(DataInputStream dis)
        {
            int skillId = dis.ReadInt();
            sbyte direction = dis.ReadSByte();
            float x = dis.ReadFloat();
            float y = dis.ReadFloat();
            bool flipX = dis.ReadBool();
            if (1211002 == skillId || 1221009 == skillId)
            {
                int motionType = dis.ReadInt();
                GyUtils.Instance.PlaySkillHitAnimate(skillId, direction, x, y, flipX, motionType);
                return;
            }

            GyUtils.Instance.PlaySkillHitAnimate(skillId, direction, x, y, flipX, -1);
        }
    }
}
