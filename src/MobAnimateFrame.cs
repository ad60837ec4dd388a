/*
 * Builds and drives the animation of one mob. At Start it turns the mob's JSON detail into legacy
 * Animation clips: events in each clip swap frame images, and curves fade the image's alpha. It
 * then starts the stand or fly clip. Non-copy mobs also run two self-rescheduling coroutine loops,
 * ActAttack and ActSkill2, which on the main client pick attack and skill motions every few
 * seconds. Each Play method checks the mob's state, records playingAni, plays the clip and,
 * through ChangeMobMotion, sends the motion over the WebSocket channel. Attack motions start their
 * clip after attackAfter and run AttackCheck effectAfter later, which sends hit, effect or area
 * messages according to the attack's type.
 */
using PeltaRen;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class MobAnimateFrame : MonoBehaviour
    {
        /// <summary>
        /// When this is not null, ActSkill and PlaySkillAnimation read the skill table from it.
        /// Clips, frame delays and attack info are always read from detail.
        /// </summary>
        public JSONObject orgDetail;
        /// <summary>
        /// Mob data. Each top-level key other than "info" becomes a clip of the same name, and the
        /// presence of a "fly" key alone decides isFly.
        /// </summary>
        public JSONObject detail;
        public Animation animate;
        /// <summary>
        /// Name of the clip last requested. Every Play method returns early when asked for the
        /// motion already stored here. For attacks it is set before the delayed clip actually
        /// starts.
        /// </summary>
        public string playingAni;
        /// <summary>
        /// Map guid captured at Start. AttackCheck stops sending hits once MapLoader reports a
        /// different guid, so a check scheduled before a map change sends nothing afterwards.
        /// </summary>
        private long mapGuid;
        public PeltaRen.Mob mob;
        /// <summary>
        /// Hot-fix side of the mob. Its isCopy flag turns off the movement lookup, the tag and
        /// layer, the attack and skill loops, and all outgoing motion messages.
        /// </summary>
        public Mob mobEx;
        /// <summary>
        /// Looked up only for non-copy mobs. It supplies the death, frozen, dazed, GM and facing
        /// state the Play methods and checks read.
        /// </summary>
        public MobMove mobMoveEx;
        /// <summary>
        /// Foothold transform that the type 3 area attack starts its walk from. That attack sends
        /// nothing while this is null.
        /// </summary>
        public Transform fhCurrent;
        public bool isFly;

        /// <summary>
        /// Runs once. detail must already be set, because isFly and every clip are built from it
        /// here.
        /// </summary>
        void Start()
        {
            // Stored first so that later hit checks can tell whether the map has been reloaded
            // since this mob started.
            mapGuid = MapLoader.Instance.guid;

            // 创建怪物动画

            mob = gameObject.GetComponent<PeltaRen.Mob>();
            mobEx = mob.hotFixEx as Mob;
            if (false == mobEx.isCopy)
            {
                PeltaRen.MobMove mobMove = gameObject.GetComponent<PeltaRen.MobMove>();
                mobMoveEx = mobMove.hotFixEx as MobMove;
            }

            isFly = detail.HasField("fly");

            // Seven-digit folder number for frame images, with link taking priority when positive.
            // For example, link 0 and id 100100 give "0100100".
            string mobIdStr = (mob.link > 0 ? mob.link : mob.id).ToString().PadLeft(7, '0');  // link优先

            // The tree is the mob transform, then a "Motion" node, then an image node holding the
            // Animation, the MobAnimateEvent and the trigger collider. Animation events are
            // delivered to components on that same image node.
            GameObject createObj = GyUtils.Instance.LoadNodeNotImage(transform);
            createObj.name = "Motion";
            GameObject imageContainer = GyUtils.Instance.LoadImageNode(createObj);
            RectTransform imageContainerRTF = (RectTransform)imageContainer.transform;
            PeltaRen.MobAnimateEvent mobAnimateEvent = imageContainer.AddComponent<PeltaRen.MobAnimateEvent>();

            animate = imageContainer.AddComponent<Animation>();
            // Only real mobs get the MobInjured tag and layer. Copies keep whatever LoadImageNode
            // gave them.
            if (false == mobEx.isCopy)
            {
                imageContainer.tag = "MobInjured";
                imageContainer.layer = LayerMask.NameToLayer("MobInjured");
            }

            // 渐变显示
            GyUtils.Instance.Transition((time) =>
            {
                // The fade callback can still run after the mob is destroyed within the half
                // second, so a destroyed container is skipped.
                if (null == imageContainer)
                {
                    return;
                }

                Image image = imageContainer.GetComponent<Image>();
                Color toColor = image.color;
                // Mathf.Lerp clamps its factor, so alpha is time held to 0..1. For example, 0.25
                // gives quarter opacity.
                toColor.a = Mathf.Lerp(0, 1, time);
                image.color = toColor;
            }, 0.5f);

            BoxCollider2D boxCollider = imageContainer.AddComponent<BoxCollider2D>();
            boxCollider.isTrigger = true;

            // Frames in each clip are laid out back to back, each starting when the previous
            // frame's delay ends.
            foreach (string key1 in detail.keys)
            {
                if ("info".Equals(key1))
                {
                    continue;
                }
                AnimationClip animationClip = new AnimationClip();
                animationClip.name = key1;
                animationClip.legacy = true;
                animationClip.wrapMode = WrapMode.Loop;//循环播放
                float actionTime = 0;
                // One curve per clip collects the alpha keys of every frame. It is assigned again
                // after each frame so that it holds all keys added so far.
                AnimationCurve curve = new AnimationCurve();
                JSONObject aniData = detail[key1];
                foreach (string key2 in aniData.keys)
                {
                    //如果里面的key是以下值，则跳过
                    if ("info".Equals(key2) || "width".Equals(key2) || "height".Equals(key2) || "speak".Equals(key2))
                    {
                        continue;
                    }

                    // imgKey1 and imgKey2 name the image file. They start as this clip and frame,
                    // and change only when the frame is a link.
                    string imgKey1 = key1;
                    string imgKey2 = key2;

                    JSONObject node = aniData[key2];
                    // A string frame is a path resolved from the clip node. "../stand/0" climbs to
                    // detail, sets imgKey1 to "stand" and imgKey2 to "0", and ends at
                    // detail["stand"]["0"]. A plain "3" stays in the clip and sets only imgKey2.
                    // The loop repeats if the target is itself a string.
                    while (null != node && node.IsString)  // link节点
                    {
                        string linkPath = (string)node;
                        node = node.ParentNode;
                        string[] linkPathArray = linkPath.Split(new char[] { '/' });

                        // A name right after ".." becomes imgKey1. The first other name becomes
                        // imgKey2. Any later names only move node.
                        imgKey2 = null;
                        bool imgKeySet = false;
                        foreach (var linkKey in linkPathArray)
                        {
                            if (".." == linkKey)
                            {
                                node = node.ParentNode;
                                imgKeySet = true;
                            }
                            else
                            {
                                if (imgKeySet)
                                {
                                    imgKey1 = linkKey;
                                    imgKeySet = false;
                                }
                                else if (null == imgKey2)
                                {
                                    imgKey2 = linkKey;
                                }
                                node = node[linkKey];
                            }
                        }
                    }

                    // A frame that resolves to null is dropped: it adds no event and no time to
                    // the clip.
                    if (null == node)
                    {
                        continue;
                    }

                    MobSingleAnimateFrameData data = new MobSingleAnimateFrameData();
                    // a0 and a1 are the start and end alpha on a 0-255 scale, divided down to 0-1.
                    // A missing one is 255 minus the other, so a0 of 255 alone gives a1 of 0, a
                    // fade from opaque to clear over the frame's delay.
                    if (node.HasField("a0") && node.HasField("a1"))
                    {
                        data.a0 = (float)node["a0"];
                        data.a1 = (float)node["a1"];
                        data.a0 /= 255;
                        data.a1 /= 255;
                    }
                    else if (node.HasField("a0"))
                    {
                        data.a0 = (float)node["a0"];
                        data.a1 = 255 - data.a0;
                        data.a0 /= 255;
                        data.a1 /= 255;
                    }
                    else if (node.HasField("a1"))
                    {
                        data.a1 = (float)node["a1"];
                        data.a0 = 255 - data.a1;
                        data.a0 /= 255;
                        data.a1 /= 255;
                    }
                    JSONObject lt = node["lt"];
                    data.nodeName = key1 + "." + key2;
                    // For example, frame "stand.0" of mob 0100100 loads
                    // "/Mob/0100100/stand.0.png". For a link, the file comes from the target's
                    // clip and frame, while nodeName keeps this frame's own name.
                    data.imagePath = "/Mob/" + mobIdStr + "/" + imgKey1 + "." + imgKey2 + ".png";
                    data.origin = (Vector2)node["origin"];
                    // The x of origin is negated before it goes into the event data.
                    data.origin.x = -data.origin.x;

                    JSONObject obj = JSONObject.Create();
                    obj.AddField("nodeName", data.nodeName);
                    obj.AddField("imagePath", data.imagePath);
                    obj.AddField("originX", data.origin.x);
                    obj.AddField("originY", data.origin.y);
                    obj.AddField("isInvincible", (null == lt));  // 无lt信息则无敌

                    // The frame's data travels as this JSON text in the event's string parameter.
                    // The ChangeImage receiver reads these field names from it.
                    string imgParam = obj.ToString();

                    // 便于事件引用
                    AnimationEvent animationEvent = new AnimationEvent();
                    // The event fires when the frame starts, at the sum of all earlier frames'
                    // delays.
                    animationEvent.time = actionTime;
                    animationEvent.functionName = "ChangeImage";
                    animationEvent.stringParameter = imgParam;
                    animationClip.AddEvent(animationEvent);

                    // 动画过度
                    float delay = 100;
                    if (node.HasField("delay"))
                    {
                        delay = (float)node["delay"];
                    }
                    // Delays are in milliseconds, with 100 as the default. For example, delays of
                    // 120 and 180 place events at 0 and 0.12 s and bring actionTime to 0.3 s.
                    delay = delay / 1000;
                    // The alpha keys for this frame are skipped when a0 is negative.
                    if (data.a0 >= 0)
                    {
                        curve.AddKey(actionTime, data.a0);
                        curve.AddKey(actionTime + delay, data.a1);
                        animationClip.SetCurve("", typeof(Image), "m_Color.a", curve);
                    }
                    actionTime += delay;
                }

                // events.Length counts only ChangeImage events here, so a clip of zero or one
                // frame plays once. Attack and skill clips also play once, so they end instead of
                // repeating.
                if (animationClip.events.Length <= 1 || key1.StartsWith("attack") || key1.StartsWith("skill"))
                {
                    animationClip.wrapMode = WrapMode.Once; // 仅一次或短动画
                }
                // A closing NoAction event at the total length marks the clip's end, for example
                // at 0.3 s in the two-frame case above. It is added after the wrap-mode test, so
                // that test does not count it.
                AnimationEvent lastAnimationEvent = new AnimationEvent();
                lastAnimationEvent.time = actionTime;
                lastAnimationEvent.functionName = "NoAction";
                animationClip.AddEvent(lastAnimationEvent);
                animate.AddClip(animationClip, animationClip.name);
            }

            // The first clip is fly for mobs with a "fly" key and stand for all others. The Play
            // method does nothing if that clip is missing.
            if (isFly)
            {
                PlayFlyAnimation();
            }
            else
            {
                PlayStandAnimation();
            }

            // Copies only show the move clip and start no attack or skill loop.
            if (mobEx.isCopy)
            {
                PlayMoveAnimation();
            }
            else
            {
                // 随机攻击动作
                StartCoroutine(ActAttack());

                // 随机技能动作
                ActSkill();
            }
        }

        // 随机技能动作
        private void ActSkill()
        {
            // Skills are read from orgDetail's info when orgDetail is set, otherwise from
            // detail's. With no info or no skill table, no skill loop starts.
            JSONObject infoData = orgDetail != null ? orgDetail["info"] : detail["info"];
            if (null == infoData)
            {
                return;
            }
            JSONObject skillData = infoData["skill"];
            if (null == skillData)
            {
                return;
            }
            // One independent ActSkill2 chain is started per skill entry, once that entry's level
            // data has arrived through the callback.
            foreach (string key in skillData.keys)
            {
                JSONObject skillInfo = skillData[key];
                int skillId = (int)skillInfo["skill"];
                byte skillLevel = (byte)skillInfo["level"];
                GyUtils.Instance.GetWzMobSkillSingleLevelData(skillId, skillLevel, (skillSingleLevelData) =>
                {
                    if (null == mob)
                    {
                        return;
                    }
                    // The int overload of Random.Range is used, so the first try comes after 3 to
                    // 9 whole seconds. The mob check drops callbacks that arrive after the mob has
                    // been destroyed.
                    StartCoroutine(ActSkill2(skillInfo, skillSingleLevelData, key, UnityEngine.Random.Range(3, 10)));
                });
            }
        }

        /// <summary>
        /// Each pass either starts a new coroutine for a later retry and ends, or casts the skill
        /// and then schedules the next pass after the skill's interval. A skill's chain therefore
        /// continues as one pending coroutine until the mob dies.
        /// </summary>
        private IEnumerator ActSkill2(JSONObject skillInfo, JSONObject skillSingleLevelData, string skillIndex, float waitTime)
        {
            yield return new WaitForSeconds(waitTime);

            // Death ends the chain, and nothing in this class starts it again.
            if (mobMoveEx.gyMobMove.isDied)
            {
                yield break;
            }

            // Other clients keep polling every 3 seconds without casting.
            if (false == GyUtils.IsMainClient())  // 仅主机逻辑
            {
                StartCoroutine(ActSkill2(skillInfo, skillSingleLevelData, skillIndex, 3));
                yield break;
            }

            if (IsAttacking())
            {
                StartCoroutine(ActSkill2(skillInfo, skillSingleLevelData, skillIndex, 3));
                yield break;
            }

            JSONObject hp = skillSingleLevelData["hp"];
            if (null != hp)
            {
                // The skill is gated by hp share. For example, with hp 4000 of 10000 the value is
                // 0.4, and an "hp" of 50 gives 0.5, so the cast goes ahead. At 6000 hp the value
                // 0.6 exceeds 0.5, and the cast waits 3 seconds.
                double nowValue = (double)mobEx.hp / mobEx.maxHp;
                double hpBaseValue = (double)hp;
                hpBaseValue /= 100;
                if (nowValue > hpBaseValue)  // 血量大于需求血量则跳过
                {
                    StartCoroutine(ActSkill2(skillInfo, skillSingleLevelData, skillIndex, 3));
                    yield break;
                }
            }

            int skillId = (int)skillInfo["skill"];
            if (200 == skillId && GameObject.FindGameObjectsWithTag("Mob").Length > 20)  // 怪物数量限制
            {
                StartCoroutine(ActSkill2(skillInfo, skillSingleLevelData, skillIndex, 10));
                yield break;
            }

            sbyte action = (sbyte)skillInfo["action"];
            // interval, plus time when present, is passed to WaitForSeconds, so both are treated
            // as seconds here, unlike the millisecond frame delays.
            float interval = (float)skillSingleLevelData["interval"]; // 使用间隔
            if (skillSingleLevelData.HasField("time"))
            {
                interval += (float)skillSingleLevelData["time"];
            }

            // skillDelay sums the millisecond delays of the numeric frame keys of the action's
            // clip, resolving links first. For example, 100, 200 and 300 give 0.6 s, about the
            // clip's length.
            float skillDelay = 0;
            string motion = string.Format("skill{0}", action);
            // The clip is chosen by action, which can differ from the skill's index key: index "2"
            // with action 1 reads "skill1".
            JSONObject skillData = detail[motion];
            foreach (string key in skillData.keys)
            {
                int actionIndex;
                if (int.TryParse(key, out actionIndex))
                {
                    JSONObject current = skillData[key];
                    current = GyUtils.GetRealNode(current);
                    skillDelay += (float)current["delay"];
                }
            }
            skillDelay /= 1000;

            // PlayAnimation receives the index-based name, and PlaySkillAnimation maps it back to
            // the action clip.
            PlayAnimation("skill" + skillIndex);

            // The message goes out after skillDelay whether or not PlaySkillAnimation started the
            // clip. It checks only that the mob still exists, and sends the index key parsed as an
            // int.
            GyUtils.Instance.StartDelayExecute(() =>
            {
                if (null == mob)
                {
                    return;
                }
                string mobUid = (mob.hotFixEx as Mob).uid;
                DataOutputStream so = new DataOutputStream();
                so.WriteShort(ChannelCommandConstants.MOB_USE_SKILL);
                so.WriteUTF(mobUid);
                so.WriteInt(mob.index);
                so.WriteInt(int.Parse(skillIndex));
                WebSocketChannelClient.Send(so.ToByteArray());
            }, skillDelay);

            // The next pass is scheduled immediately, so the interval counts from the cast, not
            // from the delayed message.
            StartCoroutine(ActSkill2(skillInfo, skillSingleLevelData, skillIndex, interval));
        }

        // 是否正在攻击或施法
        public bool IsAttacking()
        {
            // True while the requested clip, or the node name held by the movement side's animate
            // event, starts with attack or skill. PlayHitAnimation, ActAttack and ActSkill2 use
            // this to avoid breaking into an attack.
            return playingAni.StartsWith("attack")
                || playingAni.StartsWith("skill")
                || mobMoveEx.gyMobMove.mobAnimateEvent.nodeName.StartsWith("attack")
                || mobMoveEx.gyMobMove.mobAnimateEvent.nodeName.StartsWith("skill");
        }

        // 是否已有动作
        public bool IsHaveMoveAction()
        {
            // Only mobs lacking both clips make a hit hold off the stand clip for 0.3 s.
            return null != animate.GetClip("move") || null != animate.GetClip("fly");
        }

        /// <summary>
        /// Ends at once for mobs without attack1. Otherwise each pass waits 3 to 9 whole seconds
        /// and then starts the next pass, until the mob dies.
        /// </summary>
        private IEnumerator ActAttack()
        {
            if (null == animate.GetClip("attack1"))  // 无法攻击
            {
                yield break;
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(3, 10));

            if (mobMoveEx.gyMobMove.isDied)
            {
                yield break;
            }

            if (GyUtils.IsMainClient())  // 主机
            {
                // On the main client, a mob that is not GM-controlled attacks only once it has
                // been attacked or is a boss, and never over a running attack or skill.
                if (mobMoveEx.gmController == false)  // GM隐藏怪物不攻击
                {
                    if (false == (mobEx.isAttacked || mobEx.isBoss))
                    {
                        StartCoroutine(ActAttack());
                        yield break;
                    }

                    if (IsAttacking())
                    {
                        StartCoroutine(ActAttack());
                        yield break;
                    }

                    {
                        // attackSkillIndex walks attack1, attack2 and onward, wrapping to attack1
                        // at the first missing clip. With attack1 and attack2 present, passes play
                        // 1, 2, 1, 2.
                        string motion = string.Format("attack{0}", ++attackSkillIndex);
                        if (null == animate.GetClip(motion))
                        {
                            attackSkillIndex = 0;
                            motion = string.Format("attack{0}", ++attackSkillIndex);
                        }
                        PlayAnimation(motion);
                    }
                }
            }

            // Non-main clients and GM-controlled mobs also reach this line and simply wait for the
            // next pass.
            StartCoroutine(ActAttack());
        }

        // 飞动作
        public void PlayFlyAnimation()
        {
            // PlayMoveAnimation and PlayJumpAnimation fall back to this clip for mobs with a "fly"
            // key. It does nothing once the mob is dead, while fly is already the current motion,
            // or when the clip is missing.
            if (mobMoveEx.gyMobMove.isDied)
            {
                return;
            }

            string motion = "fly";

            if (playingAni == motion)  // 已是播放动作
            {
                return;
            }

            if (null == animate.GetClip(motion))  // 无此动作
            {
                return;
            }

            playingAni = motion;
            animate?.Play(motion);

            ChangeMobMotion(motion);
        }

        // 变更怪物动作
        private void ChangeMobMotion(string motion)
        {
            // Only non-copy mobs on the main client send. The message carries uid, index and
            // motion name in that order.
            if (mobEx.isCopy)
            {
                return;
            }

            if (GyUtils.IsMainClient()) // 主机
            {
                DataOutputStream so = new DataOutputStream();
                so.WriteShort(ChannelCommandConstants.CHANGE_MOB_MOTION);
                so.WriteUTF(mobEx.uid);
                so.WriteInt(mob.index);
                so.WriteUTF(motion);
                WebSocketChannelClient.Send(so.ToByteArray());
            }
        }

        // 攻击动作
        public void PlayAttack1Animation()
        {
            if (mobMoveEx.gyMobMove.isDied)
            {
                return;
            }

            // 魔瞳术/神索 禁止攻击
            if (GyUtils.HaveBuff(mob.buffs, 2111004) || GyUtils.HaveBuff(mob.buffs, 2211004))
            {
                return;
            }

            // Frozen or dazed mobs cannot start an attack.
            if (mobMoveEx.isFrozen || mobMoveEx.isDazed)
            {
                return;
            }

            string motion = "attack1";

            if (playingAni == motion)
            {
                return;
            }

            if (null == animate.GetClip(motion))  // 非攻击
            {
                return;
            }

            // playingAni is set before the delayed clip starts, so during attackAfter both
            // IsAttacking and a repeated request for this motion already treat it as running.
            // ChangeMobMotion is sent right away, not after the delay.
            playingAni = motion;
            AttackAction(motion);
            ChangeMobMotion(motion);
        }

        // 攻击动作
        private void AttackAction(string motion)
        {
            // There are two nested delays. The clip and its sound start after attackAfter, and the
            // effect and hit test follow effectAfter later. For example, 600 and 300 ms put the
            // hit test 0.9 s after this call. Either delay is 0 when absent.
            JSONObject infoData = detail[motion]["info"];

            float effectAfter = 0;
            float delayTime = 0;
            if (infoData.HasField("effectAfter"))
            {
                effectAfter = (float)infoData["effectAfter"];
                effectAfter /= 1000;
            }
            if (infoData.HasField("attackAfter"))
            {
                delayTime = (float)infoData["attackAfter"];
                delayTime /= 1000;
            }

            GyUtils.Instance.StartDelayExecute(() =>
            {
                // Both callbacks recheck the mob because it can be destroyed while they wait. The
                // outer callback also stops if the mob has died meanwhile.
                if (null == mob)
                {
                    return;
                }

                if (mobMoveEx.gyMobMove.isDied)  // 尸体不攻击
                {
                    return;
                }

                animate?.Play(motion);

                // The sound path uses the same link-or-id number padded to seven digits. For
                // example, id 100100 gives "/Mob/0100100." followed by the motion passed through
                // FirstLetterToUpper.
                GyUtils.Instance.PlayHttpAudio(string.Format("/Mob/{0:D7}.{1}", mob.link > 0 ? mob.link : mob.id, GyUtils.FirstLetterToUpper(motion)), mob.transform.position);

                {
                    GyUtils.Instance.StartDelayExecute(() =>
                    {
                        if (null == mob)
                        {
                            return;
                        }

                        GyUtils.PlayMobAttackEffectAnimate(mob.gameObject, mob.link > 0 ? mob.link : mob.id, motion);

                        AttackCheck(infoData, motion);
                    }, effectAfter);
                }
            }, delayTime);
        }

        // 攻击碰撞检测
        private void AttackCheck(JSONObject infoData, string motion)
        {
            // Only the main client tests for hits and sends the results.
            if (false == GyUtils.IsMainClient())
            {
                return;
            }

            // The type comes from the motion's own info. Failing that, an attack motion takes the
            // type of the detail.info.attack entry whose action text equals its suffix, for
            // example action "2" for "attack2". Anything else uses 0.
            int type;
            if (infoData.HasField("type"))
            {
                type = (sbyte)infoData["type"];
            }
            else if (motion.StartsWith("attack"))
            {
                type = 0;  // 默认为快速矩形碰撞
                string action = motion.Replace("attack", "");
                JSONObject attackData = detail["info"]["attack"];
                foreach (string key in attackData.keys)
                {
                    JSONObject current = attackData[key];
                    if (action == (string)current["action"])
                    {
                        type = (sbyte)current["type"];
                        break;
                    }
                }
            }
            else
            {
                type = 0;  // 默认为快速矩形碰撞
            }

            switch (type)
            {
                case 0:  // 快速矩形碰撞
                    {
                        // Two box casts, each 1 wide and as tall as the range, sweep from the mob
                        // on layer 18, keeping at most 20 hits each: one forward by -lt.x and one
                        // backward by rb.x. For example, lt (-100,-50) and rb (20,0) give a height
                        // of 50 centred 25 above the mob, reaching 100 ahead and 20 behind.
                        PeltaRen.CharacterBean playerSelfData = GyUtils.Instance.FindMyPlayerData();
                        JSONObject rangeData = infoData["range"];
                        Vector2 lt = (Vector2)rangeData["lt"];
                        Vector2 rb = (Vector2)rangeData["rb"];
                        Vector2 size = rb - lt;
                        List<RaycastHit2D> raycastHit2Ds = new List<RaycastHit2D>();

                        // Forward follows the mob's facing, so lt.x is always measured on the side
                        // the mob faces.
                        Vector2 moveDir = mobMoveEx.IsFacingRight() ? Vector2.right : Vector2.left;
                        {
                            RaycastHit2D[] array = new RaycastHit2D[20];
                            int length = Physics2D.BoxCastNonAlloc(mob.transform.position + new Vector3(0, -rb.y + size.y / 2, 0), new Vector2(1, size.y), 0, moveDir, array, -lt.x, 1 << 18);
                            for (int i = 0; i < length; i++)
                            {
                                raycastHit2Ds.Add(array[i]);
                            }
                        }

                        {
                            RaycastHit2D[] array = new RaycastHit2D[20];
                            int length = Physics2D.BoxCastNonAlloc(mob.transform.position + new Vector3(0, -rb.y + size.y / 2, 0), new Vector2(1, size.y), 0, moveDir * -1, array, rb.x, 1 << 18);
                            for (int i = 0; i < length; i++)
                            {
                                raycastHit2Ds.Add(array[i]);
                            }
                        }
                        for (int i = 0, size2 = raycastHit2Ds.Count; i < size2; i++)
                        {
                            // This check runs for every hit, so a map reload ends the whole check,
                            // not just the current hit.
                            if (mapGuid != MapLoader.Instance.guid)
                            {
                                return;
                            }

                            RaycastHit2D hit2D = raycastHit2Ds[i];
                            PeltaRen.CharacterBean targetPlayerData = hit2D.collider.GetComponentInParent<PeltaRen.CharacterBean>();
                            // 是玩家自己，且为GM 不被攻击
                            if (null == targetPlayerData || (GyUtils.IsGmAndVisibleFlagFalse() && playerSelfData == targetPlayerData))
                            {
                                continue;
                            }

                            {
                                // 风魔手里剑：敌对怪物位于我方角色上下三行区域内时，怪物将不再攻击我方
                                bool is4221006 = GyUtils.IsSkillInRect_4221006((targetPlayerData.transform as RectTransform).anchoredPosition);
                                if (is4221006)
                                {
                                    continue;
                                }
                            }

                            // The hit point, truncated to ints, positions the hit animation.
                            Vector2 screenPos = hit2D.point;

                            DataOutputStream so = new DataOutputStream();
                            so.WriteShort(ChannelCommandConstants.PLAY_MOB_SKILL_HIT_ANIMATION);
                            so.WriteInt(mob.link > 0 ? mob.link : mob.id);
                            so.WriteUTF(motion);
                            so.WriteInt((int)screenPos.x);
                            so.WriteInt((int)screenPos.y);
                            so.WriteBool(mobMoveEx.IsFacingRight());
                            so.WriteLong(GyUtils.GetServerOnOpenTime());
                            WebSocketChannelClient.Send(so.ToByteArray());

                            // 攻击特效 跟随目标
                            sbyte effectType = 0;
                            // effectType is fixed at 0, so only "effect0" is used. A variant from
                            // 0 to 4 is drawn at random until the table has that key, for up to
                            // 1000 draws; with keys "0" and "2", one of those two is sent. If no
                            // key matches, the last draw is sent.
                            JSONObject data = infoData[string.Format("effect{0}", effectType)];
                            if (null != data)
                            {
                                int count = UnityEngine.Random.Range(0, 5);
                                for (int j = 0; j < 1000; j++)
                                {
                                    if (data.HasField(count.ToString()))
                                    {
                                        break;
                                    }
                                    count = UnityEngine.Random.Range(0, 5);
                                }

                                // The effect is placed at the hit collider's transform rather than
                                // at the hit point.
                                Vector2 pos = hit2D.transform.position;
                                DataOutputStream eo = new DataOutputStream();
                                eo.WriteShort(ChannelCommandConstants.PLAY_MOB_EFFECT_ANIMATION);
                                eo.WriteInt(mob.link > 0 ? mob.link : mob.id);
                                eo.WriteSByte(effectType);
                                eo.WriteSByte((sbyte)count);
                                eo.WriteUTF(motion);
                                eo.WriteInt((int)pos.x);
                                eo.WriteInt((int)pos.y);
                                eo.WriteBool(mobMoveEx.IsFacingRight());
                                eo.WriteLong(GyUtils.GetServerOnOpenTime());
                                WebSocketChannelClient.Send(eo.ToByteArray());
                            }

                            // Damage is reported once per processed hit, with the mob's uid and
                            // index identifying the attacker.
                            string mobUid = (mob.hotFixEx as Mob).uid;
                            DataOutputStream so2 = new DataOutputStream();
                            so2.WriteShort(ChannelCommandConstants.PLAYER_ATTACKED_BY_MOB_SKILL);
                            so2.WriteUTF(targetPlayerData.uid);
                            so2.WriteUTF(mobUid);
                            so2.WriteInt(mob.index);
                            so2.WriteUTF(motion);
                            so2.WriteLong(GyUtils.GetServerOnOpenTime());
                            WebSocketChannelClient.Send(so2.ToByteArray());
                        }
                    }
                    break;
                case 1:  // 快速圆形碰撞
                    {
                        // A single circle of radius r, centred sp from the mob with sp.y negated;
                        // for example, sp (30,-40) puts it 30 right and 40 up. It keeps at most 20
                        // colliders on layer 18. This type sends no effect message and places the
                        // hit animation at the player.
                        PeltaRen.CharacterBean playerSelfData = GyUtils.Instance.FindMyPlayerData();
                        JSONObject rangeData = infoData["range"];
                        Vector2 sp = (Vector2)rangeData["sp"];
                        int r = (int)rangeData["r"];
                        Collider2D[] colliders = new Collider2D[20];
                        int length = Physics2D.OverlapCircleNonAlloc(mob.transform.position + new Vector3(sp.x, -sp.y, 0), r, colliders, 1 << 18);
                        for (int i = 0; i < length; i++)
                        {
                            if (mapGuid != MapLoader.Instance.guid)
                            {
                                return;
                            }

                            Collider2D collider = colliders[i];
                            PeltaRen.CharacterBean targetPlayerData = collider.GetComponentInParent<PeltaRen.CharacterBean>();
                            // 是玩家自己，且为GM 不被攻击
                            if (null == targetPlayerData || (GyUtils.IsGmAndVisibleFlagFalse() && playerSelfData == targetPlayerData))
                            {
                                continue;
                            }

                            {
                                // 风魔手里剑：敌对怪物位于我方角色上下三行区域内时，怪物将不再攻击我方
                                bool is4221006 = GyUtils.IsSkillInRect_4221006((targetPlayerData.transform as RectTransform).anchoredPosition);
                                if (is4221006)
                                {
                                    continue;
                                }
                            }

                            Vector2 screenPos = targetPlayerData.transform.position;

                            DataOutputStream so = new DataOutputStream();
                            so.WriteShort(ChannelCommandConstants.PLAY_MOB_SKILL_HIT_ANIMATION);
                            so.WriteInt(mob.link > 0 ? mob.link : mob.id);
                            so.WriteUTF(motion);
                            so.WriteInt((int)screenPos.x);
                            so.WriteInt((int)screenPos.y);
                            so.WriteBool(mobMoveEx.IsFacingRight());
                            so.WriteLong(GyUtils.GetServerOnOpenTime());
                            WebSocketChannelClient.Send(so.ToByteArray());

                            string mobUid = (mob.hotFixEx as Mob).uid;
                            DataOutputStream so2 = new DataOutputStream();
                            so2.WriteShort(ChannelCommandConstants.PLAYER_ATTACKED_BY_MOB_SKILL);
                            so2.WriteUTF(targetPlayerData.uid);
                            so2.WriteUTF(mobUid);
                            so2.WriteInt(mob.index);
                            so2.WriteUTF(motion);
                            so2.WriteLong(GyUtils.GetServerOnOpenTime());
                            WebSocketChannelClient.Send(so2.ToByteArray());
                        }
                    }
                    break;
                case 2:  // 全屏碰撞
                    {
                        // There is no player search here. After attackAfter ms (500 when absent),
                        // on top of the attackAfter wait already spent in AttackAction, the shoot
                        // message is sent.
                        if (mapGuid != MapLoader.Instance.guid)
                        {
                            return;
                        }
                        int attackAfter = infoData.HasField("attackAfter") ? (int)infoData["attackAfter"] : 500;
                        // This local hides the field of the same name, and only its uid is used.
                        Mob mobEx = (mob.hotFixEx as Mob);
                        string mobUid = mobEx.uid;
                        GyUtils.Instance.StartDelayExecute(() =>
                        {
                            DataOutputStream so = new DataOutputStream();
                            so.WriteShort(ChannelCommandConstants.MOB_SHOOT_SKILL_BALL);
                            so.WriteUTF(mobUid); // 怪物Uid
                            so.WriteInt(mob.index);
                            so.WriteUTF(motion);
                            WebSocketChannelClient.Send(so.ToByteArray());
                        }, attackAfter / 1000f);
                    }
                    break;
                case 3:  // 雷云
                    {
                        if (mapGuid != MapLoader.Instance.guid)
                        {
                            return;
                        }
                        if (null != fhCurrent)
                        {
                            JSONObject rangeData = infoData["range"];
                            Vector2 _lt = (Vector2)rangeData["lt"];
                            Vector2 _rb = (Vector2)rangeData["rb"];
                            int areaCount = (int)rangeData["areaCount"];
                            int attackCount = (int)rangeData["attackCount"];
                            int effectAfter = infoData.HasField("effectAfter") ? (int)infoData["effectAfter"] : 100;
                            int attackAfter = infoData.HasField("attackAfter") ? (int)infoData["attackAfter"] : 500;
                            List<PeltaRen.Foothold> footholds = new List<PeltaRen.Foothold>();

                            // The candidates are the current foothold, then the chain reached
                            // through prev links, then the chain through next links. An id of 0 or
                            // a null list entry ends each walk.
                            PeltaRen.Foothold fh = fhCurrent.GetComponentInParent<PeltaRen.Foothold>();
                            footholds.Add(fh);

                            PeltaRen.Foothold footholdEx = fh;
                            while (true)
                            {
                                short prev = footholdEx.prev;
                                if (0 == prev)
                                {
                                    break;
                                }
                                Foothold footholdObj = MapLoader.Instance.footholdList[prev];
                                if (null == footholdObj)
                                {
                                    break;
                                }
                                footholdEx = footholdObj.gyFoothold;
                                // Walls are left out of the list, but the walk still continues
                                // past them because footholdEx has already moved on.
                                if (footholdEx.isWall)  // 墙壁不显示
                                {
                                    continue;
                                }

                                footholds.Add(footholdEx);
                            }
                            footholdEx = fh;
                            while (true)
                            {
                                short next = footholdEx.next;
                                if (0 == next)
                                {
                                    break;
                                }
                                Foothold footholdObj = MapLoader.Instance.footholdList[next];
                                if (null == footholdObj)
                                {
                                    break;
                                }
                                footholdEx = footholdObj.gyFoothold;
                                if (footholdEx.isWall)  // 墙壁不显示
                                {
                                    continue;
                                }

                                footholds.Add(footholdEx);
                            }

                            List<PeltaRen.Foothold> selectFootholds = footholds;
                            // When attackCount differs from the candidate count, it is capped at
                            // that count and filled with distinct random picks; for example, 7
                            // footholds and attackCount 3 give 3 different ones. Equal counts use
                            // every foothold.
                            if (!(attackCount == footholds.Count))
                            {
                                // 随机选取不重复的地面
                                selectFootholds = new List<PeltaRen.Foothold>();

                                attackCount = Mathf.Min(attackCount, footholds.Count);
                                while (selectFootholds.Count < attackCount)
                                {
                                    int index = UnityEngine.Random.Range(0, footholds.Count);
                                    PeltaRen.Foothold foothold = footholds[index];
                                    // 去除重复
                                    if (!(selectFootholds.Contains(foothold)))
                                    {
                                        selectFootholds.Add(foothold);
                                    }
                                }
                            }

                            string mobUid = (mob.hotFixEx as Mob).uid;
                            Vector2 size = _rb - _lt;
                            DataOutputStream so2 = new DataOutputStream();
                            so2.WriteShort(ChannelCommandConstants.MOB_SKILL_AREA_CHECK);
                            so2.WriteUTF(mobUid); // 怪物Uid
                            so2.WriteInt(mob.index);
                            so2.WriteUTF(motion);
                            so2.WriteInt((int)size.x);
                            so2.WriteInt((int)size.y);
                            // effectAfter and attackAfter are sent in milliseconds, defaulting to
                            // 100 and 500.
                            so2.WriteInt(effectAfter);
                            so2.WriteInt(attackAfter);
                            // The count is written as a short before the pairs, and each pair is x
                            // then y as ints. A flat foothold gets a random x along its width; a
                            // slope gets its own x.
                            so2.WriteShort(selectFootholds.Count);
                            foreach (PeltaRen.Foothold selectFoothold in selectFootholds)
                            {
                                Vector3 pos = selectFoothold.transform.position;
                                if (selectFoothold.isSlope)
                                {
                                    so2.WriteInt((int)(pos.x));
                                }
                                else
                                {
                                    so2.WriteInt((int)(pos.x + UnityEngine.Random.Range(0f, selectFoothold.width)));
                                }
                                so2.WriteInt((int)(pos.y));
                            }
                            WebSocketChannelClient.Send(so2.ToByteArray());
                        }
                    }
                    break;
                default:
                    // An unknown type only logs a warning and sends nothing.
                    Debug.LogWarning(string.Format("怪物攻击技能未知type: {0}", type));
                    break;
            }
        }

        // 技能动作
        public void PlaySkillAnimation(string orgMotion)
        {
            // orgMotion names a skill by its key in info.skill, such as "skill2". That entry's
            // action picks the clip, so with action 1 the clip and sound use "skill1" while
            // ChangeMobMotion sends "skill2".
            if (mobMoveEx.gyMobMove.isDied)  // 尸体不施法
            {
                return;
            }

            // 魔瞳术/神索 禁止使用技能
            if (GyUtils.HaveBuff(mob.buffs, 2111004) || GyUtils.HaveBuff(mob.buffs, 2211004))
            {
                return;
            }

            if (mobMoveEx.isFrozen || mobMoveEx.isDazed)
            {
                return;
            }

            string stringData = orgMotion.Replace("skill", "");
            JSONObject orgSkillData = (orgDetail != null ? orgDetail["info"] : detail["info"])["skill"][stringData];
            sbyte key = (sbyte)orgSkillData["action"];
            int skillId = (int)orgSkillData["skill"];
            string motion = string.Format("skill{0}", key);
            // Repeat detection compares clip names, so two skills sharing one action count as the
            // same motion.
            if (playingAni == motion)
            {
                return;
            }

            if (null == animate.GetClip(motion))
            {
                return;
            }

            playingAni = motion;

            // Skill 145 also warns the local player with a yellow top message and a sound before
            // the clip starts.
            if (145 == skillId)
            {
                GyUtils.Instance.ShowWindowTopMessage("警告: BOSS已使用反伤技能", Color.yellow);
                GyUtils.PlayAudio("/gy/warning.mp3");
            }
            animate?.Play(motion);

            // The sound uses the action-based clip name, not orgMotion.
            GyUtils.Instance.PlayHttpAudio(string.Format("/Mob/{0:D7}.{1}", mob.link > 0 ? mob.link : mob.id, GyUtils.FirstLetterToUpper(motion)), mob.transform.position);

            ChangeMobMotion(orgMotion);
        }

        // 攻击动作
        public void PlayAttack2Animation()
        {
            if (mobMoveEx.gyMobMove.isDied)
            {
                return;
            }

            // 魔瞳术/神索 禁止攻击
            if (GyUtils.HaveBuff(mob.buffs, 2111004) || GyUtils.HaveBuff(mob.buffs, 2211004))
            {
                return;
            }

            if (mobMoveEx.isFrozen || mobMoveEx.isDazed)
            {
                return;
            }

            string motion = "attack2";

            if (playingAni == motion)
            {
                return;
            }

            if (null == animate.GetClip(motion))
            {
                return;
            }

            playingAni = motion;
            AttackAction(motion);
            ChangeMobMotion(motion);
        }

        // 攻击动作
        public void PlayAttack3Animation()
        {
            if (mobMoveEx.gyMobMove.isDied)
            {
                return;
            }

            // 魔瞳术/神索 禁止攻击
            if (GyUtils.HaveBuff(mob.buffs, 2111004) || GyUtils.HaveBuff(mob.buffs, 2211004))
            {
                return;
            }

            if (mobMoveEx.isFrozen || mobMoveEx.isDazed)
            {
                return;
            }

            string motion = "attack3";

            if (playingAni == motion)
            {
                return;
            }

            if (null == animate.GetClip(motion))
            {
                return;
            }

            playingAni = motion;
            AttackAction(motion);
            ChangeMobMotion(motion);
        }

        // 攻击动作
        public void PlayAttack4Animation()
        {
            if (mobMoveEx.gyMobMove.isDied)
            {
                return;
            }

            // 魔瞳术/神索 禁止攻击
            if (GyUtils.HaveBuff(mob.buffs, 2111004) || GyUtils.HaveBuff(mob.buffs, 2211004))
            {
                return;
            }

            if (mobMoveEx.isFrozen || mobMoveEx.isDazed)
            {
                return;
            }

            string motion = "attack4";

            if (playingAni == motion)
            {
                return;
            }

            if (null == animate.GetClip(motion))
            {
                return;
            }

            playingAni = motion;
            AttackAction(motion);
            ChangeMobMotion(motion);
        }


        // 站立动作
        public void PlayStandAnimation()
        {
            // Copies skip the death check because mobMoveEx is looked up only for non-copies.
            if (false == mobEx.isCopy)
            {
                if (mobMoveEx.gyMobMove.isDied)
                {
                    return;
                }
            }
            string motion = "stand";

            if (playingAni == motion)
            {
                return;
            }

            if (null == animate.GetClip(motion))
            {
                return;
            }

            // 随机替换 "hit1" 时 间隔时间未到直接退出
            if (Time.time - prevChangeHitTime < 0.3f)
            {
                return;
            }

            // Reached only 0.3 s or more after the last hit that set prevChangeHitTime, which
            // PlayHitAnimation sets only for mobs with no move or fly clip. For example, a hit at
            // 5.0 s blocks stand until 5.3 s.
            playingAni = motion;
            animate?.Play(motion);

            ChangeMobMotion(motion);
        }

        // 移动动作
        public void PlayMoveAnimation()
        {
            // Flying mobs are sent to fly, so "move" never plays for them.
            if (isFly)
            {
                PlayFlyAnimation();
                return;
            }
            if (false == mobEx.isCopy)
            {
                if (mobMoveEx.gyMobMove.isDied)
                {
                    return;
                }
            }
            string motion = "move";

            if (playingAni == motion)
            {
                return;
            }

            if (null == animate.GetClip(motion))
            {
                return;
            }

            playingAni = motion;
            animate?.Play(motion);

            ChangeMobMotion(motion);
        }

        /// <summary>
        /// Time.time of the last hit on a mob without move or fly clips. PlayStandAnimation waits
        /// 0.3 s after it.
        /// </summary>
        private float prevChangeHitTime = 0;
        /// <summary>
        /// Last attack number ActAttack used. It counts up from 1 and goes back to 1 when attack{n}
        /// is missing.
        /// </summary>
        private sbyte attackSkillIndex = 0;  // 得施放的技能序号
        // 被击动作
        public void PlayHitAnimation()
        {
            if (false == mobEx.isCopy)
            {
                if (mobMoveEx.gyMobMove.isDied)
                {
                    return;
                }
            }

            string motion = "hit1";

            if (playingAni == motion)  // 已经是被击动作
            {
                return;
            }

            if (null == animate.GetClip(motion))  // 无被击动作
            {
                return;
            }

            // A hit does not interrupt an attack or skill; the hit clip is simply not played.
            if (IsAttacking())  // 正在攻击时给予硬直
            {
                return;
            }

            // Only mobs lacking move and fly clips record the time, so stand cannot replace the
            // hit clip on them for 0.3 s.
            if (false == IsHaveMoveAction())
            {
                prevChangeHitTime = Time.time;
            }

            playingAni = motion;
            animate?.Play(motion);

            ChangeMobMotion(motion);
        }

        // 死亡动作
        public void PlayDieAnimation()
        {
            // Death skips the isDied check the other motions use, and is still sent through
            // ChangeMobMotion.
            string motion = "die1";

            if (playingAni == motion)
            {
                return;
            }

            if (null == animate.GetClip(motion))
            {
                return;
            }

            playingAni = motion;
            animate?.Play(motion);

            ChangeMobMotion(motion);
        }

        // 跳跃动作
        public void PlayJumpAnimation()
        {
            // Jump follows move's rules: flying mobs get fly instead, and copies skip the death
            // check.
            if (isFly)
            {
                PlayFlyAnimation();
                return;
            }
            if (false == mobEx.isCopy)
            {
                if (mobMoveEx.gyMobMove.isDied)
                {
                    return;
                }
            }
            string motion = "jump";

            if (playingAni == motion)
            {
                return;
            }

            if (null == animate.GetClip(motion))
            {
                return;
            }

            playingAni = motion;
            animate?.Play(motion);

            ChangeMobMotion(motion);
        }

        // 播放动作
        public void PlayAnimation(string motion)
        {
            // Attack and skill names go to their own methods, which add the state guards, delayed
            // attacks and sending. Any other name is played here directly, with no state check and
            // no ChangeMobMotion.
            if ("attack1" == motion)  // 随机攻击动作
            {
                PlayAttack1Animation();
                return;
            }
            else if ("attack2" == motion)  // 随机攻击动作
            {
                PlayAttack2Animation();
                return;
            }
            else if ("attack3" == motion)  // 随机攻击动作
            {
                PlayAttack3Animation();
                return;
            }
            else if ("attack4" == motion)  // 随机攻击动作
            {
                PlayAttack4Animation();
                return;
            }
            else if (motion.StartsWith("skill"))  // 随机技能动作
            {
                PlaySkillAnimation(motion);
                return;
            }

            if (playingAni == motion)  // 已经是该动作
            {
                return;
            }

            if (null == animate.GetClip(motion))  // 没有该动作
            {
                return;
            }

            playingAni = motion;
            animate?.Play(motion);
        }
    }
}
