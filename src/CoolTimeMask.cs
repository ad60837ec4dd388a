/*
 * Drains a UI Image's fill once per second from nearly full toward empty over cooltime seconds,
 * then destroys its own GameObject; RemainCooltime exposes the seconds still left.
 */
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;

namespace HotFix_Project
{
    public class CoolTimeMask : MonoBehaviour
    {
        public float cooltime;
        public float RemainCooltime
        {
            get
            {
                return remainCooltime;
            }
        }

        private Image image;
        private float remainCooltime;
        private float step;

        /// <summary>
        /// Resets the countdown when the component starts; the Image must sit on the same
        /// GameObject as this component.
        /// </summary>
        void Start()
        {
            step = 1.0f;
            remainCooltime = cooltime;
            image = gameObject.GetComponent<Image>();
            StartCoroutine(ChangeMask());
        }

        /// <summary>
        /// Each pass subtracts one step before drawing, then starts itself again after a one-second
        /// wait. Example with cooltime 3: fills are 0.67, 0.33 and 0, then remain reaches -1 and
        /// the object is destroyed about three seconds after Start.
        /// </summary>
        IEnumerator ChangeMask()
        {
            remainCooltime -= step;
            if (remainCooltime < 0)
            {
                DestroyImmediate(gameObject);
                yield break;
            }

            image.fillAmount = remainCooltime / cooltime;
            yield return new WaitForSeconds(step);
            StartCoroutine(ChangeMask());
        }
    }

}
