/*
 * Adds the hot-fix side of a character's look and actions on top of a PeltaRen.CharacterLoader,
 * which links back to it through hotFixEx. ReloadAll turns the worn, cash and try-on item ids into
 * one image node per part under the action offset, ordered by the zMap list that LoadZMap fills.
 * Motion and face changes store the new state and then rebuild all parts. UseSkill checks the
 * skill panel, MP and quick-slot cooldown masks, plays an attack motion, sends the use message and
 * starts cooldowns. The attack motion's timer later clears usingSkill through StopAttack.
 */
using System.Collections.Generic;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    /// <summary>
    /// 角色外观: PeltaRen.CharacterLoader的热更部分, 按装备id拼出各部位节点
    /// </summary>
    public class CharacterLoader
    {
        /// <summary>手机端自定义键位</summary>
        public static Dictionary<string, KeyboardBean> mobileKeyboard = new Dictionary<string, KeyboardBean>();
        /// <summary>
        /// Set true by ReloadAll once the loaded character's uid matches
        /// GlobalCache.SelectedCharacterUid; nothing in this class resets it.
        /// </summary>
        public static bool isInitedMyPlayerBody;
        /// <summary>部位的前后顺序(/Base/zmap.img)</summary>
        private static readonly List<string> zMap = new List<string>();

        /// <summary>
        /// Main-project loader that holds the transform, motion, facing and the base ids (skin,
        /// face, hair, cap, coat, pants, shoes, weapon) that ReloadAll reads.
        /// </summary>
        public PeltaRen.CharacterLoader gyCharacterLoader;

        /// <summary>
        /// An id of 0 or less means an empty slot. A cash id above 0 replaces the worn one, and a
        /// resolved value of 0 or less makes ReloadAll remove that part's node.
        /// </summary>
        public int longcoat, shield, glove, accessoryFrontlet, accessoryEye, accessoryEar;
        public int cape, accessoryNecklace, accessoryBelt, accessoryMedal;
        public int tamingMob, cashTamingMob, tamingSaddle, cashTamingSaddle;
        public int ring1, ring2, ring3, ring4, ring5, ring6;
        public int cashRing1, cashRing2, cashRing3, cashRing4, cashRing5, cashRing6;
        public int cashCap, cashCape, cashCoat, cashPants, cashShoes, cashWeapon, cashLongcoat, cashGlove, cashShield;
        public int cashAccessoryFrontlet, cashAccessoryEye, cashAccessoryEar, cashAccessoryNecklace;

        /// <summary>
        /// Items being tried on in the cash shop. When one is set, TryOn uses its itemId over both
        /// the cash id and the worn id; clearing it and calling ReloadAll brings back the worn
        /// look.
        /// </summary>
        public CashShopItemBean tryOnCashCap, tryOnCashCape, tryOnCashCoat, tryOnCashLongcoat, tryOnCashPants, tryOnCashShoes,
            tryOnCashGlove, tryOnCashWeapon, tryOnCashAccessoryFrontlet, tryOnCashAccessoryEye, tryOnCashAccessoryEar;

        /// <summary>正在使用的技能, null为没有</summary>
        public UsingSkill usingSkill;
        public bool isFrozen, isDazed, isMobSkillFlipMove, isMobSkillControlMove;
        /// <summary>身体颜色, 异常状态结束时恢复</summary>
        public Image skinColor;

        /// <summary>
        /// Frame name for the face image, e.g. "default" loads default.0.face.png; changed by
        /// ChangeFace.
        /// </summary>
        private string face_ = "default";

        /// <summary>
        /// Links both ways, so the main-project loader can reach this object through hotFixEx.
        /// </summary>
        public CharacterLoader(PeltaRen.CharacterLoader gyCharacterLoader)
        {
            this.gyCharacterLoader = gyCharacterLoader;
            gyCharacterLoader.hotFixEx = this;
        }

        /// <summary>PeltaRen.CharacterLoader.Start: 按设好的装备拼出外观(GyUtils.CreatePlayer 建的预览角色等)</summary>
        public void Start()
        {
            ReloadAll();
        }

        /// <summary>
        /// GetJSON runs its callback before returning, so the list is ready when this call ends. If
        /// the file is missing, the list is left empty and ReloadAll keeps every part in its
        /// current sibling order.
        /// </summary>
        public static void LoadZMap()
        {
            GyUtils.Instance.GetJSON("/Base/zmap.img.xml", root => {
                zMap.Clear();
                if (null != root)
                {
                    // The order of the top-level keys as GetJSON added them is the back-to-front
                    // order of the parts.
                    zMap.AddRange(root.keys);
                }
            }, true);
        }

        public static void ReinitMobileKeyboard()
        {
            mobileKeyboard = new Dictionary<string, KeyboardBean>();
        }

        public bool IsFacingRight()
        {
            return gyCharacterLoader.IsFacingRight();
        }

        public void FaceToLeft()
        {
            gyCharacterLoader.FaceToLeft();
        }

        public void FaceToRight()
        {
            gyCharacterLoader.FaceToRight();
        }

        /// <summary>换动作; 朝向不变: 调用者先用 FaceToLeft/FaceToRight 定朝向(PlayerMoveController 之后总是传 true)</summary>
        public void ChangeMotion(string motion, bool isOnce, bool faceRight)
        {
            gyCharacterLoader.ChangeMotion(motion, isOnce, IsFacingRight());
            // Rebuilds every part, so each image switches to frame 0 of the new motion.
            ReloadAll();
        }

        public void ChangeFace(string expression)
        {
            // ReloadAll then loads {expression}.0.face.png for the face part.
            face_ = expression;
            ReloadAll();
        }

        /// <summary>
        /// 使用技能窗口中该等级的技能: 未学会, MP不够(Wz mpCon), 冷却中时不使用(usingSkill 不变);
        /// 有攻击动作的播放动作, 通知服务器(→102), 技能按键上开始冷却(Wz cooltime)
        /// </summary>
        public void UseSkill(int skillId)
        {
            // Null when the skill is not in the skill panel or its level is 0, because
            // FindSkillItem checks the level by default.
            PeltaRen.SkillItem skillItem = GyUtils.Instance.FindSkillItem(skillId);
            List<Transform> keys = FindSkillKeys(skillId);
            // A CoolTimeMask under any quick-slot key bound to this skill means it is still
            // cooling down. If no key is bound, there is no cooldown check.
            if (null == skillItem || keys.Exists(key => null != key.GetComponentInChildren<CoolTimeMask>()))
            {
                return;
            }
            JSONObject data = null;
            // data is read right after this call, so only a result delivered before the call
            // returns is used. With null data, the MP check and the cooldown masks are both
            // skipped.
            GyUtils.Instance.GetWzSkillSingleLevelData(skillId, skillItem.skillLevel, levelData => data = levelData);
            // Example: mp 20 against mpCon 30 stops here. When mpCon is absent, no MP is required.
            if (null != data && null != data["mpCon"] && gyCharacterLoader.characterBean.characterStatsBean.mp < (int)data["mpCon"])
            {
                return;
            }
            // Set before the motion starts so that the motion's end callback, StopAttack(skillId,
            // true), can match this skill and clear it.
            usingSkill = new UsingSkill(skillId, skillItem.skillLevel);
            if (GyUtils.IsSkillHaveAttackMotion(skillId))
            {
                PlayAttackMotion("swingO1", skillId);
            }
            SendUseSkill(skillId, skillItem.skillLevel);
            // Each bound key gets a half-transparent black CoolTimeMask holding the Wz cooltime.
            // The mask being present is what blocks the next UseSkill.
            for (int i = 0; null != data && null != data["cooltime"] && i < keys.Count; i++)
            {
                GameObject mask = GyUtils.Instance.LoadImageNode(keys[i].gameObject, "CoolTimeMask");
                mask.GetComponent<Image>().color = new Color(0, 0, 0, 0.5f);
                mask.AddComponent<CoolTimeMask>().cooltime = (float)data["cooltime"];
            }
        }

        /// <summary>普通攻击: 攻击动作, 通知服务器(→102, 技能 0)</summary>
        public void PlayAttackMotion(int type, int index)
        {
            // index above 0 plays swingO1, otherwise stabO1 (index 0 gives stabO1). Skill 0 means
            // the motion's end clears usingSkill only when no skill, or skill 0, is in use.
            PlayAttackMotion(index > 0 ? "swingO1" : "stabO1", 0);
            SendUseSkill(0, 0);
        }

        /// <summary>攻击动作, 播完(身体 /Character/00002000.img 该动作各帧的 delay)后可以行走, 正在使用的是这个技能时结束使用</summary>
        private void PlayAttackMotion(string motion, int skillId)
        {
            // Stays true until the delayed action below clears it, after the motion's summed frame
            // time.
            gyCharacterLoader.isAttacking = true;
            gyCharacterLoader.ChangeMotion(motion, true, IsFacingRight());
            float time = 0;
            // Sums every frame delay of this motion in the body data, converting ms to seconds:
            // frames of 300, 300 and 200 ms give 0.8 s. The load is synchronous, so time is
            // complete before the timer starts.
            GyUtils.Instance.GetJSON("/Character/00002000.img.xml", root =>
            {
                foreach (JSONObject frame in root[motion].list)
                {
                    time += (float)frame["delay"] / 1000f;
                }
            }, true);
            GyUtils.Instance.StartDelayExecute(() =>
            {
                // If a different skill became usingSkill in the meantime, StopAttack leaves that
                // skill and the motion unchanged. isAttacking is cleared either way.
                StopAttack(skillId, true);
                gyCharacterLoader.isAttacking = false;
            }, time);
        }

        /// <summary>→102: int skillId, sbyte skillLevel, +t</summary>
        private static void SendUseSkill(int skillId, sbyte skillLevel)
        {
            // One WebSocket frame: short command, int skill id, sbyte level, then long server time
            // in ms.
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.USE_SKILL);
            dos.WriteInt(skillId);
            dos.WriteSByte(skillLevel);
            dos.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

        /// <summary>底部快捷栏中放着该技能的按键</summary>
        private static List<Transform> FindSkillKeys(int skillId)
        {
            Transform quickIconPanel = GameObject.Find("UICanvas").transform.Find("CharUI/BottomStat/QuickSlot/QuickIconPanel");
            List<Transform> keys = new List<Transform>();
            foreach (KeyboardBean bean in GlobalCache.KeyBoardCache.Values)
            {
                // Only bindings of type 2 whose content is the skill id as decimal text count,
                // e.g. skill 1234 matches keyContent "1234". The key is looked up by keyName under
                // the quick-slot panel, and missing nodes are skipped.
                Transform key = 2 == bean.keyType && skillId.ToString() == bean.keyContent ? quickIconPanel.Find(bean.keyName) : null;
                if (null != key)
                {
                    keys.Add(key);
                }
            }
            return keys;
        }

        public void StopAttack()
        {
            StopAttack(true);
        }

        public void StopAttack(bool isChangeToStand)
        {
            // Clears usingSkill and isAttacking in every case; only the switch to stand is
            // optional.
            usingSkill = null;
            gyCharacterLoader.isAttacking = false;
            if (isChangeToStand)
            {
                gyCharacterLoader.ChangeMotion("stand", false, IsFacingRight());
            }
        }

        public void StopAttack(int skillId, bool isChangeToStand)
        {
            // Another skill is in use, so it is left running. With no skill in use, the stop goes
            // ahead.
            if (null != usingSkill && usingSkill.skillId != skillId)
            {
                return;
            }
            StopAttack(isChangeToStand);
        }

        /// <summary>商城试穿的商品优先于穿着的装备</summary>
        private static int TryOn(CashShopItemBean tryOnItem, int worn)
        {
            // Example: trying on 1002 while wearing 1001 shows 1002. With no try-on item, the worn
            // value comes back even when it is 0.
            return null != tryOnItem ? tryOnItem.itemId : worn;
        }

        public void ReloadAll()
        {
            ReloadAll(true);
        }

        /// <summary>
        /// 按当前装备重建各部位节点(ActionOffset下, 每个部位一个图片节点)
        /// </summary>
        public void ReloadAll(bool isReloadBody)
        {
            var gy = gyCharacterLoader;
            var parts = new List<KeyValuePair<string, int>>();
            if (isReloadBody)
            {
                // Body id is 2000 plus skin, with negative skin clamped to 0: skin 3 gives 2003,
                // loaded from folder 00002003. When isReloadBody is false, the body node is left
                // as it is.
                parts.Add(new KeyValuePair<string, int>("body", 2000 + Mathf.Max(0, gy.skin)));
            }
            parts.Add(new KeyValuePair<string, int>("face", gy.face));
            parts.Add(new KeyValuePair<string, int>("hair", gy.hair));
            // Priority for each slot is try-on item, then cash item when above 0, then worn item.
            // Face and hair have no cash or try-on override.
            parts.Add(new KeyValuePair<string, int>("cap", TryOn(tryOnCashCap, cashCap > 0 ? cashCap : gy.cap)));
            parts.Add(new KeyValuePair<string, int>("cape", TryOn(tryOnCashCape, cashCape > 0 ? cashCape : cape)));
            parts.Add(new KeyValuePair<string, int>("longcoat", TryOn(tryOnCashLongcoat, cashLongcoat > 0 ? cashLongcoat : longcoat)));
            parts.Add(new KeyValuePair<string, int>("coat", TryOn(tryOnCashCoat, cashCoat > 0 ? cashCoat : gy.coat)));
            parts.Add(new KeyValuePair<string, int>("pants", TryOn(tryOnCashPants, cashPants > 0 ? cashPants : gy.pants)));
            parts.Add(new KeyValuePair<string, int>("shoes", TryOn(tryOnCashShoes, cashShoes > 0 ? cashShoes : gy.shoes)));
            parts.Add(new KeyValuePair<string, int>("glove", TryOn(tryOnCashGlove, cashGlove > 0 ? cashGlove : glove)));
            // Shield has no try-on field, so only the cash override applies.
            parts.Add(new KeyValuePair<string, int>("shield", cashShield > 0 ? cashShield : shield));
            parts.Add(new KeyValuePair<string, int>("weapon", TryOn(tryOnCashWeapon, cashWeapon > 0 ? cashWeapon : gy.weapon)));
            // Parts go under actionOffset when it is set, otherwise directly under the loader's
            // own transform.
            Transform actionOffset = null != gy.actionOffset ? gy.actionOffset.transform : gy.transform;
            string motion = gy.characterMotion ?? "stand";
            foreach (var part in parts)
            {
                Transform node = actionOffset.Find(part.Key);
                // Empty slot: remove any existing node so the unequipped item disappears.
                if (part.Value <= 0)
                {
                    if (null != node) { Object.Destroy(node.gameObject); }
                    continue;
                }
                if (null == node)
                {
                    // Nodes are created once and reused on later reloads; only their sprite is
                    // replaced.
                    node = GyUtils.Instance.LoadImageNode(actionOffset.gameObject, part.Key).transform;
                }
                // Body images sit directly under /Character/, while other parts sit under the
                // folder GetEquipType gives. The id is zero-padded to 8 digits.
                string folder = part.Key == "body" ? "" : GyUtils.Instance.GetEquipType(part.Value) + "/";
                // Every part uses frame 0 of the current motion except the face, which uses the
                // expression. For example, motion walk1 with coat id 1040002 loads
                // 01040002/walk1.0.coat.png.
                string frame = part.Key == "face" ? face_ + ".0" : motion + ".0";
                Image image = node.GetComponent<Image>();
                // GetImage calls back synchronously with a cached or placeholder sprite, so the
                // image is set before the loop moves on.
                GyUtils.Instance.GetImage($"/Character/{folder}{part.Value:D8}/{frame}.{part.Key}.png", sprite => image.sprite = sprite);
                // The part's index in zMap is its sibling index, capped at the last child. Parts
                // not listed in zMap keep their place.
                int z = zMap.IndexOf(part.Key);
                if (z >= 0)
                {
                    node.SetSiblingIndex(Mathf.Min(z, actionOffset.childCount - 1));
                }
            }
            if (null != gy.characterBean && gy.characterBean.uid == GlobalCache.SelectedCharacterUid)
            {
                isInitedMyPlayerBody = true;
            }
        }
    }

    /// <summary>
    /// 正在使用的技能
    /// </summary>
    public class UsingSkill
    {
        public int skillId;
        public sbyte skillLevel;

        public UsingSkill(int skillId, sbyte skillLevel)
        {
            this.skillId = skillId;
            this.skillLevel = skillLevel;
        }
    }
}
