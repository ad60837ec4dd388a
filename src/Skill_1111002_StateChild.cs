/*
 * Animates one icon on the spinning state ring. Over 0.3 s it fades in from partial opacity and
 * shrinks from 1.5x to normal size. Each frame it cancels its parent's z rotation so the icon
 * stays upright while the ring turns.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class Skill_1111002_StateChild : MonoBehaviour
    {
        public bool isRed;
        private RectTransform rt;

        private void Awake()
        {
            rt = transform as RectTransform;
        }

        void Start()
        {
            Image image = rt.GetComponentInChildren<Image>();
            // Alpha 64/255, about a quarter opacity, lerped to fully opaque white.
            Color fromColor = new Color(1, 1, 1, 0.2509804f);
            Vector3 fromScale = new Vector3(1.5f, 1.5f, 1);
            GyUtils.Instance.Transition(delegate (float percent)
            {
                // The null checks skip updates if the icon is destroyed before the transition
                // ends.
                if (null != image)
                {
                    if (null != rt)
                    {
                        image.color = Color.Lerp(fromColor, Color.white, percent);
                        rt.localScale = Vector3.Lerp(fromScale, Vector3.one, percent);
                    }
                }
            }, 0.3f);
        }

        private void Update()
        {
            Vector3 euler = rt.parent.localEulerAngles;
            // Setting the local z angle to the negative of the parent's cancels the ring's spin
            // for this child.
            rt.localEulerAngles = new Vector3(0, 0, -euler.z);
        }
    }
}
