/*
 * Animates a dropped meso icon by swapping its sprite through frames 0 to 3 every 0.1 seconds,
 * loading each frame from MapLoader's DropSpriteAtlas. Start reads isAllowPlayMesoAnimation from
 * the ini Game section and starts the chain. Each step starts a fresh coroutine for the next frame
 * instead of looping. With the setting off, frame 1 is shown once and nothing is rescheduled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class MesoAnimate : MonoBehaviour
    {
        public string itemType;
        public string id;
        public string prev;

        private RectTransform rt;
        private WaitForSeconds waitForSeconds;

        private bool isAllowPlayMesoAnimation;

        void Start()
        {
            rt = this.transform as RectTransform;
            waitForSeconds = new WaitForSeconds(0.1f);

            isAllowPlayMesoAnimation = true;
            PeltaRen.IniFile.ReadOrWrite(delegate (INIParser ini)
            {
                isAllowPlayMesoAnimation = ini.ReadValue("Game", "isAllowPlayMesoAnimation", true);
            });

            StartCoroutine(PlayMesoAnimation(this.gameObject, itemType, prev, id, 0));
        }

        public IEnumerator PlayMesoAnimation(GameObject imageNode, string itemType, string prev, string id, int aniIndex)
        {
            if (null == imageNode)
            {
                yield break;
            }

            // Renaming the node to Idle_Meso ends the chain at its next step, and the name is set
            // back to Idle.
            if ("Idle_Meso" == imageNode.name)
            {
                imageNode.name = "Idle";
                yield break;
            }

            // 当游戏对象已经被销毁后
            if (null == this)
            {
                yield break;
            }

            // Indexes wrap from 4 back to 0, so with 0.1-second waits a full cycle takes 0.4
            // seconds.
            if (aniIndex > 3)
            {
                aniIndex = 0;
            }

            if (isAllowPlayMesoAnimation)
            {
                // Off camera no sprite is loaded and the same index is retried after the wait, so
                // the frame does not advance.
                if (!GyUtils.IsNearByCamera(rt.position))
                {
                    yield return waitForSeconds;
                    StartCoroutine(PlayMesoAnimation(imageNode, itemType, prev, id, aniIndex));
                    yield break;
                }

                // UI
                string filePath = string.Format("/Item/{0}/{1}/{2}.iconRaw.{3}.png", itemType, prev, id, aniIndex);
                // Example path: itemType A, prev B, id C and index 2 give
                // /Item/A/B/C.iconRaw.2.png. The sprite arrives in a callback, so the node and
                // component are checked again there.
                MapLoader.Instance.DropSpriteAtlas.GetImage(filePath, delegate (Sprite sprite)
                {
                    if (null == imageNode)
                    {
                        return;
                    }

                    // 当游戏对象已经被销毁后
                    if (null == this)
                    {
                        return;
                    }

                    Image img = imageNode.GetComponent<Image>();
                    img.sprite = sprite;
                    img.SetNativeSize();
                    img.color = Color.white;
                    img.transform.localScale = Vector3.one;
                });

                // The index advances whether or not the sprite has loaded yet.
                ++aniIndex;
                yield return waitForSeconds;
                StartCoroutine(PlayMesoAnimation(imageNode, itemType, prev, id, aniIndex));
            }
            else
            {
                // UI
                string filePath = "/Item/" + itemType + "/" + prev + "/" + id + ".iconRaw.1.png";
                MapLoader.Instance.DropSpriteAtlas.GetImage(filePath, delegate (Sprite sprite)
                {
                    if (null == imageNode)
                    {
                        return;
                    }

                    Image img = imageNode.GetComponent<Image>();
                    img.sprite = sprite;
                    img.SetNativeSize();
                    img.color = Color.white;
                    img.transform.localScale = Vector3.one;
                });
            }
        }
    }
}
