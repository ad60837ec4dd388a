/*
 * Builds and plays a legacy Animation clip for a map object from its frame JSON in aniArr. Start
 * walks aniArr's keys: numbered keys become frames, each adding a ChangeImage event carrying a
 * JSON blob with image path, origin and optional box collider size, plus alpha keys when a0 or a1
 * is given; an "obstacle" key adds a Trap. With a "repeat" count, frames below it form a one-shot
 * clip and RepeatPlay builds a looping clip from the rest, queued after it. ResolveLink follows
 * frames that are path strings pointing at other frames.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class ObjAnimateFrame : MonoBehaviour
    {
        /// <summary>
        /// Frames keyed by number plus setting keys such as repeat, damage and obstacle; must be
        /// set before Start runs.
        /// </summary>
        public JSONObject aniArr;

        /// <summary>
        /// oS, l0, l1 and l2 form each frame's image path /Map/Obj/{oS}/{l0}.{l1}.{l2}.{frame}.png.
        /// </summary>
        public string oS;

        public string l0;

        public string l1;

        public string l2;

        /// <summary>
        /// Must carry an Image; it receives the ObjAnimateEvent, the Animation and, for obstacles,
        /// the Trap.
        /// </summary>
        public GameObject imageContainer;

        private void Start()
        {
            // Runs before the null check, so the image stops blocking raycasts even when aniArr is
            // missing.
            imageContainer.GetComponent<Image>().raycastTarget = false;

            if (null == aniArr)
            {
                Debug.LogError($"ObjAnimateFrame: null == aniArr, {oS}_{l0}_{l1}_{l2}");
                return;
            }

            var imageContainerEvent = imageContainer.AddComponent<PeltaRen.ObjAnimateEvent>();
            var animation = imageContainer.AddComponent<Animation>();
            // Starts as Once; switched to Loop below when it holds more than one frame and there
            // is no repeat clip.
            var clip = new AnimationClip { name = "clip", legacy = true, wrapMode = WrapMode.Once };
            var isRepeat = aniArr.HasField("repeat");

            var uiAnimationCurve = new AnimationCurve();
            // Number of frames added to this clip.
            byte count = 0;
            // Start time in seconds of the next frame, advanced by each frame's delay.
            var delay = 0f;
            foreach (string key in aniArr.keys)
            {
                var arrIndex = key;
                // Setting keys are not frames.
                if ("seat" == arrIndex) continue;
                if ("blend" == arrIndex) continue;
                if ("damage" == arrIndex) continue;
                if ("width" == arrIndex) continue;
                if ("height" == arrIndex) continue;
                if ("obstacle" == arrIndex)
                {
                    // Damage is 10 when aniArr has no damage value.
                    var trapDamage = 10;
                    if (aniArr.HasField("damage"))
                    {
                        trapDamage = (int)aniArr["damage"];
                    }

                    // Only one Trap is added; moveType and moveW are read from frame 0.
                    var trap = imageContainer.GetComponent<Trap>();
                    if (null == trap)
                    {
                        trap = imageContainer.AddComponent<Trap>();
                        trap.damage = trapDamage;
                        if (aniArr.HasField("0"))
                        {
                            var obstacle = aniArr["0"];
                            if (obstacle.HasField("moveType"))
                            {
                                trap.moveType = (int)obstacle["moveType"];
                            }

                            if (obstacle.HasField("moveW"))
                            {
                                trap.moveW = (float)obstacle["moveW"];
                            }
                        }
                    }

                    continue;
                }

                // Other non-numeric keys are skipped, and logged only when there is no repeat
                // count.
                if (!int.TryParse(arrIndex, out var aniIndex))
                {
                    if (!isRepeat)
                    {
                        Debug.Log(string.Format("未处理的objLink: {0}\n{1}\n{2}", arrIndex, aniArr, this), gameObject);
                    }
                    continue;
                }

                // Frames at or past the repeat count belong to the clip RepeatPlay builds.
                if (isRepeat && aniIndex >= (int)aniArr["repeat"]) continue;

                count++;

                // A copy, so a link into another l2 changes only this frame's image path.
                var l2 = this.l2;
                var node = ResolveLink(aniArr[arrIndex], ref arrIndex, ref l2);

                var origin = (Vector2)node["origin"];
                // The x of the origin is negated before it is used as the image offset.
                origin.x = -origin.x;

                var item = new AnimateFrame();
                // Uses the name of the frame the link resolved to, not the key it was listed
                // under.
                item.aniIndex = int.Parse(arrIndex);
                item.origin = origin;
                // Alpha on a 0-255 scale is divided down to 0-1; a lone a0 fades to full (a0 128
                // gives 0.5 to 1) and a lone a1 fades in from 0 (a1 255 gives 0 to 1).
                if (node.HasField("a0") && node.HasField("a1"))
                {
                    item.a0 = (float)node["a0"];
                    item.a1 = (float)node["a1"];

                    item.a0 /= 255;
                    item.a1 /= 255;
                }
                else if (node.HasField("a0"))
                {
                    item.a0 = (float)node["a0"];
                    item.a1 = 255f;

                    item.a0 /= 255;
                    item.a1 /= 255;
                }
                else if (node.HasField("a1"))
                {
                    item.a1 = (float)node["a1"];
                    item.a0 = 0;

                    item.a0 /= 255;
                    item.a1 /= 255;
                }

                // Delay is in milliseconds with a default of 100; the division gives seconds, so
                // 100 becomes 0.1.
                var itemDelay = 100f;
                if (node.HasField("delay"))
                {
                    itemDelay = (float)node["delay"];
                }
                itemDelay /= 1000;

                // a0 stays -1 when neither alpha field exists, so no keys are added then; the
                // curve is shared, so each frame adds two keys and SetCurve is applied again with
                // the grown curve.
                if (item.a0 >= 0)
                {
                    uiAnimationCurve.AddKey(delay, item.a0);
                    uiAnimationCurve.AddKey(delay + itemDelay, item.a1);
                    clip.SetCurve("", typeof(Image), "m_Color.a", uiAnimationCurve);
                }

                var imagePath = "/Map/Obj/" + oS + "/" + l0 + "." + l1 + "." + l2 + "." + arrIndex + ".png";

                var data = JSONObject.Create();
                data.AddField("imagePath", imagePath);
                data.AddField("originX", item.origin.x);
                data.AddField("originY", item.origin.y);

                var lt = node["lt"];
                var rb = node["rb"];
                // Collider size is rb minus lt; lt (-20,-40) and rb (20,0) give 40 by 40.
                var isBoxCollider = null != lt && null != rb;
                data.AddField("isBoxCollider", isBoxCollider);
                if (isBoxCollider)
                {
                    var boxColliderLT = (Vector2)lt;
                    var boxCollider = (Vector2)rb - boxColliderLT;
                    data.AddField("boxColliderX", boxCollider.x);
                    data.AddField("boxColliderY", boxCollider.y);
                }
                var dataBlob = data.ToString();
                var animationEvent = new AnimationEvent();
                // The image changes at the frame's start time, and intParameter carries the frame
                // number.
                animationEvent.time = delay;
                animationEvent.functionName = "ChangeImage";
                animationEvent.stringParameter = dataBlob;
                animationEvent.intParameter = item.aniIndex;
                clip.AddEvent(animationEvent);

                delay += itemDelay;
            }

            // Marks the clip's end, after the last frame's delay.
            var noActionAnimationEvent = new AnimationEvent();
            noActionAnimationEvent.time = delay;
            noActionAnimationEvent.functionName = "NoAction";
            clip.AddEvent(noActionAnimationEvent);

            // With a single frame or a repeat count the clip stays Once.
            if (count > 1 && !isRepeat)
            {
                clip.wrapMode = WrapMode.Loop;
            }

            animation.AddClip(clip, clip.name);
            // PlayQueued waits for what is already playing, which lets RepeatPlay's clip follow
            // this one.
            animation.PlayQueued(clip.name);

            if (isRepeat)
            {
                RepeatPlay(animation);
            }
        }

        /// <summary>
        /// Builds the looping tail for objects with a repeat count: the same frame handling as
        /// Start but only for frames at or past the count, with no box collider data, queued to
        /// play after the first clip.
        /// </summary>
        private void RepeatPlay(Animation animation)
        {
            var clip = new AnimationClip { name = "repeat", legacy = true, wrapMode = WrapMode.Loop };
            var curve = new AnimationCurve();
            byte count = 0;
            var delay = 0f;
            aniArr.keys.ForEach(delegate (string arrIndex)
            {
                if ("seat" == arrIndex) return;
                if ("blend" == arrIndex) return;
                if ("damage" == arrIndex) return;
                if ("width" == arrIndex) return;
                if ("height" == arrIndex) return;
                if ("obstacle" == arrIndex)
                {
                    // Here a Trap is added only when aniArr has a damage value and Start has not
                    // already added one.
                    if (!aniArr.HasField("damage")) return;
                    var trapDamage = (int)aniArr["damage"];

                    var trap = imageContainer.GetComponent<Trap>();
                    if (null != trap) return;
                    trap = imageContainer.AddComponent<Trap>();
                    trap.damage = trapDamage;
                    if (aniArr.HasField("0"))
                    {
                        var obstacle = aniArr["0"];
                        if (obstacle.HasField("moveType"))
                        {
                            trap.moveType = (int)obstacle["moveType"];
                        }

                        if (obstacle.HasField("moveW"))
                        {
                            trap.moveW = (float)obstacle["moveW"];
                        }
                    }

                    return;
                }
                if (!int.TryParse(arrIndex, out var aniIndex)) return;
                // The complement of Start's filter: only frames at or past the repeat count.
                if (aniIndex < (int)aniArr["repeat"]) return;

                count++;
                var l2 = this.l2;
                var node = ResolveLink(aniArr[arrIndex], ref arrIndex, ref l2);

                var origin = (Vector2)node["origin"];
                origin.x = -origin.x;

                var item = new AnimateFrame();
                // Unlike Start, the listed key's number is kept even when the frame is a link.
                item.aniIndex = aniIndex;
                item.origin = origin;

                if (node.HasField("a0") && node.HasField("a1"))
                {
                    item.a0 = (float)node["a0"];
                    item.a1 = (float)node["a1"];

                    item.a0 /= 255;
                    item.a1 /= 255;
                }
                else if (node.HasField("a0"))
                {
                    // A lone a0 fades to 255 minus itself, so a0 255 gives 1 to 0; a lone a1
                    // mirrors this.
                    item.a0 = (float)node["a0"];
                    item.a1 = 255 - item.a0;

                    item.a0 /= 255;
                    item.a1 /= 255;
                }
                else if (node.HasField("a1"))
                {
                    item.a1 = (float)node["a1"];
                    item.a0 = 255 - item.a1;

                    item.a0 /= 255;
                    item.a1 /= 255;
                }

                var itemDelay = 100f;
                if (node.HasField("delay"))
                {
                    itemDelay = (float)node["delay"];
                }
                itemDelay /= 1000;

                if (item.a0 >= 0)
                {
                    curve.AddKey(delay, item.a0);
                    curve.AddKey(delay + itemDelay, item.a1);
                    clip.SetCurve("", typeof(Image), "m_Color.a", curve);
                }

                var imagePath = "/Map/Obj/" + oS + "/" + l0 + "." + l1 + "." + l2 + "." + arrIndex + ".png";

                var data = JSONObject.Create();
                data.AddField("imagePath", imagePath);
                data.AddField("originX", item.origin.x);
                data.AddField("originY", item.origin.y);
                var dataBlob = data.ToString();
                var animationEvent = new AnimationEvent();
                animationEvent.time = delay;
                animationEvent.functionName = "ChangeImage";
                animationEvent.stringParameter = dataBlob;
                animationEvent.intParameter = item.aniIndex;
                clip.AddEvent(animationEvent);

                delay += itemDelay;
            });

            if (count > 1)
            {
                clip.wrapMode = WrapMode.Loop;
            }

            var noActionAnimationEvent = new AnimationEvent();
            noActionAnimationEvent.time = delay;
            noActionAnimationEvent.functionName = "NoAction";
            clip.AddEvent(noActionAnimationEvent);
            
            animation.AddClip(clip, clip.name);
            animation.PlayQueued(clip.name);
        }

        /// <summary>链接帧("../x/0" 之类)解析到它指向的节点: arrIndex 为该帧名, 链接经过别的 l2 时 l2 随之改变</summary>
        private static JSONObject ResolveLink(JSONObject node, ref string arrIndex, ref string l2)
        {
            // A string node is a slash path relative to the frame's container, and resolving
            // repeats while the target is itself a link. For "../5/0" from a frame under l2 "3":
            // start at the container, ".." goes one level higher, "5" picks that entry and sets l2
            // to "5", "0" picks the frame and becomes arrIndex.
            while (node.IsString)
            {
                var linkPath = (string)node;
                node = node.ParentNode;
                arrIndex = null;
                var arr = linkPath.Split('/');
                for (int j = 0, len = arr.Length; j < len; ++j)
                {
                    var str = arr[j];
                    if (".." == str)
                    {
                        node = node.ParentNode;
                        continue;
                    }

                    // The l2 swap applies only to paths of three or more segments that start with
                    // "..", at the segment right after it.
                    if(len >= 3 && ".." == arr[0] && 1 == j)
                    {
                        l2 = str;
                    }

                    if (j == len - 1)
                    {
                        arrIndex = str;
                    }

                    node = node[str];
                }
            }

            return node;
        }

        /// <summary>
        /// a0 and a1 start at -1 to mean no alpha was given.
        /// </summary>
        class AnimateFrame
        {
            public int aniIndex;
            public Vector2 origin;
            public float a0 = -1f;
            public float a1 = -1f;
        }
    }

    class ObjSingleAnimateFrameData
    {
        public string imagePath;
        public Vector2 origin;
        public bool isBoxCollider;
        public Vector2 boxColliderSize;
    }
}
