/*
 * Applies portal animation frames from animation events. Each distinct event JSON is parsed once
 * into a per-instance cache, and the object then takes the frame's node name and origin. Its Image
 * gets a sprite from a static path-keyed cache or, on a miss, from MapLoader's animation sprite
 * atlas, whose result fills the cache. Frames whose node name lacks a 0 are skipped while they are
 * away from the camera.
 */
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;
using System.Collections.Generic;

namespace HotFix_Project
{
    internal class PortalAnimateEvent
    {

        /// <summary>
        /// Holds one parsed event; ToString serializes it with JsonUtility.
        /// </summary>
        public class PortalSingleAnimateFrameData
        {
            public string nodeName;
            public string imagePath;
            public Vector2 origin;

            public override string ToString()
            {
                return JsonUtility.ToJson(this);
            }
        }

        /// <summary>
        /// Static so every portal instance reuses loaded sprites; nothing here removes entries.
        /// </summary>
        public static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        private readonly global::PeltaRen.PortalAnimateEvent gyPortalAnimateEvent;
        private readonly Dictionary<string, PortalSingleAnimateFrameData> datas = new Dictionary<string, PortalSingleAnimateFrameData>(); // 减少JSON字符串解析的开销

        public PortalAnimateEvent(global::PeltaRen.PortalAnimateEvent gyPortalAnimateEvent)
        {
            this.gyPortalAnimateEvent = gyPortalAnimateEvent;
        }

        public void ChangeImage(AnimationEvent animationEvent)
        {
            if (null == gyPortalAnimateEvent)
            {
                return;
            }

            string eventJson = animationEvent.stringParameter;

            string imagePath;
            Vector2 origin;
            string _nodeName;

            if (datas.TryGetValue(eventJson, out PortalSingleAnimateFrameData portalSingleAnimateFrameData))
            {
                imagePath = portalSingleAnimateFrameData.imagePath;
                origin = portalSingleAnimateFrameData.origin;
                _nodeName = portalSingleAnimateFrameData.nodeName;
            }
            else
            {
                // The JSON must hold imagePath, originX, originY and nodeName, and it is parsed
                // only the first time a given string is seen.
                JSONObject eventData = new JSONObject(eventJson, -2, false, false);
                imagePath = (string)eventData["imagePath"];
                float originX = (float)eventData["originX"];
                float originY = (float)eventData["originY"];
                _nodeName = (string)eventData["nodeName"];
                origin = new Vector2(originX, originY);

                PortalSingleAnimateFrameData tmpPortalSingleAnimateFrameData = new PortalSingleAnimateFrameData
                {
                    imagePath = imagePath,
                    origin = origin,
                    nodeName = _nodeName,
                };
                datas[eventJson] = tmpPortalSingleAnimateFrameData;
            }

            gyPortalAnimateEvent.nodeName = _nodeName;
            // The node name is stored either way; for example, "0" or "10" still loads off-screen,
            // while "3" is skipped.
            if (!_nodeName.Contains("0") && !GyUtils.IsNearByCamera(gyPortalAnimateEvent.transform.position)) { return; } // 动画不是第一帧的并且在视口之外的, 不加载图片

            RectTransform rectTransform = gyPortalAnimateEvent.gameObject.transform as RectTransform;
            rectTransform.anchoredPosition = origin;

            Image image = gyPortalAnimateEvent.gameObject.GetComponent<Image>();
            if (sprites.TryGetValue(imagePath, out Sprite imageCache))
            {
                image.sprite = imageCache;
                image.SetNativeSize();
            }
            else
            {
                MapLoader.Instance.AnimationSpriteAtlas.GetImage(imagePath, delegate (Sprite sprite)
                {
                    // Unity's boolean check on the image returns early if the object was destroyed
                    // before the asynchronous load finished.
                    if (!image) { return; }

                    image.sprite = sprite;
                    image.SetNativeSize();
                    sprites[imagePath] = sprite;
                }
                );

            }
        }

        public void NoAction()
        {

        }


    }
}
