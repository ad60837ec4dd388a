/*
 * Message panel whose msg, yes and no fields must be set before its Start runs. It shows msg,
 * attaches the OK and cancel handlers to its two child buttons, and fades its CanvasGroup in over
 * 0.3. After a delay of 10, it fades out over 0.3 and destroys itself whether or not a button was
 * pressed.
 */
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable CS0109
namespace HotFix_Project
{
    internal class FadeYesNoPanel : MonoBehaviour
    {
        public string msg;
        public System.Action yes;
        public System.Action no;
        private RectTransform rt;
        private CanvasGroup canvasGroup;
        private Text content;

        /// <summary>
        /// References are cached in Awake so that Start and the fade callbacks can use them.
        /// </summary>
        void Awake()
        {
          rt = transform as RectTransform;
          canvasGroup = rt.GetComponent<CanvasGroup>();
          content = rt.GetComponentInChildren<Text>();
        }

        void Start()
        {
            content.text = msg;
            rt.Find("FadeYesNoBtOK").gameObject.AddComponent<FadeYesNoBtOK>().fadeYesNoPanel = this;
            rt.Find("FadeYesNoBtCancel").gameObject.AddComponent<FadeYesNoBtCancel>().fadeYesNoPanel = this;
            GyUtils.Instance.Transition(delegate (float percent)
            {
                // rt compares as null once the panel has been destroyed, for example by a button
                // press, so the pending fades stop touching it.
                if (null == rt)
                {
                    return;
                }
                canvasGroup.alpha = percent;
            }, 0.3f, null);

            GyUtils.Instance.StartDelayExecute(delegate ()
            {
                GyUtils.Instance.Transition(delegate (float percent)
                {
                    if (null == rt)
                    {
                        return;
                    }
                    canvasGroup.alpha = 1 - percent;
                }, 0.3f, delegate () {
                    if (null == rt)
                    {
                        return;
                    }
                    UnityEngine.Object.Destroy(rt.gameObject);
                });
            },
            10);
        }
    }
}
