/*
 * Places a map reactor and plays its frame animations from reactor JSON loaded by a 7-digit id.
 * Start positions and optionally mirrors it, then LoadNormal follows any info/link to another id
 * and plays the current state's frames as a chain of delayed callbacks, each scheduling the next.
 * PlayHitReactorAnimation switches state, plays the old state's hit frames and then returns to the
 * normal frames. The state field gates every callback, so a chain started for an earlier state
 * stops once state changes.
 */
using PeltaRen;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class Reactor : MonoBehaviour
    {
        public int index;
        public int id;
        public string reactorName;
        public int x;
        public int y;
        public bool flip;
        /// <summary>
        /// Current state, also the top-level JSON key of the frames being shown.
        /// </summary>
        public sbyte state;

        private RectTransform imageTransform;
        private Image image;
        private RectTransform rt;
        private BoxCollider2D imageCollider;
        /// <summary>
        /// Keeps the id set before any link is followed, since LoadNormal overwrites id.
        /// </summary>
        private int originId;
        public string hitByCharacterUid;
        /// <summary>
        /// Pending delayed call of the normal animation, stopped before each new frame so only one
        /// chain runs.
        /// </summary>
        private Coroutine playNormalAnimationCoroutine;

        private void Awake()
        {
            rt = transform as RectTransform;

            // The sprite lives on a pooled child node with a collider on the REACTOR layer.
            var imageNode = GyUtils.Instance.LoadImageNodeFromPool(rt);
            imageCollider = imageNode.AddComponent<BoxCollider2D>();
            imageNode.layer = (int)EmLayerMask.REACTOR;
            imageTransform = imageNode.transform as RectTransform;
            image = imageNode.GetComponent<Image>();
        }

        private void Start()
        {
            rt.name = index.ToString();
            rt.anchoredPosition = new Vector2(x, y);

            originId = id;
            if (flip)
            {
                // A 180° turn about y mirrors the reactor horizontally.
                rt.localEulerAngles = new Vector3(0, 180, 0);
            }

            LoadNormal(id);
        }

        private void LoadNormal(int id)
        {
            this.id = id;
            // D7 pads the id to seven digits, so 2001 loads /Reactor/0002001.img.xml.
            const string strLoad = "/Reactor/{0:D7}.img.xml";
            GyUtils.Instance.GetJSON(string.Format(strLoad, id), (root) =>
            {
                var link = root["info"]["link"];
                // A link replaces id with the linked id and loads again, so frames and images come
                // from the linked reactor.
                if (null != link)
                {
                    var showId = (int)link;
                    LoadNormal(showId);
                    return;
                }

                LoadNormal(root);
            }, true);
        }

        private void LoadNormal(JSONObject root)
        {
            var stateNode = root[state.ToString()];
            var eventNode = stateNode["event"];
            var hitNode = stateNode["hit"];
            // A state with neither an event nor a hit node is treated as normal.
            var isNormal = null == eventNode && null == hitNode;
            var isCommonPropReactor = isNormal && state > 0; // 可破坏宝箱
            // A breakable state (normal and above 0) is reported only when the local character is
            // the recorded hitter.
            if (isCommonPropReactor && GlobalCache.SelectedCharacterUid == hitByCharacterUid)
            {
                // 发送被玩家破坏
                var dataOut = new DataOutputStream();
                dataOut.WriteShort(ChannelCommandConstants.REACTOR_DIED);
                dataOut.WriteUTF(hitByCharacterUid);
                dataOut.WriteInt(index);
                dataOut.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOut.ToByteArray());
            }

            PlayNormalAnimation(stateNode, state);
        }

        private void PlayNormalAnimation(JSONObject stateNode, sbyte state, int frameIndex = 0)
        {
            if (null != playNormalAnimationCoroutine) GyUtils.Instance.StopCoroutine(playNormalAnimationCoroutine);

            // A chain left over from a previous state stops here.
            if (state != this.state) return;

            var aniItem = stateNode[frameIndex.ToString()];
            // Without a frame "1" the state has one frame, and the chain ends once it reaches
            // frame 1.
            var isOnlyOne = null == stateNode["1"];
            if (isOnlyOne && 1 == frameIndex) return;

            // Past the last frame the chain stops unless the state's repeat flag is true, in which
            // case it restarts at frame 0.
            if (null == aniItem)
            {
                var repeat = false;
                var repeatNode = stateNode["repeat"];
                if (null != repeatNode)
                {
                    repeat = (bool)repeatNode;
                }

                if (!repeat) return;

                frameIndex = 0;
                aniItem = stateNode[frameIndex.ToString()];
            }
            var eventNode = stateNode["event"];
            var imageUrl = $"{state}.{frameIndex}";
            // For a link, imageUrl starts at the state and follows the path: ".." drops the last
            // dotted part and a name appends one. From state 1, "../0/2" gives "1", "", "0", then
            // "0.2", so /Reactor/{id}/0.2.png is loaded.
            if (aniItem.IsString)
            {
                imageUrl = state.ToString();
                var linkPath = (string)aniItem;
                aniItem = aniItem.ParentNode;
                foreach (var str in linkPath.Split('/'))
                {
                    if (".." == str)
                    {
                        aniItem = aniItem.ParentNode;
                        var dotIndex = imageUrl.LastIndexOf('.');
                        imageUrl = dotIndex < 0 ? "" : imageUrl.Substring(0, dotIndex);
                    }
                    else
                    {
                        aniItem = aniItem[str];
                        imageUrl = 0 == imageUrl.Length ? str : imageUrl + "." + str;
                    }
                }
            }
            GyUtils.Instance.GetImage($"/Reactor/{id:D7}/{imageUrl}.png", delegate (Sprite sprite)
            {
                // The image arrives later, so the state is checked again.
                if (state != this.state) return;

                if (null == image) return;

                // State 0 with a single frame fades in from transparent to white.
                if (0 == state && isOnlyOne)
                {
                    var startColor = new Color(1f, 1f, 1f, 0f);
                    image.color = startColor;
                    GyUtils.Instance.Transition((percent) =>
                    {
                        if (null == image) return;

                        image.color = Color.Lerp(startColor, Color.white, percent);
                    }, 3);
                }

                image.sprite = sprite;
                image.SetNativeSize();

                var raycastHit2Ds = new RaycastHit2D[1];
                // Casts down as far as the sprite height against the MAP layer; on a hit the
                // reactor moves under the "reactor" child of the hit object's great-grandparent.
                var rayCount = imageCollider.Raycast(Vector2.down, raycastHit2Ds, sprite.rect.size.y, 1 << (int)EmLayerMask.MAP);
                if (rayCount > 0)
                {
                    var raycastHit = raycastHit2Ds[0];
                    var mapReactorNode = raycastHit.transform.parent.parent.parent.Find("reactor");
                    rt.SetParent(mapReactorNode);
                }

                // 碰撞盒
                if (null == eventNode)
                {
                    // Only states with an event get an active collider.
                    imageCollider.enabled = false;
                }
                else
                {
                    imageCollider.enabled = true;
                    imageCollider.size = sprite.rect.size;
                    // The box matches the sprite and is offset half its width right and half its
                    // height down, so it spans from the image's corner.
                    imageCollider.offset = new Vector2(imageCollider.size.x / 2f, -imageCollider.size.y / 2f);
                }

                var origin = (Vector2)aniItem["origin"];
                // The x of the origin is negated for the image offset.
                imageTransform.anchoredPosition = new Vector2(-origin.x, origin.y);

                // Frame delay is in milliseconds, 0.1 s when absent; 200 becomes 0.2.
                var delay = 0.1f;
                var delayNode = aniItem["delay"];
                if (null != delayNode)
                {
                    delay = (float)delayNode;
                    delay /= 1000;
                }

                // Stored so the next call to PlayNormalAnimation can stop it.
                playNormalAnimationCoroutine = GyUtils.Instance.StartDelayExecute(() =>
                {
                    PlayNormalAnimation(stateNode, state, ++frameIndex);
                }, delay);
            });
        }

        /// <summary>
        /// state names the hit frames to play; nextState is assigned first so a running normal
        /// chain stops and the later LoadNormal shows nextState.
        /// </summary>
        public void PlayHitReactorAnimation(sbyte state, sbyte nextState)
        {
            this.state = nextState;

            GyUtils.Instance.GetJSON(string.Format("/Reactor/{0:D7}.img.xml", id), (root) =>
            {
                PlayHitReactorAnimation(root, state);
            }, true);
        }

        private void PlayHitReactorAnimation(JSONObject root, sbyte state, int aniIndex = 0)
        {
            string hitNodeName = null;
            var hitNode = root[state.ToString()]["hit"];

            // Without a hit node the new state's normal frames are shown at once.
            if(null == hitNode)
            {
                LoadNormal(id);
                return;
            }

            // For a linked hit node, the name used in the image path is the first segment that is
            // not "..", so "../0/hit" gives "0".
            if (hitNode.IsString)
            {
                var linkPath = (string)hitNode;
                hitNode = hitNode.ParentNode;
                foreach (var str in linkPath.Split('/'))
                {
                    if (".." == str)
                    {
                        hitNode = hitNode.ParentNode;
                    }
                    else
                    {
                        if (null == hitNodeName)
                        {
                            hitNodeName = str;
                        }

                        hitNode = hitNode[str];
                    }
                }
            }
            else
            {
                hitNodeName = state.ToString();
            }

            var aniItem = hitNode[aniIndex.ToString()];
            // After the last hit frame the reactor returns to the normal animation of the new
            // state.
            if (null == aniItem)
            {
                LoadNormal(id);
                return;
            }

            // For example, state 2 frame 1 gives 2.hit.1.png.
            var imageUrl = $"{hitNodeName}.hit.{aniIndex}";
            // A linked frame's path is its names joined by dots, so "../../1/hit/0" gives
            // "1.hit.0".
            if (aniItem.IsString)
            {
                imageUrl = "";
                var linkPath = (string)aniItem;
                aniItem = aniItem.ParentNode;
                foreach (var str in linkPath.Split('/'))
                {
                    if (".." == str)
                    {
                        aniItem = aniItem.ParentNode;
                    }
                    else
                    {
                        imageUrl += str + ".";
                        aniItem = aniItem[str];
                    }
                }
                imageUrl = imageUrl.TrimEnd('.');
            }

            var delay = 0.1f;
            var delayNode = aniItem["delay"];
            if (null != delayNode)
            {
                delay = (float)delayNode;
                delay /= 1000;
            }
            GyUtils.Instance.GetImage($"/Reactor/{id:D7}/{imageUrl}.png", delegate (Sprite sprite)
            {
                if (null == image) return;

                var origin = (Vector2)aniItem["origin"];
                imageTransform.anchoredPosition = new Vector2(-origin.x, origin.y);

                image.sprite = sprite;
                image.SetNativeSize();

                // Unlike the normal chain this call is not stored, so it runs until the hit frames
                // end.
                GyUtils.Instance.StartDelayExecute(() =>
                {
                    PlayHitReactorAnimation(root, state, ++aniIndex);
                }, delay);
            });
        }
    }
}
