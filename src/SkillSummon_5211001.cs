/*
 * Animates one summoned creature for a player's skill, frame by frame, from the JSON in summon,
 * and reports attack frames to the server when the summon belongs to the local player. Start
 * renames the object to summon_{skillId}_{uid} and removes any sibling that already has that name.
 * It then plays the entry motion and starts two coroutines: End switches to die after
 * remainSeconds, and PlayAttackMotion keeps playing attacks while the owner exists and the summon
 * has not died. PlayAnimation is the only place the motion changes, and its playSerial counter
 * drops image callbacks that belong to a motion already replaced.
 */
using PeltaRen;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class SkillSummon_5211001 : MonoBehaviour
    {
        public string uid;
        public int skillId;
        public sbyte skillLevel;
        /// <summary>
        /// Motions keyed by name, each holding frames keyed by their index as text; a frame stored
        /// as a string is resolved through GyUtils.GetRealNode.
        /// </summary>
        public JSONObject summon;
        /// <summary>
        /// Seconds from Start until the die motion begins.
        /// </summary>
        public float remainSeconds;
        public bool isFacingRight;
        private RectTransform rt;
        private Image image;
        /// <summary>
        /// Delayed call that advances to the next frame; it is stopped whenever a new motion starts
        /// so the old frame chain does not keep running.
        /// </summary>
        private Coroutine startedCoroutine;
        /// <summary>
        /// Current motion name; IsDied compares it with die.
        /// </summary>
        private string motion;
        private float prevTime;
        private CharacterBean characterBean;
        /// <summary>
        /// Incremented on every PlayAnimation call; an image callback whose captured serial differs
        /// belongs to a replaced frame and is ignored.
        /// </summary>
        private int playSerial;

        private void Start()
        {
            prevTime = Time.time;
            rt = transform as RectTransform;
            // DestroyImmediate removes an older summon with the same skill and owner now, so only
            // one object with this name stays under the parent.
            string name = string.Format("summon_{0}_{1}", skillId, uid);
            Transform _transform = rt.parent.Find(name);
            if (null != _transform)
            {
                DestroyImmediate(_transform.gameObject);
            }
            this.name = name;
            GameObject imageNode = GyUtils.Instance.LoadImageNode(gameObject);
            image = imageNode.GetComponent<Image>();
            // PlayAnimation returns at once while image is null, so the image node has to exist
            // before the first motion.
            PlayAnimation("summoned");
            characterBean = GyUtils.Instance.FindPlayerData(uid);
            // Without the owner's data there is no facing or rotation to copy, so the summon is
            // dropped.
            if (null == characterBean)
            {
                Destroy(gameObject);
                return;
            }
            PeltaRen.CharacterLoader characterLoader = characterBean.gameObject.GetComponent<PeltaRen.CharacterLoader>();
            CharacterLoader hotFixEx = characterLoader.hotFixEx as CharacterLoader;
            isFacingRight = hotFixEx.IsFacingRight();
            // The summon takes the same rotation as the owner's action offset.
            rt.eulerAngles = characterLoader.actionOffset.transform.eulerAngles;
            StartCoroutine(End());
            StartCoroutine(PlayAttackMotion());
        }

        IEnumerator End()
        {
            yield return new WaitForSeconds(remainSeconds);
            PlayAnimation("die");
        }

        /// <summary>
        /// Each pass waits 3 s, plays attack1 and, for skill 5220002, attack2 one second later,
        /// then starts a new pass. The chain ends when the owner is gone or the motion is die.
        /// </summary>
        IEnumerator PlayAttackMotion()
        {
            if (null == GyUtils.Instance.FindPlayer(uid))
            {
                Destroy(gameObject);
            }
            else
            {
                yield return new WaitForSeconds(3);
                if (null == GyUtils.Instance.FindPlayer(uid))
                {
                    Destroy(gameObject);
                }
                else
                {
                    if (!IsDied())
                    {
                        PlayAnimation("attack1");
                        if (5220002 == skillId)
                        {
                            yield return new WaitForSeconds(1);
                            // End may switch to die during this wait; stopping here keeps attack2
                            // from replacing it.
                            if (IsDied())
                            {
                                yield break;
                            }
                            PlayAnimation("attack2");
                        }
                        StartCoroutine(PlayAttackMotion());
                    }
                }
            }
        }

        public bool IsDied()
        {
            return "die" == motion;
        }

        /// <summary>
        /// Shows frame aniIndex of motion aniName and, once its sprite has loaded, schedules frame
        /// aniIndex + 1 after that frame's delay.
        /// </summary>
        public void PlayAnimation(string aniName, int aniIndex = 0)
        {
            if (null == image)
            {
                return;
            }
            if (null != startedCoroutine)
            {
                PeltaRen.GyUtils.Instance.StopCoroutine(startedCoroutine);
            }
            motion = aniName;
            // The serial is bumped before any early return, so even a motion without data
            // invalidates callbacks of the previous one.
            int serial = ++playSerial;
            JSONObject aniNode = summon[aniName];
            if (null == aniNode)
            {
                return;
            }
            // Frames are keyed by index as text, so frame 3 is looked up as "3".
            JSONObject realNode = aniNode[aniIndex + ""];
            // Past the last frame, the one-shot motions fall back to fly if the data has it and to
            // stand otherwise, die destroys the summon, and any other motion loops from frame 0.
            if (null == realNode)
            {
                if ("summoned" == aniName)
                {
                    PlayAnimation(summon.HasField("fly") ? "fly" : "stand");
                    return;
                }
                if ("attack1" == aniName)
                {
                    PlayAnimation(summon.HasField("fly") ? "fly" : "stand");
                    return;
                }
                if ("attack2" == aniName)
                {
                    PlayAnimation(summon.HasField("fly") ? "fly" : "stand");
                    return;
                }
                if ("hit" == aniName)
                {
                    PlayAnimation(summon.HasField("fly") ? "fly" : "stand");
                    return;
                }
                if ("die" == aniName)
                {
                    Destroy(gameObject);
                    return;
                }
                aniIndex = 0;
                realNode = aniNode[aniIndex + ""];
            }
            if (realNode.IsString)
            {
                realNode = GyUtils.GetRealNode(realNode);
            }
            RectTransform imgRt = image.transform as RectTransform;
            // The frame's origin with x negated becomes the image position; for example, origin
            // (30, 50) places the image at (-30, 50).
            Vector2 origin = (Vector2)realNode["origin"];
            origin.x = -origin.x;
            imgRt.anchoredPosition = origin;
            // Only the local player's summon reports, and only on frame 4 of attack1 or attack2,
            // so each attack play is sent once.
            if (GyUtils.IsMyPlayer(uid) && 4 == aniIndex)
            {
                if ("attack1" == aniName || "attack2" == aniName)
                {
                    int offset = 0;
                    // For skill 5220002 the second attack carries offset -2; every other case
                    // sends 0.
                    if (5220002 == skillId && "attack2" == aniName)
                    {
                        offset = -2;
                    }
                    DataOutputStream os = new DataOutputStream(8);
                    // 116召唤兽攻击
                    os.WriteShort(ChannelCommandConstants.SHOOT_SKILL_BALL);
                    // 技能ID
                    os.WriteInt(skillId);
                    // 技能等级
                    os.WriteSByte(skillLevel);
                    os.WriteInt(offset);
                    os.WriteLong(GyUtils.GetServerOnOpenTime());
                    WebSocketChannelClient.Send(os.ToByteArray());
                }
            }
            float delay = 0.1f;
            if (realNode.HasField("delay"))
            {
                // delay is stored in milliseconds, so 120 becomes 0.12 s; without it each frame
                // lasts 0.1 s.
                delay = (float)realNode["delay"] / 1000f;
            }
            // The folder is the skill id divided by 10000, padded to three digits. For example,
            // skill 5211001, motion attack1, frame 2 loads
            // /Skill/521/skill.5211001.summon.attack1.2.png.
            int skillPath = skillId / 10000;
            string aniFound = string.Format("/Skill/{0:D3}/skill.{1:D7}.summon.{2}.{3}.png", skillPath, skillId, aniName, aniIndex);
            GyUtils.Instance.GetImage(aniFound, delegate (Sprite sprite)
            {
                if (null == image)
                {
                    // 因为是异步请求，有可能在异步中image被上级delete
                    return;
                }
                // A newer PlayAnimation call has started since this request, so this sprite is
                // stale.
                if (serial != playSerial)
                {
                    return;
                }
                image.sprite = sprite;
                image.SetNativeSize();
                startedCoroutine = GyUtils.Instance.StartDelayExecute(delegate ()
                {
                    // aniIndex is the captured parameter, so ++aniIndex passes the next frame
                    // number.
                    this.PlayAnimation(aniName, ++aniIndex);
                }, delay);
            });
        }
    }
}
