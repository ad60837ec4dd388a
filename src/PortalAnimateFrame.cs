/*
 * Builds a portal's frame animation from the frame entries in aniArr when the component starts. It
 * creates an image child under this object and attaches a PortalAnimateEvent receiver and a legacy
 * Animation to it. It then adds one ChangeImage event per numeric frame key, each placed at the
 * running sum of the earlier frames' delays. A closing NoAction event marks the end of the clip.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    /// <summary>
    /// 传送点动画: 由 /Map/MapHelper.img.xml portal/game/pv 的帧生成循环动画, 帧事件交给 PortalAnimateEvent
    /// </summary>
    class PortalAnimateFrame : MonoBehaviour
    {
        public JSONObject aniArr;

        void Start()
        {
            // Without frame data the portal gets no image child and no animation.
            if (null == aniArr)
            {
                Debug.LogError("PortalAnimateFrame: null == aniArr");
                return;
            }

            GameObject imageContainer = GyUtils.Instance.LoadImageNode(gameObject);
            imageContainer.GetComponent<Image>().raycastTarget = false;
            imageContainer.AddComponent<PeltaRen.PortalAnimateEvent>();
            Animation animation = imageContainer.AddComponent<Animation>();
            AnimationClip clip = new AnimationClip { name = "pv", legacy = true, wrapMode = WrapMode.Once };

            // count decides below whether the clip loops, and delay holds the start time in
            // seconds of the next frame.
            byte count = 0;
            float delay = 0f;
            foreach (string key in aniArr.keys)
            {
                // Keys that are not integers are skipped and take up no time; frames are timed in
                // key order, not sorted by index.
                if (!int.TryParse(key, out int aniIndex))
                {
                    continue;
                }
                count++;

                JSONObject node = aniArr[key];
                Vector2 origin = (Vector2)node["origin"];
                // Negates the x of the frame's origin before it is passed to the event.
                origin.x = -origin.x;

                JSONObject data = JSONObject.Create();
                data.AddField("nodeName", "pv." + key);
                data.AddField("imagePath", "/Map/MapHelper/portal.game.pv." + key + ".png");
                data.AddField("originX", origin.x);
                data.AddField("originY", origin.y);

                AnimationEvent animationEvent = new AnimationEvent();
                animationEvent.time = delay;
                animationEvent.functionName = "ChangeImage";
                // The receiver gets the frame's node name, image path and origin as one JSON
                // string, with the frame index as the int.
                animationEvent.stringParameter = data.ToString();
                animationEvent.intParameter = aniIndex;
                clip.AddEvent(animationEvent);

                // Delay is in milliseconds and defaults to 100; frames with delays 100, absent and
                // 150 start at 0, 0.1 and 0.2 seconds, and the clip ends at 0.35.
                float itemDelay = 100f;
                if (node.HasField("delay"))
                {
                    itemDelay = (float)node["delay"];
                }
                delay += itemDelay / 1000;
            }

            // Sits at the total duration, so the last frame keeps its full delay before the clip
            // ends or wraps.
            AnimationEvent noActionAnimationEvent = new AnimationEvent();
            noActionAnimationEvent.time = delay;
            noActionAnimationEvent.functionName = "NoAction";
            clip.AddEvent(noActionAnimationEvent);

            // A single frame keeps WrapMode.Once, so a static image plays once instead of
            // repeating.
            if (count > 1)
            {
                clip.wrapMode = WrapMode.Loop;
            }

            animation.AddClip(clip, clip.name);
            animation.PlayQueued(clip.name);
        }
    }
}
