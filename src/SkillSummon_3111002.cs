/*
 * A timed summon belonging to the player with the given uid. Start names it by skill and uid,
 * replacing an earlier one, and starts its animation, a timer that plays die after remainSeconds,
 * and a check repeated every 0.3 s. On the main client only, the check turns nearby living
 * non-boss mobs toward the summon, and Update sends a hit request for a mob in a narrower box at
 * most every two seconds. Other clients only animate it. The summon destroys itself once its owner
 * can no longer be found or its die animation ends.
 */
using System.Collections;
using PeltaRen;
using UnityEngine;

namespace HotFix_Project {
    public class SkillSummon_3111002 : MonoBehaviour {
        public string uid;
        public int skillId;
        public JSONObject summon;
        /// <summary>
        /// Seconds before End plays the die animation; PlayAnimation destroys the object when that
        /// animation runs out of frames.
        /// </summary>
        public float remainSeconds;

        /// <summary>
        /// Time of the last hit request; Start sets it so the first hit waits two seconds.
        /// </summary>
        private float prevTime;
        private RectTransform rt;

        private UnityEngine.UI.Image image;
        private Coroutine startedCoroutine;
        private string motion;
        private int playSerial;

        void Start() {
            this.prevTime = Time.time; // 第一次出现的时候不需要进行攻击
            this.rt = this.transform as RectTransform;
            var summonName = string.Format("summon_{0}_{1}", this.skillId, this.uid);
            var summonObj = this.rt.parent.Find(summonName);
            if (null != summonObj) {
                DestroyImmediate(summonObj.gameObject); // 有旧的立刻销毁，不管新增的逻辑是第几位玩家的。
            }
            this.name = summonName;
            var imageNode = GyUtils.Instance.LoadImageNode(this.gameObject);
            this.image = imageNode.GetComponent<UnityEngine.UI.Image>();
            this.PlayAnimation("summoned", 0);
            this.StartCoroutine(this.End());
            this.StartCoroutine(this.MobMoveCheck());
        }

        IEnumerator End() {
            yield return new WaitForSeconds(remainSeconds);
            this.PlayAnimation("die", 0);
        }

        /// <summary>
        /// Each pass waits 0.3 s and then starts a fresh copy of itself, so checking repeats until
        /// the summon is destroyed.
        /// </summary>
        IEnumerator MobMoveCheck() {
            yield return new WaitForSeconds(0.3f);
            if (null == GyUtils.Instance.FindPlayer(this.uid)) {
                Destroy(this.gameObject);
                yield break;
            }
            if (false == GyUtils.IsMainClient()) {
                this.StartCoroutine(this.MobMoveCheck());
                yield break;
            }
            // Holds at most 6 colliders; overlaps beyond that are ignored in this pass. The box is
            // 150 × 96, centred 48 units above the summon, using layer mask 4096.
            var colliders2 = new Collider2D[6];
            var center = (Vector2)(this.rt.position + new Vector3(0, 48));
            var count = Physics2D.OverlapBoxNonAlloc(center, new Vector2(150, 96), 0f, colliders2, 4096);
            if (0 == count) {
                this.StartCoroutine(this.MobMoveCheck());
                yield break;
            }
            for (var index = 0; index < count; index++) {
                var collider2 = colliders2[index];
                var mobAnimateEvent = collider2.GetComponent<PeltaRen.MobAnimateEvent>();
                if (null == mobAnimateEvent) {
                    continue;
                }
                var mobMove = mobAnimateEvent.mobMove;
                if (null == mobMove) {
                    continue;
                }
                if (mobMove.isDied) { // 已经死亡的生物不会执行攻击，也不用修改朝向
                    continue;
                }
                // The hotFixEx cast is assumed to give a Mob; a null result would throw on the
                // isBoss check.
                Mob mob = mobMove.mob.hotFixEx as Mob;
                if(mob.isBoss)
                {
                    continue;
                }
                var summonAnchoredPosition = this.rt.anchoredPosition;
                var mobAnchoredPosition = mobMove.rectTransform.anchoredPosition;
                var moveHotFixEx = mobMove.hotFixEx as MobMove; // 已有热更的函数载入了，需要使用最终的类热更新的热更新类的名称
                // Turns a mob that is more than 50 units away and facing away from the summon: a
                // mob at x 80 facing right, with the summon at x 0, is turned left; a mob at x 30
                // is left as it is.
                if(moveHotFixEx.IsFacingRight() && mobAnchoredPosition.x - summonAnchoredPosition.x > 50)
                {
                    moveHotFixEx.FaceToLeft();
                }
                else if(false == moveHotFixEx.IsFacingRight() && summonAnchoredPosition.x - mobAnchoredPosition.x > 50)
                {
                    moveHotFixEx.FaceToRight();
                }
            }

            this.StartCoroutine(this.MobMoveCheck());
        }

        void Update()
        {
            if (false == GyUtils.IsMainClient()) { // 主机玩家负责处理怪物攻击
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
            // Hits are spaced at least two seconds apart.
            if (Time.time - this.prevTime < 2) {
                return;
            }
            var colliders = new Collider2D[1]; // 设定最多检测1个生物，因为1个生物还没死亡的话客户端不会发送攻击请求的。
            // This box is 81 wide, narrower than the 150 used for turning mobs, with the same
            // height, offset and layer mask.
            var colliderCount = Physics2D.OverlapBoxNonAlloc(this.rt.position + new Vector3(0, 48), new Vector2(81, 96), 0f, colliders, 4096);
            if (0 == colliderCount) {
                return;
            }
            // If the collider has no MobAnimateEvent, nothing is sent and prevTime is left alone,
            // so the check runs again next frame.
            var mobAnimateEvent = colliders[0].GetComponent<PeltaRen.MobAnimateEvent>();
            if (null != mobAnimateEvent) {
                var mobMove = mobAnimateEvent.mobMove;
                if (null == mobMove) {
                    return;
                }
                if (mobMove.isDied) { // 已经死亡的生物不会执行攻击
                    return;
                }
                var mob = mobMove.mob;
                Mob m = mob.hotFixEx as Mob;
                var writer = new DataOutputStream();
                // Packet order: command, mob uid, mob index, summon owner uid, skill id.
                writer.WriteShort(ChannelCommandConstants.USE_SKILL_SUMMON_3111002_HIT); // 发送攻击召唤兽攻击怪物请求
                writer.WriteUTF(m.uid);
                writer.WriteInt(mob.index);
                writer.WriteUTF(this.uid);
                writer.WriteInt(this.skillId);
                WebSocketChannelClient.Send(writer.ToByteArray());
                // prevTime is updated only after a request is sent.
                this.prevTime = Time.time;
                return;
            }
        }

        /// <summary>
        /// True once the die animation has started.
        /// </summary>
        public bool IsDied() {
            return "die" == this.motion;
        }

        /// <summary>
        /// Works like SkillSummon.PlayAnimation: playSerial drops stale image callbacks, and die
        /// destroys the summon once its frames run out.
        /// </summary>
        public void PlayAnimation(string aniName, int aniIndex = 0)
        {
            if (null == this.image)
            {
                return;
            }
            if (null != this.startedCoroutine)
            {
                PeltaRen.GyUtils.Instance.StopCoroutine(this.startedCoroutine);
            }
            this.motion = aniName;
            int serial = ++this.playSerial;
            var anim = this.summon[aniName];
            if (null == anim)
            {
                return;
            }
            var frame = anim[aniIndex.ToString()];
            if (null == frame)
            {
                if ("summoned" == aniName)
                {
                    this.PlayAnimation(this.summon.HasField("fly") ? "fly" : "stand");
                    return;
                }
                if ("attack1" == aniName)
                {
                    this.PlayAnimation(this.summon.HasField("fly") ? "fly" : "stand");
                    return;
                }
                if ("hit" == aniName)
                {
                    this.PlayAnimation(this.summon.HasField("fly") ? "fly" : "stand");
                    return;
                }
                if ("die" == aniName)
                {
                    Destroy(this.gameObject);
                    return;
                }
                aniIndex = 0;
                frame = anim[aniIndex.ToString()];
            }
            if (frame.IsString)
            {
                frame = GyUtils.GetRealNode(frame);
            }
            var imageRectTransform = this.image.transform as RectTransform;
            var origin = (Vector2)frame["origin"];
            origin.x = -origin.x;
            imageRectTransform.anchoredPosition = origin;
            var delay = 0.1f;
            if (frame.HasField("delay"))
            {
                delay = (float)frame["delay"] / 1000;
            }
            // For skillId 3111002 this gives folder 311.
            var skillIdxPath = this.skillId / 10000;
            GyUtils.Instance.GetImage(string.Format("/Skill/{0:D3}/skill.{1:D7}.summon.{2}.{3}.png", skillIdxPath, skillId, aniName, aniIndex), (sprite) =>
            {
                if (null == this.image)
                {
                    return;
                }
                if (serial != this.playSerial)
                {
                    return;
                }
                this.image.sprite = sprite;
                this.image.SetNativeSize();
                this.startedCoroutine = GyUtils.Instance.StartDelayExecute(() =>
                {
                    // The next call shows frame aniIndex + 1, or loops or switches animation when
                    // that frame is missing.
                    this.PlayAnimation(aniName, ++aniIndex);
                }, delay);
            });
        }

    }
}
