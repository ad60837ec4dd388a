/*
 * Drives the frame-by-frame images of animated map objects from animation events. ChangeImage
 * decides when to apply a frame: at once on the login map or near the player, after a 0.2 second
 * retry while no player exists, and after a delay that grows with distance for far objects.
 * ChangeImage_0 parses each distinct event JSON once into a per-instance cache, positions the
 * object, sets up or disables its box collider, and assigns a sprite. The sprite comes from a
 * static path-keyed cache, a sprite atlas, or an http image fallback, and the static cache is
 * shared by every instance.
 */
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;
using System.Collections.Generic;

namespace HotFix_Project
{
    internal class ObjAnimateEvent
    {
        /// <summary>
        /// Shared by all instances and keyed by the frame's imagePath; nothing here removes
        /// entries.
        /// </summary>
        public static readonly Dictionary<string, Sprite> spritesCache = new Dictionary<string, Sprite>();

        private readonly global::PeltaRen.ObjAnimateEvent gyObjAnimateEvent;
        private readonly ObjAnimateFrame objAnimateFrame;
        /// <summary>
        /// Keyed by the raw event JSON string and held per instance.
        /// </summary>
        private readonly Dictionary<string, ObjSingleAnimateFrameData> datas = new Dictionary<string, ObjSingleAnimateFrameData>(); // 减少JSON字符串解析的开销

        public ObjAnimateEvent(global::PeltaRen.ObjAnimateEvent gyObjAnimateEvent)
        {
            this.gyObjAnimateEvent = gyObjAnimateEvent;
            // The ObjAnimateFrame is searched on this object and its parents; its oS, l0, l1 and
            // l2 fields later form the atlas path and sprite names.
            this.objAnimateFrame = gyObjAnimateEvent.gameObject.GetComponentInParent<ObjAnimateFrame>();
        }

        public void ChangeImage(AnimationEvent animationEvent)
        {
            if (MapLoader.mapId < 0)
            {
                ChangeImage_0(animationEvent);
                return; // 登录界面
            }

            GameObject myPlayer = GyUtils.Instance.FindMyPlayer();
            if (null == myPlayer)
            {
                // Retries every 0.2 seconds until the own player exists, with no limit on
                // attempts.
                GyUtils.Instance.StartDelayExecute(delegate ()
                {
                    ChangeImage(animationEvent);

                }, 0.2F);
                return;
            }

            Vector3 objPos = gyObjAnimateEvent.transform.position;
            float ofset = Vector3.Distance(myPlayer.transform.position, objPos); // 判断spine是否距离当前玩家较远, 如果离得近(1个屏幕宽度)则直接显示
            float maxDistment = MapLoader.viewportSize.x;
            if (ofset < maxDistment || MapLoader.mapId < 0)
            {
                ChangeImage_0(animationEvent);
                return; // 登录界面
            }
            else
            { // 离得远直接延迟显示
                // The delay grows by one second per 500 units beyond the viewport width; for
                // example, a width of 1366 and a distance of 2366 give (2366 - 1366) / 500 = 2
                // seconds.
                float delayTime = Mathf.Abs(ofset - maxDistment) / 500F;
                GyUtils.Instance.StartDelayExecute(delegate ()
                {
                    ChangeImage_0(animationEvent);

                }, delayTime);
            }
        }

        public void ChangeImage_0(AnimationEvent animationEvent)
        {
            if (null == gyObjAnimateEvent)
            {
                return;
            }

            // The string parameter is JSON holding imagePath, originX, originY and isBoxCollider,
            // plus boxColliderX and boxColliderY when isBoxCollider is true.
            string eventJson = animationEvent.stringParameter;

            string imagePath;
            Vector2 origin;
            bool isBoxCollider;
            Vector2 boxColliderSize = Vector2.zero;

            if (datas.TryGetValue(eventJson, out ObjSingleAnimateFrameData objSingleAnimateFrameData))
            {
                imagePath = objSingleAnimateFrameData.imagePath;
                origin = objSingleAnimateFrameData.origin;
                isBoxCollider = objSingleAnimateFrameData.isBoxCollider;
                boxColliderSize = objSingleAnimateFrameData.boxColliderSize;
            }
            else
            {
                // Only the first occurrence of a given string is parsed; later events with the
                // same string reuse the cached values.
                JSONObject eventData = new JSONObject(eventJson, -2, false, false);
                imagePath = (string)eventData["imagePath"];
                float originX = (float)eventData["originX"];
                float originY = (float)eventData["originY"];
                origin = new Vector2(originX, originY);
                isBoxCollider = (bool)eventData["isBoxCollider"];
                if (isBoxCollider)
                {
                    float boxColliderX = (float)eventData["boxColliderX"];
                    float boxColliderY = (float)eventData["boxColliderY"];
                    boxColliderSize = new Vector2(boxColliderX, boxColliderY);
                }

                ObjSingleAnimateFrameData tmpObjSingleAnimateFrameData = new ObjSingleAnimateFrameData
                {
                    imagePath = imagePath,
                    origin = origin,
                    isBoxCollider = isBoxCollider,
                    boxColliderSize = boxColliderSize,
                };
                datas[eventJson] = tmpObjSingleAnimateFrameData;
            }

            // The int parameter is the frame number; any number containing the digit 0, such as 0,
            // 10 or 20, is loaded even off-screen, while others return early when not near the
            // camera.
            gyObjAnimateEvent.nodeName = animationEvent.intParameter.ToString();
            if (!gyObjAnimateEvent.nodeName.Contains("0") && !GyUtils.IsNearByCamera(gyObjAnimateEvent.transform.position)) { return; } // 动画不是第一帧的并且在视口之外的, 不加载图片

            RectTransform rectTransform = gyObjAnimateEvent.transform as RectTransform;
            rectTransform.anchoredPosition = origin;

            if (isBoxCollider)
            {
                BoxCollider2D boxCollider2D = gyObjAnimateEvent.gameObject.GetComponent<BoxCollider2D>();
                if (null == boxCollider2D)
                {
                    boxCollider2D = gyObjAnimateEvent.gameObject.AddComponent<BoxCollider2D>();

                }

                boxCollider2D.enabled = true;
                Vector2 boxOffset = boxColliderSize;
                // The box shifts right by half its width and down by its full height; for example,
                // size (40, 60) gives offset (20, -60).
                boxCollider2D.offset = new Vector2(boxOffset.x / 2, -boxOffset.y);
                boxCollider2D.size = boxColliderSize;
                boxCollider2D.isTrigger = true;
            }
            else
            {
                BoxCollider2D boxCollider2D = gyObjAnimateEvent.gameObject.GetComponent<BoxCollider2D>();
                if (null != boxCollider2D)
                {
                    // Frames without a collider only disable an existing one, so a later frame
                    // that has a collider enables it again.
                    boxCollider2D.enabled = false;
                }
            }

            Image image = gyObjAnimateEvent.gameObject.GetComponent<Image>();
            if (spritesCache.TryGetValue(imagePath, out Sprite imageCache))
            {
                image.sprite = imageCache;
                image.SetNativeSize();
                // The image stays enabled only when the cached sprite is not null.
                image.enabled = null != image.sprite;
            }
            else if (GyUtils.isTw && "tutorial" == this.objAnimateFrame.l0)
            {
                objAnimateFrame.gameObject.SetActive(false); // 繁体版地图教程的exit1, exit2目前还没有, 需要先隐藏
            }
            else
            {
                // The atlas path is SpriteAtlas, or SpriteAtlas_tw in the _tw build, followed by
                // /Map/Obj/ and the frame's oS.
                string spriteAtlasName = "SpriteAtlas" + (GyUtils.isTw ? "_tw" : "");
                GyUtils.LoadResourcesAsync<UnityEngine.U2D.SpriteAtlas>("" + spriteAtlasName + "/Map/Obj/" + this.objAnimateFrame.oS, delegate (UnityEngine.U2D.SpriteAtlas spriteAtlas)
                {
                    // The image is checked again because the object may be destroyed before the
                    // asynchronous load finishes.
                    if (null == image) { return; }
                    if (null == spriteAtlas)
                    {
                        // A missing atlas and a missing sprite both fall back to GetImage with
                        // "http" prefixed to imagePath, and the result is cached under imagePath.
                        GyUtils.Instance.GetImage("http" + imagePath, delegate (Sprite spriteHttp)
                        {
                            if (null == image) { return; }
                            image.sprite = spriteHttp;
                            image.SetNativeSize();
                            spritesCache[imagePath] = spriteHttp;
                        });
                        return;
                    }

                    // Atlas sprite names join l0, l1, l2 and the frame number with dots; for
                    // example, l0 "a", l1 "b", l2 "c" and frame 3 give "a.b.c.3".
                    Sprite tmp = spriteAtlas.GetSprite($"{this.objAnimateFrame.l0}.{this.objAnimateFrame.l1}.{this.objAnimateFrame.l2}.{animationEvent.intParameter}");
                    if (null == tmp)
                    {
                        GyUtils.Instance.GetImage("http" + imagePath, delegate (Sprite spriteHttp)
                        {
                            if (null == image) { return; }
                            image.sprite = spriteHttp;
                            image.SetNativeSize();
                            spritesCache[imagePath] = spriteHttp;
                        });
                        return;
                    }

                    image.sprite = tmp;
                    image.SetNativeSize();
                    spritesCache[imagePath] = tmp;

                    image.enabled = null != tmp;

                }
                );

            }
        }

        public void NoAction()
        {

        }

    }



}
