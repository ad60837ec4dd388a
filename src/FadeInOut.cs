/*
 * Wraps a PeltaRen.FadeInOut component and registers itself as its hotFixEx. Start caches the
 * component's Image and runs FadeIn, which records the start time, clears IsFadeOut, sets the
 * black overlay's alpha to each transition percent and then invokes fadeInCompleted. FadeOut waits
 * for the map to load, then, after a delay of 0.5, lowers the alpha, sets IsFadeOut and destroys
 * the component's parent.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0109

namespace HotFix_Project
{
    public class FadeInOut
    {
        private PeltaRen.FadeInOut gyFadeInOut;
        private Image image;

        public FadeInOut(PeltaRen.FadeInOut gyFadeInOut)
        {
            this.gyFadeInOut = gyFadeInOut;
            gyFadeInOut.hotFixEx = this;
        }

        void Start()
        {
            image = gyFadeInOut.image = gyFadeInOut.GetComponent<Image>();
            FadeIn();
        }

        private void FadeIn()
        {
            gyFadeInOut.fadeInTime = Time.time;
            PeltaRen.FadeInOut.IsFadeOut = false;
            GyUtils.Instance.Transition(delegate (float percent) {
                // The null check stops updates once the image has been destroyed while the
                // transition is still running.
                if (null == image)
                {
                    return;
                }
                image.color = new UnityEngine.Color(0, 0, 0, percent);
            }, 0.1f, delegate () {
                gyFadeInOut.fadeInCompleted?.Invoke();
            });
        }

        public void FadeOut()
        {
            if (!MapLoader.Instance.IsLoaded)
            {
                // While the map is not loaded, FadeOut retries every 0.2 until 5 seconds of
                // Time.time have passed since fadeInTime. For example, a call 1 s after the
                // fade-in retries at 1.2, 1.4 and so on; past 5 s it logs a warning and fades out
                // regardless.
                if (Time.time - gyFadeInOut.fadeInTime < 5)
                {
                    // 虽然准备好了，但是 MapLoader.Instance.IsLoaded 依旧为 FALSE
                    // 等着服务器推送真正的 MapLoader.Instance.IsLoaded 为准备完成
                    GyUtils.Instance.StartDelayExecute(delegate () {
                        FadeOut();
                    }, 0.2f);
                    return;
                }
                else
                {
                    Debug.LogWarning("超时淡出");
                }
            }
            GyUtils.Instance.StartDelayExecute(delegate ()
            {
                GyUtils.Instance.Transition(delegate (float percent) {
                    if (null == image)
                    {
                        return;
                    }
                    image.color = new UnityEngine.Color(0, 0, 0, 1 - percent);
                }, 0.2f, delegate () {
                    PeltaRen.FadeInOut.IsFadeOut = true;
                    UnityEngine.Object.Destroy(gyFadeInOut.parent);
                });
            },
            0.5f
            );
        }
    }
}
