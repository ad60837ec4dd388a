/*
 * Drives a summoned creature beside a character. Start replaces any earlier summon of the same
 * skill under the same parent and starts the "summoned" animation. PlayAnimation shows one frame
 * image at a time and schedules the next frame after a delay; playSerial and startedCoroutine make
 * a newly started animation cancel the old one. Update mirrors the summon to its owner's facing.
 * On the client whose selected character owns it, and when the summon data has an attack1 entry,
 * Update sends a skill-ball request every three seconds, except while the summoned, attack1 or die
 * motion is playing.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using PeltaRen;
using UnityEngine;

namespace HotFix_Project {
    public class SkillSummon : MonoBehaviour {
        public CharacterBean characterBean;
        public int skillId;
        public sbyte skillLevel;
        public JSONObject summon;

        /// <summary>
        /// Time of the last skill-ball request; Start sets it so the first request comes three
        /// seconds after the summon appears.
        /// </summary>
        private float prevTime;
        private RectTransform rt;

        private bool isMyPlayer;
        private bool isCanAttack;
        private PeltaRen.CharacterLoader characterLoader;

        private UnityEngine.UI.Image image;
        private Coroutine startedCoroutine;
        private string motion;
        /// <summary>
        /// Increased on every PlayAnimation call; image callbacks from an older call compare
        /// against it and are ignored.
        /// </summary>
        private int playSerial;

        void Start() {
            this.prevTime = Time.time; // 第一次出现的时候不需要进行攻击
            this.rt = this.transform as RectTransform;
            this.isCanAttack = this.summon.HasField("attack1");
            var summonName = string.Format("summon_{0}", this.skillId);
            var summonObj = this.rt.parent.Find(summonName);
            if (null != summonObj) {
                DestroyImmediate(summonObj.gameObject); // 有旧的立刻销毁，不管新增的逻辑是第几位玩家的。
            }
            this.name = summonName;
            // Only the owner's client sends attack requests; other clients just show the summon.
            this.isMyPlayer = (ObscuredString)GlobalCache.SelectedCharacterUid == this.characterBean.uid;
            this.characterLoader = this.characterBean.GetComponent<PeltaRen.CharacterLoader>();
            var imageNode = GyUtils.Instance.LoadImageNode(this.gameObject);
            this.image = imageNode.GetComponent<UnityEngine.UI.Image>();
            this.PlayAnimation("summoned", 0);
        }

        void Update() {
            var isFacingRight = this.characterLoader.IsFacingRight();
            // Facing right rotates the summon 180° around y and puts it at x −80; facing left puts
            // it at +80, so it stays on the side opposite the owner's facing.
            this.rt.localEulerAngles = new Vector3(0, isFacingRight ? 180 : 0, 0);
            this.rt.anchoredPosition = new Vector2(isFacingRight ? -80 : 80, 0);
            if (!this.isMyPlayer) {
                return;
            }
            if (!this.isCanAttack) {
                return;
            }
            if ("summoned" == this.motion) { // 召唤动画不需要检测攻击
                return;
            }
            if ("attack1" == this.motion) { // 正在执行攻击动画时不需要检测攻击
                return;
            }
            if ("die" == this.motion) { // 召唤兽死亡时不需要检测攻击
                return;
            }
            // With prevTime at 10 s, nothing is sent until Time.time reaches 13 s.
            if (Time.time - this.prevTime < 3) {
                return;
            }
            this.prevTime = Time.time;
            // Always sends action 0.
            var skillAction = 0;
            var writer = new DataOutputStream(8);
            writer.WriteShort(ChannelCommandConstants.SHOOT_SKILL_BALL);
            writer.WriteInt(this.skillId);
            writer.WriteSByte(this.skillLevel);
            writer.WriteInt(skillAction);
            writer.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(writer.ToByteArray());
        }

        /// <summary>
        /// Shows frame aniIndex of the named animation from the summon data, then schedules the
        /// next frame.
        /// </summary>
        public void PlayAnimation(string aniName, int aniIndex = 0) {
            if (null == this.image) {
                return;
            }
            if (null != this.startedCoroutine) {
                PeltaRen.GyUtils.Instance.StopCoroutine(this.startedCoroutine);
            }
            this.motion = aniName;
            int serial = ++this.playSerial;
            var anim = this.summon[aniName];
            // If the animation is missing, motion is still updated to aniName, but no frame is
            // shown and nothing is scheduled.
            if (null == anim) {
                return;
            }
            var frame = anim[aniIndex.ToString()];
            // Past the last frame: summoned, attack1 and hit return to fly (if present) or stand,
            // die destroys the summon, and other animations loop back to frame 0.
            if (null == frame) {
                if ("summoned" == aniName) {
                    this.PlayAnimation(this.summon.HasField("fly") ? "fly" : "stand");
                    return;
                }
                if ("attack1" == aniName) {
                    this.PlayAnimation(this.summon.HasField("fly") ? "fly" : "stand");
                    return;
                }
                if ("hit" == aniName) {
                    this.PlayAnimation(this.summon.HasField("fly") ? "fly" : "stand");
                    return;
                }
                if ("die" == aniName) {
                    Destroy(this.gameObject);
                    return;
                }
                aniIndex = 0;
                frame = anim[aniIndex.ToString()];
            }
            if (frame.IsString) {
                // A string frame is resolved through GyUtils.GetRealNode before origin and delay
                // are read.
                frame = GyUtils.GetRealNode(frame);
            }
            var imageRectTransform = this.image.transform as RectTransform;
            var origin = (Vector2)frame["origin"];
            // The frame origin is applied with its x sign flipped.
            origin.x = -origin.x;
            imageRectTransform.anchoredPosition = origin;
            var delay = 0.1f;
            if (frame.HasField("delay")) {
                // delay is in milliseconds, e.g. 120 gives 0.12 s; without it, frames last 0.1 s.
                delay = (float)frame["delay"] / 1000;
            }
            // For skillId 3111002, stand frame 0: 3111002 / 10000 = 311, so the path is
            // "/Skill/311/skill.3111002.summon.stand.0.png".
            var skillIdxPath = this.skillId / 10000;
            GyUtils.Instance.GetImage(string.Format("/Skill/{0:D3}/skill.{1:D7}.summon.{2}.{3}.png", skillIdxPath, skillId, aniName, aniIndex), (sprite) => {
                if (null == this.image) {
                    return;
                }
                // A newer PlayAnimation call has started since this load, so this frame is stale.
                if (serial != this.playSerial) {
                    return;
                }
                this.image.sprite = sprite;
                this.image.SetNativeSize();
                this.startedCoroutine = GyUtils.Instance.StartDelayExecute(() => {
                    // ++aniIndex passes the next frame index to the following call.
                    this.PlayAnimation(aniName, ++aniIndex);
                }, delay);
            });
        }
    }
}
