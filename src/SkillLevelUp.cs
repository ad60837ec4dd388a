/*
 * Sends a skill level-up request for its skillItem when the attached button is pressed, at most
 * once every half second.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project {
    public class SkillLevelUp : MonoBehaviour {
        public PeltaRen.SkillItem skillItem;

        private float nextClickTime;
        private float timeInterval;

        void Start() {
            timeInterval = 0.5f;
            var bt = this.GetComponent<ButtonEffect>();
            // += keeps any press actions already on the ButtonEffect.
            bt.PointerDownAction += this.PointerDownAction;
        }

        void PointerDownAction(PointerEventData eventData) {
            // Throttle: a press at 10.0 s sets nextClickTime to 10.5 s, so a press at 10.3 s is
            // ignored.
            if (Time.time < this.nextClickTime) {
                return;
            }
            this.nextClickTime = Time.time + this.timeInterval;
            var writer = new DataOutputStream();
            writer.WriteShort(ChannelCommandConstants.SKILL_LEVEL_UP);
            writer.WriteInt(this.skillItem.skillId);
            writer.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(writer.ToByteArray());
        }
    }
}
