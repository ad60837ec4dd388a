/*
 * Reads each mob-related message from a DataInputStream in a fixed field order and applies it to
 * mob objects on the game canvas. Every handler reads all of its fields before any early return,
 * so a message for a missing mob is still fully consumed. Most handlers find the mob by index with
 * GyUtils.Instance.FindMob and reach the hot-fix Mob and MobMove objects through the hotFixEx
 * field of the PeltaRen components, returning quietly when a link is missing. Buff removal
 * recomputes the mob's tint from the buffs that remain and clears frozen or dazed flags. The
 * damage handlers schedule sounds and floating numbers through StartDelayExecute at staggered
 * delays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;

namespace HotFix_Project
{
    public partial class WebSocketChannelClient
    {
        /*Mob解除异常状态*/
        private void MobCancelBuff(DataInputStream dis)
        {
            // Wire order is the mob index, then the skill id.
            int mobIndex = dis.ReadInt();
            int skillId = dis.ReadInt();

            // With no mob at this index, nothing changes, not even a buff list.
            PeltaRen.Mob mob = GyUtils.Instance.FindMob(mobIndex);
            if (null == mob) {
                return;
            }

            // Removes every entry with this skill id, so repeated entries of the same id all go at
            // once.
            mob.buffs.RemoveAll(buff => {
                return skillId == buff.skillId;
            });

            // The visual for a buff is a child named "Buff_" plus the id, e.g. id 2101005 gives
            // child "Buff_2101005", and it is destroyed only when found.
            Transform trans = mob.transform.Find(string.Format("Buff_{0}", skillId));
            if (null != trans) {
                UnityEngine.Object.Destroy(trans.gameObject);
            }
            
            /*修正显示状态*/
            if (2101005 == skillId) {
                // Tint priority after removing 2101005: while 4120005 or 4220005 remains, the
                // current tint is kept; otherwise light blue for 2201004, then gray for 2121006,
                // then white.
                if (mob.buffs.Exists(skillBuffBean => {
                    return 4120005 == skillBuffBean.skillId || 4220005 == skillBuffBean.skillId;
                })) { return; }
                if (mob.buffs.Exists(skillBuffBean => {
                    return 2201004 == skillBuffBean.skillId;
                })) {
                    // The tinted Image sits on the mob's first child's first child, and the color
                    // (0, 200/255 ≈ 0.78, 1) is the light blue used across these branches.
                    mob.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = new UnityEngine.Color(0.0f, 200 / 255.0f, 1.0f);
                    return;
                }
                if (mob.buffs.Exists(skillBuffBean => {
                    return 2121006 == skillBuffBean.skillId;
                })) {
                    mob.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = Color.gray;
                    return;
                }
                mob.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = Color.white;
                return;
            } else if (4120005 == skillId || 4220005 == skillId) {
                // Mirrors the previous branch: while 2101005 remains, the tint is kept, and
                // otherwise the same blue, gray, white fallback applies.
                if (mob.buffs.Exists(skillBuffBean => {
                    return 2101005 == skillBuffBean.skillId;
                })) { return; }
                if (mob.buffs.Exists(skillBuffBean => {
                    return 2201004 == skillBuffBean.skillId;
                })) {
                    mob.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = new UnityEngine.Color(0.0f, 200 / 255.0f, 1.0f);
                    return;
                }
                if (mob.buffs.Exists(skillBuffBean => {
                    return 2121006 == skillBuffBean.skillId;
                })) {
                    mob.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = Color.gray;
                    return;
                }
                mob.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = Color.white;
                return;
            } else if (2201004 == skillId) {
                // The frozen flag is cleared before any tint check, so it happens whichever color
                // wins.
                MobMove mobMove = mob.GetComponent<PeltaRen.MobMove>().hotFixEx as MobMove; 
                mobMove.isFrozen = false;
                // If any of 2101005, 4120005 or 4220005 remains, the mob turns green; else gray
                // for 2121006, else white.
                if (mob.buffs.Exists(skillBuffBean => {
                    return 2101005 == skillBuffBean.skillId || 4120005 == skillBuffBean.skillId || 4220005 == skillBuffBean.skillId;
                })) {
                    mob.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = Color.green;
                    return;
                }
                if (mob.buffs.Exists(skillBuffBean => {
                    return 2121006 == skillBuffBean.skillId;
                })) {
                    mob.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = Color.gray;
                    return;
                }
                mob.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = Color.white;
                return;
            } else if (2121006 == skillId) {
                // Same steps as the 2201004 branch, with 2201004 checked for the light blue in
                // place of 2121006 for gray.
                MobMove mobMove = mob.GetComponent<PeltaRen.MobMove>().hotFixEx as MobMove;
                mobMove.isFrozen = false;
                if (mob.buffs.Exists(skillBuffBean => {
                    return 2101005 == skillBuffBean.skillId || 4120005 == skillBuffBean.skillId || 4220005 == skillBuffBean.skillId;
                })) {
                    mob.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = Color.green;
                    return;
                }
                if (mob.buffs.Exists(skillBuffBean => {
                    return 2201004 == skillBuffBean.skillId;
                })) {
                    mob.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = new UnityEngine.Color(0.0f, 200 / 255.0f, 1.0f);
                    return;
                }
                mob.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = Color.white;
                return;
            } else {
                // Any other id only matters when it is in this set, which clears the dazed flag
                // and leaves the tint alone; all other ids just lose their list entries and visual
                // child.
                switch (skillId) {
                    case 1111005:
                    case 1111006:
                    case 1111008:
                    case 1211002: 
                    case 3101005:
                    case 4211002:
                    case 4221007:
                    case 5101002:
                    case 5101003:
                    case 5121004:
                    case 5201004: {
                        MobMove mobMove = mob.GetComponent<PeltaRen.MobMove>().hotFixEx as MobMove;
                        mobMove.isDazed = false;
                        break;
                    }
                }
            }
        }

        /*Mob添加异常状态*/
        private void MobAddBuff(DataInputStream dis)
        {
            // The message layout is int index, int skill id, then a signed-byte level, all passed
            // to GyUtils.MobAddBuff, the same call SpawnMob uses for delayed buffs.
            int mobIndex = dis.ReadInt();
            int skillId = dis.ReadInt();
            sbyte skillLevel = dis.ReadSByte();

            GyUtils.MobAddBuff(mobIndex, skillId, skillLevel);
        }

        /*Mob绝对坐标移动*/
        private void MobMoveAction(DataInputStream dis)
        {
            // The message layout is int index, int x, int y, then bool flip for the facing.
            int mobIndex = dis.ReadInt();
            int x = dis.ReadInt();
            int y = dis.ReadInt();
            bool flip = dis.ReadBool();

            PeltaRen.Mob mob = GyUtils.Instance.FindMob(mobIndex);
            if (null == mob) {
                return;
            }

            /*调整坐标*/
            Vector2 position = new Vector2(x, y);
            // Each of the three lookups returns early, so a mob without a MobMove or its hot-fix
            // object keeps its old facing and position.
            PeltaRen.MobMove mobMove = mob.GetComponent<PeltaRen.MobMove>();
            if (null == mobMove) {
                return; 
            }

            // The position is written both as the next logical position and directly as the
            // displayed anchored position, so the shown mob moves at once.
            MobMove hotFixMobMove = mobMove.hotFixEx as MobMove;
            if (null == hotFixMobMove) {
                return;
            }

            // Flip true faces right and false faces left, the same rule MobMoveFacingChange and
            // MobShowDamage use.
            if (flip) {
                hotFixMobMove.FaceToRight();
            } else {
                hotFixMobMove.FaceToLeft();
            }

            /*更新下一次逻辑位置*/
            hotFixMobMove.newPosition = position;

            /*设置Mob显示位置*/
            (mob.transform as RectTransform).anchoredPosition = position;
        }

        /*Mob相对坐标移动( x )*/
        private void MobMoveX(DataInputStream dis)
        {
            int mobIndex = dis.ReadInt();
            // The step is a signed byte, so it ranges from -128 to 127 per message.
            sbyte x = dis.ReadSByte();

            PeltaRen.Mob mob = GyUtils.Instance.FindMob(mobIndex);
            if (null == mob) {
                return;
            }

            PeltaRen.MobMove mobMove = mob.GetComponent<PeltaRen.MobMove>();
            if (null == mobMove) {
                return;
            }

            MobMove hotFixMobMove = mobMove.hotFixEx as MobMove;
            if (null == hotFixMobMove) {
                return;
            }

            // The step is assigned to moveX.Value instead of being added to the position here;
            // MobMove decides how it is applied.
            hotFixMobMove.moveX.Value = x;
        }

        /*Mob相对坐标移动( y )*/
        private void MobMoveY(DataInputStream dis)
        {
            int mobIndex = dis.ReadInt();
            // Same as MobMoveX for the vertical step, also a signed byte.
            sbyte y = dis.ReadSByte();

            PeltaRen.Mob mob = GyUtils.Instance.FindMob(mobIndex);
            if (null == mob) {
                return;
            }

            PeltaRen.MobMove mobMove = mob.GetComponent<PeltaRen.MobMove>();
            if (null == mobMove) {
                return;
            }

            MobMove hotFixMobMove = mobMove.hotFixEx as MobMove;
            if (null == hotFixMobMove) {
                return;
            }

            hotFixMobMove.moveY.Value = y;
        }

        /*Mob改变朝向*/
        private void MobMoveFacingChange(DataInputStream dis)
        {
            int mobIndex = dis.ReadInt();
            // Changes only the facing; the position is left as it is.
            bool flip = dis.ReadBool();

            PeltaRen.Mob mob = GyUtils.Instance.FindMob(mobIndex);
            if (null == mob) {
                return;
            }

            PeltaRen.MobMove mobMove = mob.GetComponent<PeltaRen.MobMove>();
            if (null == mobMove) {
                return;
            }

            MobMove hotFixMobMove = mobMove.hotFixEx as MobMove;
            if (null == hotFixMobMove) {
                return;
            }

            if (flip) {
                hotFixMobMove.FaceToRight();
            } else {
                hotFixMobMove.FaceToLeft();
            }
        }

        /// <summary>
        /// Creates a new node under layer_7/mob through LoadNodeNotImage, then adds a Mob component
        /// to it before reading any data.
        /// </summary>
        private void SpawnMob(DataInputStream dis)
        {
            /*目标node*/
            GameObject parentNode = GyUtils.Instance.LoadNodeNotImage(GameObject.Find("GameCanvas/GamePanel/layer_7/mob"), "Panel");

            /*创建对象*/
            PeltaRen.Mob mobObj = parentNode.AddComponent<PeltaRen.Mob>();

            // The hot-fix object is taken right after AddComponent; uid, hp and maxHp are stored
            // on it, while the remaining fields go on the PeltaRen component.
            Mob hotFixMobObj = mobObj.hotFixEx as Mob;

            /*从数据中读取对应内容*/
            hotFixMobObj.uid = dis.ReadUTF();
            // Read order after the UTF uid: int index, int id, long hp, long maxHp, six shorts (x,
            // y, fh, cy, rx0, rx1), bool flip, bool undead, short speed, int link; any reordering
            // misreads every later field.
            mobObj.index = dis.ReadInt();
            mobObj.id = dis.ReadInt();
            hotFixMobObj.hp = dis.ReadLong();
            hotFixMobObj.maxHp = dis.ReadLong();
            mobObj.x = dis.ReadShort();
            mobObj.y = dis.ReadShort();
            mobObj.fh = dis.ReadShort();
            mobObj.cy = dis.ReadShort();
            mobObj.rx0 = dis.ReadShort();
            mobObj.rx1 = dis.ReadShort();
            mobObj.flip = dis.ReadBool();
            mobObj.undead = dis.ReadBool();
            mobObj.speed = dis.ReadShort();
            mobObj.link = dis.ReadInt();

            /*读取buff列表*/
            sbyte buffCount = dis.ReadSByte();

            // The count is a signed byte, so a negative value skips the loop; each entry is an int
            // skill id followed by a signed-byte level.
            for (int i = 0; i < buffCount; ++i) {
                int skillId = dis.ReadInt();
                sbyte skillLevel = dis.ReadSByte();

                /*延迟1秒再设置状态*/
                GyUtils.Instance.StartDelayExecute(delegate () {
                    // skillId and skillLevel are declared inside the loop, so each closure keeps
                    // its own pair, and mobObj.index is read when the one-second delay fires; e.g.
                    // two buffs give two calls, both after one second.
                    GyUtils.MobAddBuff(mobObj.index, skillId, skillLevel);
                }, 1.0f);
            }
        }

        /*Mob死亡*/
        private void MobDied(DataInputStream dis)
        {
            // Scans every object tagged "Mob" and matches on PeltaRen.Mob.index instead of calling
            // FindMob.
            int mobIndex = dis.ReadInt();

            /*循环查找目标Mob*/
            var tagetObjects = GameObject.FindGameObjectsWithTag("Mob");

            foreach (var obj in tagetObjects) {
                /*是这个Mob，执行行为*/
                PeltaRen.Mob mob = obj.GetComponent<PeltaRen.Mob>();
                // Only the first matching object is handled, because the break after the sound
                // ends the scan.
                if (mobIndex == mob.index) {
                    /*将移动标记设置为死亡*/
                    PeltaRen.MobMove mobMove = obj.GetComponent<PeltaRen.MobMove>();
                    if (null == mobMove) {
                        return;
                    }

                    // The mob is marked dead before the animation lookup, so it stays marked even
                    // without a MobAnimateFrame.
                    mobMove.isDied = true;

                    /*播放Mob死亡动画*/
                    MobAnimateFrame mobAnimateFrame = obj.GetComponent<MobAnimateFrame>();
                    if (null == mobAnimateFrame) {
                        return;
                    }

                    // The death sound path pads the mob id to seven digits, e.g. id 100100 gives
                    // "/Mob/0100100.Die".
                    mobAnimateFrame.PlayDieAnimation();

                    /*播放Mob死亡音效*/
                    GyUtils.Instance.PlayHttpAudio(string.Format("/Mob/{0:D7}.Die", mob.id), mob.transform.position);
                    break;
                }
            }
        }

        /*Mob受伤显示伤害值*/
        private void MobShowDamage(DataInputStream dis)
        {
            // The message layout is int index, int skill id, bool flip, bool effectFlip, a
            // signed-byte hit count, then that many pairs of bool critical and int damage.
            int mobIndex = dis.ReadInt();
            int skillId = dis.ReadInt();
            bool flip = dis.ReadBool();
            bool effectFlip = dis.ReadBool();

            /*读取是否暴击数目*/
            sbyte damageCount = dis.ReadSByte();

            /*读取伤害结果数据*/
            bool[] criticalStrikes = new bool[damageCount];
            int[] damages = new int[damageCount];

            /*总伤害值*/
            int totalDamage = 0;
            // Each pair is stored at the same index in both arrays, so the delayed callbacks can
            // look up the critical flag and the amount by one index.
            for (int i = 0; i < damageCount; ++i) {
                criticalStrikes[i] = dis.ReadBool();
                int damage = dis.ReadInt();
                damages[i] = damage;
                totalDamage += damage;
            }

            /*是这个Mob，执行行为*/
            PeltaRen.Mob mob = GyUtils.Instance.FindMob(mobIndex);
            if (null == mob) {
                return;
            }

            Mob hotFixMob = mob.hotFixEx as Mob;
            if (hotFixMob == null) {
                return;
            }

            // The attacked flag is set before the MobMove check, so it is set even for a mob
            // without one.
            hotFixMob.isAttacked = true;

            PeltaRen.MobMove mobMove = mob.GetComponent<PeltaRen.MobMove>();
            if (null == mobMove) {
                return;
            }

            /*修改坐标*/
            MobMove hotFixMobMove = mobMove.hotFixEx as MobMove;
            // Facing is adjusted only when the mob's animation has a move action; flip true faces
            // right.
            if (hotFixMobMove.mobAnimateFrame.IsHaveMoveAction()) {
                /*鬼脑袋总输出坐标不准*/
                if (flip) {
                    hotFixMobMove.FaceToRight();
                } else {
                    hotFixMobMove.FaceToLeft();
                }
            }

            /*解决唐吉诃德挨打之后位置恢复到左边*/
            hotFixMobMove.UpdatePosition();

            /*播放一次受伤动画*/
            for (int i = 0; i < damageCount; ++i) {
                // Takes the first hit whose damage reaches the pushed threshold while speed is at
                // its maximum: movement animation is enabled, speed drops by 100, and the hit
                // animation plays unless the mob is attacking. Either way the break allows at most
                // one trigger per message; e.g. with pushed 50 and damages [30, 80], the second
                // hit triggers.
                int j = i;
                /*播放受伤动画*/
                if (damages[j] >= hotFixMob.pushed && mobMove.speed == mobMove.maxSpeed) {
                    mobMove.canPlayMoveAnimation = true;
                    mobMove.speed -= 100.0f;

                    MobAnimateFrame mobAnimateFrame = mob.GetComponent<MobAnimateFrame>();
                    if (mobAnimateFrame.IsAttacking()) {
                        break;
                    }

                    mobAnimateFrame.PlayHitAnimation();
                    break;
                }
            }

            /*受伤Mob的位置转成RectTransform*/
            RectTransform mobRect = mob.transform as RectTransform;
            // The world position is used for sounds and the anchored position for effects and
            // numbers; both are captured now for the delayed callbacks.
            Vector3 mobPostion = mobRect.position;
            Vector2 anchoredPosition = mobRect.anchoredPosition;

            BoxCollider2D collider2d = mobRect.GetComponentInChildren<BoxCollider2D>();

            // The collider height is the base vertical offset for the damage numbers.
            float offsetY = collider2d.size.y;

            /*播放音效*/
            string audioPath = string.Format("/Mob/{0:D7}.Damage", mob.id);
            // By default each hit plays the mob's own damage sound, with hits spaced 0.2 seconds
            // apart.
            float second = 0.2f;

            // A skill id of zero or less keeps the mob sound, the default spacing and no skill
            // effect.
            if (skillId > 0) {
                string audioPath2 = string.Format("/Skill/{0:D7}.Hit", skillId);

                /*播放新地图技能命中音效*/
                if (5121007 == skillId) {
                    // For 5121007 the skill hit sound plays once right away, and the mob damage
                    // sound still plays per hit later.
                    GyUtils.Instance.PlayHttpAudio(audioPath2, mobPostion);
                } else {
                    /*播放技能特定命中音效*/
                    string realAudioPath = GyUtils.GetAudioRealPath(audioPath2);
                    // For other skills, the skill's hit sound replaces the mob sound only when
                    // GetAudioRealPath returns a path.
                    if (realAudioPath != null) {
                        audioPath = realAudioPath;
                    }
                }

                /*连续打击输出*/
                switch (skillId) {
                    // These ids shorten the spacing to 0.1 seconds, so three hits show at 0, 0.1
                    // and 0.2 seconds instead of 0, 0.2 and 0.4.
                    case 1321101:
                    case 3111006:
                    case 3211006:
                    case 3221106:
                    case 4001344:
                    case 4111005:
                    case 4121007:
                    case 4201005:
                        second = 0.1f;
                        break;
                }

                if (3111004 == skillId) {
                    // For this id and the three below, a child of the effect layer named with an
                    // _Idle suffix is reused when found; otherwise the prefab is instantiated,
                    // given its script and deactivated, and then it is activated and placed at the
                    // mob.
                    GameObject gameObject = GameObject.Find("GameCanvas/GamePanel/effect");

                    /*技能特效*/
                    RectTransform skillEffect = gameObject.transform.Find("Skill_3111004_Special_Idle") as RectTransform;
                    if (null == skillEffect) {
                        skillEffect = GyUtils.Instance.InstantiateGameObject((GameObject)GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/Skill/Skill_3111004_Special.prefab"), gameObject).transform as RectTransform;
                        skillEffect.gameObject.AddComponent<Skill_3111004_Special>();
                        skillEffect.gameObject.SetActive(false);
                    }

                    skillEffect.gameObject.SetActive(true);
                    skillEffect.anchoredPosition = anchoredPosition;
                    // effectFlip turns the effect 180 degrees about Y to mirror it; false leaves
                    // the rotation at zero.
                    skillEffect.localEulerAngles = new Vector3(0, effectFlip ? 180 : 0, 0);
                } else if (3111003 == skillId) {
                    /*技能特效*/
                    GameObject gameObject = GameObject.Find("GameCanvas/GamePanel/effect");

                    RectTransform skillEffect = gameObject.transform.Find("Skill_3111003_Special_Idle") as RectTransform;
                    if (null == skillEffect) {
                        skillEffect = GyUtils.Instance.InstantiateGameObject((GameObject)GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/Skill/Skill_3111003_Special.prefab"), gameObject).transform as RectTransform;
                        skillEffect.gameObject.AddComponent<Skill_3111003_Special>();
                        skillEffect.gameObject.SetActive(false);
                    }

                    skillEffect.gameObject.SetActive(true);
                    skillEffect.anchoredPosition = anchoredPosition;
                    skillEffect.localEulerAngles = new Vector3(0, effectFlip ? 180 : 0, 0);

                    /*技能特效*/
                    RectTransform skillEffect2 = gameObject.transform.Find("Skill_3111003_Tile_Idle") as RectTransform;
                    if (null == skillEffect2) {
                        skillEffect2 = GyUtils.Instance.InstantiateGameObject((GameObject)GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/Skill/Skill_3111003_Tile.prefab"), gameObject).transform as RectTransform;
                        skillEffect2.gameObject.AddComponent<Skill_3111003_Tile>();
                        skillEffect2.gameObject.SetActive(false);
                    }

                    // The tile effect is only placed; unlike the special effect, its rotation is
                    // not changed.
                    skillEffect2.gameObject.SetActive(true);
                    skillEffect2.anchoredPosition = anchoredPosition;
                } else if (3211003 == skillId) {
                    /*技能特效*/
                    GameObject gameObject = GameObject.Find("GameCanvas/GamePanel/effect");

                    RectTransform skillEffect = gameObject.transform.Find("Skill_3211003_Special_Idle") as RectTransform;
                    if (null == skillEffect) {
                        skillEffect = GyUtils.Instance.InstantiateGameObject((GameObject)GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/Skill/Skill_3211003_Special.prefab"), gameObject).transform as RectTransform;
                        skillEffect.gameObject.AddComponent<Skill_3211003_Special>();
                        skillEffect.gameObject.SetActive(false);
                    }

                    skillEffect.gameObject.SetActive(true);
                    skillEffect.anchoredPosition = anchoredPosition;
                    skillEffect.localEulerAngles = new Vector3(0, effectFlip ? 180 : 0, 0);
                } else if (3211004 == skillId) {
                    /*技能特效*/
                    GameObject gameObject = GameObject.Find("GameCanvas/GamePanel/effect");

                    RectTransform skillEffect = gameObject.transform.Find("Skill_3211004_Special_Idle") as RectTransform;
                    if (null == skillEffect) {
                        skillEffect = GyUtils.Instance.InstantiateGameObject((GameObject)GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/Skill/Skill_3211004_Special.prefab"), gameObject).transform as RectTransform;
                        skillEffect.gameObject.AddComponent<Skill_3211004_Special>();
                        skillEffect.gameObject.SetActive(false);
                    }

                    skillEffect.gameObject.SetActive(true);
                    skillEffect.anchoredPosition = anchoredPosition;
                    skillEffect.localEulerAngles = new Vector3(0, effectFlip ? 180 : 0, 0);
                }
            }

            // One delayed callback per hit, at second × i; each captures its own j so it reads its
            // own array entries.
            for (int i = 0; i < damageCount; ++i) {
                int j = i;

                /*音效和动画间隔值*/
                GyUtils.Instance.StartDelayExecute(delegate () {
                    /*新地图技能音效请求来自服务器，这里废弃*/
                    bool mute = false;
                    // These three ids mute the hit sound, but the damage numbers still appear.
                    switch (skillId) {
                        case 2121007: mute = true; break;
                        case 2221007: mute = true; break;
                        case 2321008: mute = true; break;
                    }

                    if (mute == false)
                    {
                        /*播放受击音效*/
                        GyUtils.Instance.PlayHttpAudio(audioPath, mobPostion);
                    }

                    // Critical hits use ShowCriDamage; numbers stack 30 units apart above the
                    // collider height, e.g. height 60 gives offsets 60, 90 and 120.
                    if (criticalStrikes[j]) {
                        GyUtils.Instance.ShowCriDamage(damages[j], anchoredPosition, offsetY + j * 30, true);
                    } else {
                        GyUtils.Instance.ShowRedDamage(damages[j], anchoredPosition, offsetY + j * 30, true);
                    }
                }, second * i);
            }
        }

        /*Mob显示中毒伤害值*/
        private void MobShowDamagePoison(DataInputStream dis)
        {
            // Only the mob index and a single int damage are read, since the count is fixed at 1.
            int mobIndex = dis.ReadInt();

            /*读取是否暴击数目*/
            sbyte damageCount = 1;

            /*读取伤害结果数据*/
            List<int> damages = new List<int>();

            /*总伤害值*/
            int totalDamage = 0;
            for (int i = 0; i < damageCount; ++i) {
                int damage = dis.ReadInt();
                damages.Add(damage);
                totalDamage += damage;
            }

            /*循环查找目标Mob*/
            var tagetObjects = GameObject.FindGameObjectsWithTag("Mob");

            // Finds the mob by scanning tagged objects, as MobDied does, and returns when none
            // matches.
            GameObject gameObject = null;
            foreach (var obj in tagetObjects) {
                /*是这个Mob，执行行为*/
                PeltaRen.Mob mob = obj.GetComponent<PeltaRen.Mob>();
                if (mobIndex == mob.index) {
                    gameObject = obj;
                    break;
                }
            }

            if (null == gameObject) {
                return;
            }

            /*受伤Mob的位置转成RectTransform*/
            RectTransform mobRect = gameObject.transform as RectTransform;
            Vector2 anchoredPosition = mobRect.anchoredPosition;

            for (int i = 0; i < damageCount; ++i) {
                int damage = damages[i];
                int j = i;

                GyUtils.Instance.StartDelayExecute(delegate () {
                    // The collider is read inside the callback, at display time, while
                    // MobShowDamage reads it earlier; with one hit the delay is 0 and the offset
                    // is just the collider height.
                    BoxCollider2D collider2d = mobRect.GetComponentInChildren<BoxCollider2D>();
                    GyUtils.Instance.ShowRedDamage(damage, anchoredPosition, collider2d.size.y + j * 30, true);
                }, 0.2f * i);
            }
        }
    }
}
