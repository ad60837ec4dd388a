/*
 * Shows an item's icon and fills its first child's Image from startPercent up to full over
 * durationTime milliseconds.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class ItemBuffIcon : MonoBehaviour
    {
        public int itemId;
        public float durationTime;//毫秒
        public float startPercent;//开始比例
        private Coroutine shaderCoroutine;
        private GameObject me;
        private void Start()
        {
            me = gameObject;
            name = itemId.ToString();
            GyUtils.ShowIcon(me, itemId, 1, false);
            Image shader = transform.GetChild(0).GetComponent<Image>();
            shaderCoroutine = GyUtils.Instance.Transition((percent) =>
            {
                // The shader image can be destroyed before the transition ends, and the coroutine
                // then stops itself.
                if (null == shader)
                {
                    PeltaRen.GyUtils.Instance.StopCoroutine(shaderCoroutine);
                    return;
                }
                // Mathf.Lerp clamps percent to 0..1; for example, startPercent 0.25 at percent 0.5
                // gives a fill of 0.625.
                shader.fillAmount = Mathf.Lerp(startPercent, 1, percent);
            }, durationTime / 1000);
        }
    }
}
