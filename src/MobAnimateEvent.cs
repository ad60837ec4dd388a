/*
 * Handles animation events on a mob's image child. ChangeImage sets that image's sprite, position
 * and collider for each frame, and NoAction sends an attack or skill clip back to moving or
 * standing. Start looks up the parent mob component, its Mob wrapper and MobAnimateFrame, plus
 * MobMove for non-copies, and both handlers rely on those lookups. Frame parameters are parsed
 * from JSON once per distinct string and kept in datas. Loaded sprites are kept in sprites by
 * image path, so a repeated frame is applied without loading.
 */
using System.Collections.Generic;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    internal class MobAnimateEvent
    {
        private readonly PeltaRen.MobAnimateEvent gyMobAnimateEvent;

        private MobMove mobMoveEx;

        private PeltaRen.Mob mob;

        private Mob mobEx;

        private MobAnimateFrame mobAnimateFrame;

        /// <summary>
        /// Keyed by the raw event string, so identical parameter strings are parsed only once.
        /// </summary>
        private readonly Dictionary<string, MobSingleAnimateFrameData> datas = new Dictionary<string, MobSingleAnimateFrameData>();
        /// <summary>
        /// Filled only after an asynchronous load completes, so two requests for one path made
        /// before the first returns both load.
        /// </summary>
        private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();


        public MobAnimateEvent(PeltaRen.MobAnimateEvent gyMobAnimateEvent)
        {
            this.gyMobAnimateEvent = gyMobAnimateEvent;
        }
        private void Start()
        {
            mob = gyMobAnimateEvent.gameObject.GetComponentInParent<PeltaRen.Mob>();
            mobEx = mob.hotFixEx as Mob;
            mobAnimateFrame = mob.gameObject.GetComponent<MobAnimateFrame>();
            // A copy has no MobMove parent, so mobMove and mobMoveEx stay unset; NoAction checks
            // isCopy before reading mobMove.
            if (!mobEx.isCopy)
            {
                gyMobAnimateEvent.mobMove = gyMobAnimateEvent.GetComponentInParent<PeltaRen.MobMove>();
                mobMoveEx = gyMobAnimateEvent.mobMove.hotFixEx as MobMove;
            }
        }

        public void ChangeImage(AnimationEvent animationEvent)
        {
            if (null == gyMobAnimateEvent)
            {
                return;
            }
            string param = animationEvent.stringParameter;
            string nodeName;
            string imagePath;
            Vector2 origin;
            bool isInvincible;
            if (datas.TryGetValue(param,out MobSingleAnimateFrameData data))
            {
                nodeName = data.nodeName;
                imagePath = data.imagePath;
                origin = data.origin;
                isInvincible = data.isInvincible;
            }
            else
            {
                // First sight of this string: it must be JSON with nodeName, imagePath, originX,
                // originY and isInvincible.
                JSONObject frameJSON = new JSONObject(param);
                nodeName = (string)frameJSON["nodeName"];
                imagePath = (string)frameJSON["imagePath"];
                float originX = (float)frameJSON["originX"];
                float originY = (float)frameJSON["originY"];
                isInvincible= (bool)frameJSON["isInvincible"];
                origin = new Vector2(originX, originY);
                MobSingleAnimateFrameData frameData = new MobSingleAnimateFrameData
                {
                    nodeName = nodeName,
                    imagePath = imagePath,
                    origin = origin,
                    isInvincible = isInvincible
                };
                datas[param] = frameData;
            }

            gyMobAnimateEvent.nodeName = nodeName;
            // nodeName is recorded first so NoAction sees the current node even when the visual
            // update is skipped here. That skip applies to a non-copy away from the camera whose
            // node name has no "0"; names containing "0" always update.
            if (!mobEx.isCopy && !nodeName.Contains("0") && !GyUtils.IsNearByCamera(gyMobAnimateEvent.transform.position))
            {
                return;
            }

            // A copy shown inside a MobBookPanel has its parent moved down by 0.4 of origin.y,
            // e.g. origin.y 100 gives y -40.
            if (mobEx.isCopy && nodeName.Contains("0") && null != mob.gameObject.GetComponentInParent<MobBookPanel>())
            {
                (gyMobAnimateEvent.transform.parent as RectTransform).anchoredPosition = new Vector2(0, -origin.y * 0.4f);
            }

            RectTransform imageTransform = gyMobAnimateEvent.transform as RectTransform;
            imageTransform.anchoredPosition = origin;

            Image image = gyMobAnimateEvent.gameObject.GetComponent<Image>();
            BoxCollider2D boxCollider2D = gyMobAnimateEvent.gameObject.GetComponent<BoxCollider2D>();
            // Invincible frames disable hits; the id checks below can also disable it on other
            // frames.
            boxCollider2D.enabled = !isInvincible;
            int id = mob.id;
            // For ids 8800000 to 8800002, the collider stays off while any mob with id 8800003 to
            // 8800010 can be found.
            if ((8800000 <= id && id <= 8800002))
            {
                for (int i = 8800003; i <= 8800010; i++)
                {
                    PeltaRen.Mob fetchMob = GyUtils.Instance.FindMobById(i);
                    if (null != fetchMob)
                    {
                        boxCollider2D.enabled = false;
                        break;
                    }
                }
            }

            // The same rule for ids 8800100 to 8800102 against 8800103 to 8800110.
            if ((8800100 <= id && id <= 8800102))
            {
                for (int i = 8800103; i <= 8800110; i++)
                {
                    PeltaRen.Mob fetchMob = GyUtils.Instance.FindMobById(i);
                    if (null != fetchMob)
                    {
                        boxCollider2D.enabled = false;
                        break;
                    }
                }
            }


            // The collider takes the sprite's native size and an offset of half that size, so an
            // 80x60 sprite gives offset (40, -30), a box right of and below the transform's
            // position.
            if (sprites.TryGetValue(imagePath,out Sprite spriteImageData))
            {
                image.sprite = spriteImageData;
                image.SetNativeSize();
                boxCollider2D.size = imageTransform.sizeDelta;
                boxCollider2D.offset = new Vector2(boxCollider2D.size.x / 2, -boxCollider2D.size.y / 2);
                return;
            }

            // Boss sprites load individually through GyUtils; others come from the map's mob
            // sprite atlas.
            if (mobEx.isBoss)
            {
                GyUtils.Instance.GetImage(imagePath, delegate (Sprite sprite)
                {
                    // If the image or collider was destroyed before loading finished, nothing is
                    // applied and the sprite is not cached.
                    if (null == image)
                    {
                        return;
                    }
                    if (null == boxCollider2D)
                    {
                        return;
                    }

                    image.sprite = sprite;
                    image.SetNativeSize();
                    boxCollider2D.size = imageTransform.sizeDelta;
                    boxCollider2D.offset = new Vector2(boxCollider2D.size.x / 2, -boxCollider2D.size.y / 2);
                    sprites[imagePath] = sprite;
                });
            }
            else
            {
                MapLoader.Instance.MobSpriteAtlas.GetImage(imagePath, delegate (Sprite sprite)
                {
                    if (null == image)
                    {
                        return;
                    }
                    if (null == boxCollider2D)
                    {
                        return;
                    }

                    image.sprite = sprite;
                    image.SetNativeSize();
                    boxCollider2D.size = imageTransform.sizeDelta;
                    boxCollider2D.offset = new Vector2(boxCollider2D.size.x / 2, -boxCollider2D.size.y / 2);
                    sprites[imagePath] = sprite;
                });
            }

        }

        /// <summary>
        /// In a non-copy whose MobMove reports death, the object two levels above this image is
        /// destroyed and nothing else runs. Otherwise, when the last recorded node is an attack or
        /// skill, the frame component returns to its move animation if it has one, and to stand if
        /// not.
        /// </summary>
        public void NoAction()
        {
            if (!mobEx.isCopy)
            {
                if (gyMobAnimateEvent.mobMove.isDied)
                {
                    GameObject.Destroy(gyMobAnimateEvent.transform.parent.parent.gameObject);
                    return;
                }
            }


            if (gyMobAnimateEvent.nodeName.StartsWith("attack") || gyMobAnimateEvent.nodeName.StartsWith("skill"))
            {
                if (!mobAnimateFrame.playingAni.StartsWith("attack") && !mobAnimateFrame.playingAni.StartsWith("skill"))
                {
                    mobAnimateFrame.playingAni = "";
                }
                if (mobAnimateFrame.IsHaveMoveAction())
                {
                    mobAnimateFrame.PlayMoveAnimation();
                }
                else
                {
                    mobAnimateFrame.PlayStandAnimation();
                }
            }
        }

    }
}
