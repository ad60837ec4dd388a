/*
 * Handles frame animation events for an NPC image whose string parameter is JSON with nodeName,
 * imagePath, originX and originY. ChangeImage parses each distinct parameter once and caches the
 * result, records the node name on the host, moves the image to the origin and swaps its sprite,
 * loading each path only once. NoAction is an event target that does nothing.
 */
using PeltaRen;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class NpcAnimateEvent
    {
        private readonly PeltaRen.NpcAnimateEvent gyNpcAnimateEvent;
        /// <summary>
        /// Parsed frames keyed by the exact parameter string, so repeated events skip JSON parsing.
        /// </summary>
        private readonly Dictionary<string, NpcSingleAnimateFrameData> datas = new Dictionary<string, NpcSingleAnimateFrameData>();
        /// <summary>
        /// Loaded sprites keyed by image path, filled in the load callback.
        /// </summary>
        private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        public NpcAnimateEvent(PeltaRen.NpcAnimateEvent gyNpcAnimateEvent)
        {
            this.gyNpcAnimateEvent = gyNpcAnimateEvent;
        }

        /// <summary>
        /// 帧动画事件回调
        /// </summary>
        /// <param name="animationEvent"></param>
        public void ChangeImage(AnimationEvent animationEvent)
        {
            if (null == gyNpcAnimateEvent)
            {
                return;
            }
            var param = animationEvent.stringParameter;
            string nodeName;
            string imagePath;
            Vector2 origin;
            var tmpMob = gyNpcAnimateEvent;
            if (datas.TryGetValue(param, out var data))
            {
                nodeName = data.nodeName;
                imagePath = data.imagePath;
                origin = data.origin;
            }
            else
            {
                JSONObject json = new JSONObject(param);
                nodeName = (string)json["nodeName"];
                imagePath = (string)json["imagePath"];
                float originX = (float)json["originX"];
                float originY = (float)json["originY"];
                origin = new Vector2(originX, originY);
                var mobSingleAnimateFrameData = new NpcSingleAnimateFrameData()
                {
                    nodeName = nodeName,
                    imagePath = imagePath,
                    origin = origin
                };
                datas[param] = mobSingleAnimateFrameData;
            }

            tmpMob.nodeName = nodeName;
            // The node name is always recorded, but a frame whose name lacks "0" is not applied
            // when the NPC is far from the camera; frames whose name contains "0" always apply.
            if (!nodeName.Contains("0") && !GyUtils.IsNearByCamera(gyNpcAnimateEvent.transform.position))
            {
                return;
            }
            var rectTransform = gyNpcAnimateEvent.gameObject.transform as RectTransform;
            rectTransform.anchoredPosition = origin;

            var image = gyNpcAnimateEvent.gameObject.GetComponent<Image>();
            if (sprites.TryGetValue(imagePath, out var sp))
            {
                image.sprite = sp;
                image.SetNativeSize();
            }
            else
            {
                GyUtils.Instance.GetImage(imagePath, (sprite) =>
                {
                    // The image may have been destroyed while loading, which Unity's overloaded
                    // bool check detects.
                    if (!image)
                    {
                        return;
                    }
                    image.sprite = sprite;
                    image.SetNativeSize();
                    sprites[imagePath] = sprite;
                });
            }
        }

        /// <summary>
        /// 帧动画事件回调
        /// </summary>
        public void NoAction()
        {
        }
    }
}
