/*
 * Runs one mob skill projectile. Start reads the skill's motion data from the mob's .img.xml JSON,
 * places the projectile at the mob's position plus the range offset, turns it to match the mob's
 * facing, and, if the data has a ball entry, plays its frames in a loop. Update moves the
 * projectile at a speed that covers the range in 0.5 seconds and destroys it once it has gone past
 * the range. Each frame it also looks for a living character nearby. On the main client a hit
 * sends two messages before the projectile is destroyed; other clients just destroy it.
 */
using PeltaRen;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    /// <summary>
    /// 怪物技能碰撞检测，无法攻击到角色将自动删除游戏对象
    /// </summary>
    class MobSkillCollisionCheck : MonoBehaviour
    {
        /// <summary>
        /// Mob that cast the skill; if it is null at Start or when the JSON arrives, the projectile
        /// destroys itself. Its link, when above zero, replaces its id for every data lookup.
        /// </summary>
        public PeltaRen.Mob mob;
        /// <summary>
        /// Used only to name the object, e.g. 7 gives Shoot_Skill_7.
        /// </summary>
        public int shootSkillCollisionCheckId;
        /// <summary>
        /// Key of the skill's entry in the mob JSON; it also forms the ball sprite path and goes
        /// into both network messages.
        /// </summary>
        public string motion;
        RectTransform rt;

        /// <summary>
        /// Per-frame step; Update overwrites it every frame from distanceEachSecond and
        /// Time.deltaTime.
        /// </summary>
        float distanceEachFrame;
        float distanceEachSecond;
        /// <summary>
        /// Distance travelled so far; Update compares it with range.
        /// </summary>
        float movedDistanceX;
        float range;

        /// <summary>
        /// Reused buffer for OverlapCircleNonAlloc, so at most 20 colliders are seen per check.
        /// </summary>
        Collider2D[] hits;

        private bool isFacingRight;

        void Start()
        {
            rt = transform as RectTransform;
            rt.name = $"Shoot_Skill_{shootSkillCollisionCheckId}";
            hits = new Collider2D[20];

            if (null == mob)
            {
                Destroy(rt.gameObject);
                return;
            }

            Vector2 mobPos = (mob.transform as RectTransform).anchoredPosition;
            HotFix_Project.MobMove mobMove = mob.GetComponent<PeltaRen.MobMove>().hotFixEx as HotFix_Project.MobMove;
            isFacingRight = mobMove.IsFacingRight();
            // Turning 180 degrees about y when facing right makes Update's local -x step move the
            // projectile in world +x, the facing direction.
            rt.localEulerAngles = new Vector3(0, isFacingRight ? 180 : 0);

            // The data file is named by the linked id when link > 0, zero padded to seven digits,
            // e.g. 100100 gives /Mob/0100100.img.xml. Until this callback runs, range and
            // distanceEachSecond stay 0, so Update neither moves nor expires the projectile, but
            // it still checks for hits.
            GyUtils.Instance.GetJSON($"/Mob/{(mob.link > 0 ? mob.link : mob.id):D7}.img.xml", (JSONObject root) =>
            {
                // The projectile may have been destroyed while the JSON was loading.
                if (null == rt)
                {
                    return;
                }

                if (null == mob)
                {
                    Destroy(rt.gameObject);
                    return;
                }
                JSONObject info = root[motion]["info"];
                JSONObject range = info["range"];
                JSONObject ball = info["ball"];
                Vector2 sp = (Vector2)range["sp"];
                this.range = (float)range["r"];
                // Both speeds cover range in 0.5 seconds; the per-frame form assumes 50 frames per
                // second. For r = 300, distanceEachSecond is 600.
                distanceEachFrame = this.range / 0.5f / 50;
                distanceEachSecond = this.range / 0.5f;
                // The sp offset is mirrored on x when facing right and subtracted on y, relative
                // to the mob's anchored position captured at Start.
                rt.anchoredPosition = mobPos + new Vector2(isFacingRight ? -sp.x : sp.x, -sp.y);
                // Without a ball entry the projectile still flies and can hit, but it shows no
                // image.
                if (null == ball)
                {
                    return;
                }
                RectTransform imageNode = GyUtils.Instance.LoadImageNode(rt.gameObject).transform as RectTransform;
                PlaySkillBallAnimate(imageNode,
                    ball, mob.link > 0 ? mob.link : mob.id, motion);
            }, true);
        }

        /// <summary>
        /// Shows one ball frame, then schedules the next after that frame's delay, so the frames
        /// loop until imageNode is destroyed.
        /// </summary>
        void PlaySkillBallAnimate(RectTransform imageNode, JSONObject ball, int mobId, string motion, int frameIndex = 0)
        {
            if (null == imageNode)
            {
                return;
            }

            JSONObject root = ball[frameIndex.ToString()];
            // Past the last numbered frame, wraps to the first entry so the animation repeats.
            if (null == root)
            {
                frameIndex = 0;
                root = ball[frameIndex];
            }
            Vector2 origin = (Vector2)root["origin"];
            JSONObject delayJSONObject = root["delay"];
            float delay = 0.1f;
            // Delay is in milliseconds; 120 becomes 0.12 s, and a missing value gives 0.1 s.
            if (null != delayJSONObject)
            {
                delay = (float)root["delay"];
                delay /= 1000;
            }

            float a0 = 1f;
            float a1 = 1f;
            JSONObject a0JSONObject = root["a0"];
            JSONObject a1JSONObject = root["a1"];
            // Alpha values run from 0 to 255; 128 gives about 0.502, and missing values stay fully
            // opaque.
            if (null != a0JSONObject)
            {
                a0 = (float)a0JSONObject;
                a0 /= 255f;
            }
            if (null != a1JSONObject)
            {
                a1 = (float)a1JSONObject;
                a1 /= 255f;
            }

            string path = $"/Mob/{mobId:D7}/{motion}.info.ball.{frameIndex}.png";
            MapLoader.Instance.AnimationSpriteAtlas.GetImage(path, new Action<Sprite>(sprite =>
            {
                if (null == imageNode)
                {
                    return;
                }
                Image image = imageNode.GetComponent<Image>();
                image.sprite = sprite;
                image.SetNativeSize();

                // Frame origin with x negated and y kept.
                imageNode.anchoredPosition = origin * new Vector2(-1, 1);
                // Fades alpha from a0 to a1 over the frame's delay only when they differ; the fade
                // stops once the image is destroyed or its parent is scaled to zero.
                if (a0 != a1)
                {
                    GyUtils.Instance.Transition(time =>
                    {
                        if (null == imageNode)
                        {
                            return;
                        }
                        if (Vector3.zero == imageNode.parent.localScale)
                        {
                            return;
                        }
                        Color color = image.color;
                        color.a = Mathf.Lerp(a0, a1, time);
                        image.color = color;
                    }, delay, null);
                }                

                /// 更新延时技能图标动画下一帧
                GyUtils.Instance.StartDelayExecute(() =>
                {
                    // The pre-increment passes the next frame index; a missing key sends the next
                    // call back to the first entry.
                    PlaySkillBallAnimate(imageNode, ball, mobId, motion, ++frameIndex);
                }, delay);
            }));
        }

        void Update()
        {
            // With r = 300 and deltaTime 0.02, each frame moves 12 units; after 26 frames
            // movedDistanceX is 312, and the next Update destroys the projectile.
            if (movedDistanceX > range)
            {
                DestroyImmediate(rt.gameObject);
                return;
            }

            distanceEachFrame = distanceEachSecond * Time.deltaTime;
            // Translate works in local space, so the rotation set in Start chooses the world
            // direction.
            transform.Translate(-distanceEachFrame, 0, 0);
            movedDistanceX += distanceEachFrame;

            Vector3 rtPos = rt.position;

            // 碰撞检测
            int count = Physics2D.OverlapCircleNonAlloc(rtPos, 20, hits, 1 << 18);
            // Only layer 18 is tested, within radius 20 of the world position; the first
            // qualifying character ends the loop, so each projectile hits at most one.
            for (int i = 0; i < count; i++)
            {
                CharacterBean character = hits[i].GetComponentInParent<CharacterBean>();
                // A hit needs a living character, a false IsGmAndVisibleFlagFalse, and a position
                // for which IsSkillInRect_4221006 is false.
                if (null != character &&
                    character.characterStatsBean.hp > 0 &&
        !GyUtils.IsGmAndVisibleFlagFalse() &&
        !GyUtils.IsSkillInRect_4221006((character.transform as RectTransform).anchoredPosition))
                {
                    // Only the main client reports the hit; other clients remove their copy
                    // without sending anything.
                    if (!GyUtils.IsMainClient())
                    {
                        DestroyImmediate(rt.gameObject);
                        return;
                    }

                    // Field order must match what the receiver reads: command, data id, motion,
                    // position truncated to int, facing, server time.
                    DataOutputStream dataOutputStream = new DataOutputStream();
                    dataOutputStream.WriteShort(ChannelCommandConstants.PLAY_MOB_SKILL_HIT_ANIMATION);
                    dataOutputStream.WriteInt(mob.link > 0 ? mob.link : mob.id);
                    dataOutputStream.WriteUTF(motion);
                    dataOutputStream.WriteInt((int)rtPos.x);
                    dataOutputStream.WriteInt((int)rtPos.y);
                    dataOutputStream.WriteBool(isFacingRight);
                    dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                    WebSocketChannelClient.Send(dataOutputStream.ToByteArray());

                    // The second message carries the hit character's uid, the mob's uid and index,
                    // the motion and the server time.
                    string uid = (mob.hotFixEx as Mob).uid;
                    DataOutputStream dataOutputStream1 = new DataOutputStream();
                    dataOutputStream1.WriteShort(ChannelCommandConstants.PLAYER_ATTACKED_BY_MOB_SKILL);
                    dataOutputStream1.WriteUTF(character.uid);
                    dataOutputStream1.WriteUTF(uid);
                    dataOutputStream1.WriteInt(mob.index);
                    dataOutputStream1.WriteUTF(motion);
                    dataOutputStream1.WriteLong(GyUtils.GetServerOnOpenTime());
                    WebSocketChannelClient.Send(dataOutputStream1.ToByteArray());

                    // DestroyImmediate and return, so nothing touches the destroyed object for the
                    // rest of the frame.
                    DestroyImmediate(rt.gameObject);
                    return;
                }
            }
        }
    }
}
