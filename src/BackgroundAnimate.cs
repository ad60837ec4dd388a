/*
 * Plays a looping frame animation for one background piece. Start turns each aniSrc key into an
 * AnimateData frame, resolving string values as links to other nodes, and takes a pooled image
 * node. PlayAnimate then shows one frame, loads its sprite, advances index and reschedules itself
 * after that frame's delay.
 */
using PeltaRen;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project {
    public class BackgroundAnimate : MonoBehaviour {
        public JSONObject aniSrc;
        public Vector2 rawPosition;
        public string bS;
        public short no;
        List<AnimateData> animates;
        byte index = 0;
        /// <summary>
        /// Shared by every instance and keyed by full image path, so a path loaded by one
        /// background is reused by the others.
        /// </summary>
        public readonly static Dictionary<string, Sprite> spritesCache = new Dictionary<string, Sprite>();
        GameObject aniImage;

        void Start() {
            animates = new List<AnimateData>();
            // Every key except width and height becomes one frame, in key order.
            aniSrc.keys.ForEach(i => {
                if ("width" == i) {
                    return;
                }

                if ("height" == i) {
                    return;
                }

                string link = i;
                JSONObject arr = aniSrc[i];

                AnimateData animateData = new AnimateData();
                animateData.no = no;

                // A string value is a relative path. The walk starts at the string's parent. A
                // '..' segment climbs one level, and any other segment descends into that child
                // and becomes link. For example, "../../5/3" climbs twice, then descends into 5
                // and then 3, which sets no to 5 and link to "3". The loop repeats while the node
                // reached is still a string.
                while (arr.IsString) {
                    string linkPath = (string)arr;
                    arr = arr.ParentNode;
                    string[] linkPathArr = linkPath.Split('/');

                    try {
                        if (linkPathArr.Length > 1) {
                            // On a non-numeric segment, TryParse writes 0 into no.
                            short.TryParse(linkPathArr[linkPathArr.Length - 2], out animateData.no);
                        }
                    } catch (System.Exception) {
                        Debug.LogWarning(string.Format("back解析异常: link: {0}\n{1}", linkPath, aniSrc));
                        return;
                    }

                    foreach (var s in linkPathArr) {
                        if (".." == s) {
                            arr = arr.ParentNode;
                        } else {
                            link = s;
                            arr = arr[s];
                        }
                    }
                }

                // The final link must parse as a number. Delay goes from milliseconds to seconds,
                // and is 0.1 s when absent.
                animateData.aniIndex = short.Parse(link);
                animateData.width = (short)arr["width"];
                animateData.height = (short)arr["height"];
                animateData.origin = (Vector2)arr["origin"];
                animateData.delay = arr.HasField("delay") ? (float)arr["delay"] / 1000.0f : 0.1f;
                animateData.z = arr.HasField("z") ? (short)arr["z"] : (short)0;
                animates.Add(animateData);
            });

            aniImage = GyUtils.Instance.LoadImageNodeFromPool(transform);
            // Lets pointer raycasts pass through the animation.
            aniImage.GetComponent<Image>().raycastTarget = false;
            StartCoroutine(PlayAnimate());
        }

        public IEnumerator PlayAnimate() {
            if (null == aniImage) {
                yield break;
            }

            var animate = animates[index];
            aniImage.name = string.Format("ani.{0}.{1}", animate.no, index);
            string imagePath = string.Format("/Map/Back/{0}/ani.{1}.{2}.png", bS, animate.no, animate.aniIndex);
            // Together, these two negations flip only x: origin (10, 20) becomes (-10, 20).
            Vector2 anchoredPosition = animate.origin;
            anchoredPosition = -anchoredPosition; //反
            anchoredPosition.y = -anchoredPosition.y; //反
            aniImage.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
            var image = aniImage.GetComponent<Image>();

            if (spritesCache.TryGetValue(imagePath, out Sprite s)) {
                image.sprite = s;
                image.SetNativeSize();
            } else {
                // On a cache miss, the background's atlas is tried first. If the atlas or the
                // named sprite is missing, the PNG is fetched over http. Each path stores its
                // sprite in spritesCache. The sprite name comes from the captured animate, not
                // from the current index.
                GyUtils.LoadResourcesAsync<UnityEngine.U2D.SpriteAtlas>("SpriteAtlas/Map/Back/" + bS, spriteAtlas => {
                    // Unity reports a destroyed image as null, so a load that finishes after
                    // teardown does nothing.
                    if (null == image) {
                        return;
                    }

                    if (null == spriteAtlas) {
                        GyUtils.Instance.GetImage("http" + imagePath, spriteHttp => {
                            if (null == image) {
                                return;
                            }

                            image.sprite = spriteHttp;
                            image.SetNativeSize();
                            spritesCache[imagePath] = spriteHttp;
                        });
                        
                        return;
                    }

                    var sprite = spriteAtlas.GetSprite(string.Format("ani.{0}.{1}", animate.no, animate.aniIndex));
                    if (null == sprite) {
                        GyUtils.Instance.GetImage("http" + imagePath, spriteHttp => {
                            if (null == image) {
                                return;
                            }

                            image.sprite = spriteHttp;
                            image.SetNativeSize();
                            spritesCache[imagePath] = spriteHttp;
                        });
                        
                        return;
                    }

                    image.sprite = sprite;
                    image.SetNativeSize();
                    spritesCache[imagePath] = sprite;
                });
            }

            index++;
            if (index >= animates.Count) {
                index = 0;
            }
            // Each call waits its own frame's delay, then starts a fresh PlayAnimate for the next
            // frame.
            yield return new WaitForSeconds(animate.delay);
            StartCoroutine(PlayAnimate());
        }

        /// <summary>
        /// One frame; delay is in seconds.
        /// </summary>
        class AnimateData {
            public short no;
            public short aniIndex;
            public short width;
            public short height;
            public Vector2 origin;
            public float delay;
            public short z;
        }
    }
}
