/*
 * Plays a five-frame sprite sequence once each time the object is enabled, then disables itself.
 * Frames come from the children of the second child. Each frame's sprite, size and position are
 * copied onto every Image under the first child, and times holds how long each frame stays.
 * OnEnable restores the plain name and OnDisable appends _Idle.
 */
using PeltaRen;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class Skill_2111002_Spacial : MonoBehaviour
    {
        private RectTransform rt;

        /// <summary>
        /// Index of the next frame; it is reset to 0 when the sequence ends so the next enable
        /// starts over.
        /// </summary>
        private byte aniIndex;
        private float[] times;
        private Transform firstChild;
        private Transform cacheImageParent;

        private void Awake()
        {
            rt = transform as RectTransform;
            // Durations in seconds for frames 0 to 4, 0.51 s in total; the cache child needs at
            // least five children for GetChild to succeed.
            times = new float[] { 0.15f, 0.15f, 0.07f, 0.07f, 0.07f };
            firstChild = rt.GetChild(0);
            cacheImageParent = rt.GetChild(1);
        }

        private void OnEnable()
        {
            name = "Skill_2111002_Spacial";
            StartCoroutine(PlayAniamtion());
        }

        private void OnDisable()
        {
            name += "_Idle";
        }

        IEnumerator PlayAniamtion()
        {
            // The index is reset before deactivating, since disabling also stops this coroutine.
            if (aniIndex >= times.Length)
            {
                aniIndex = 0;
                gameObject.SetActive(false);
            }
            else
            {
                RectTransform aniCache = cacheImageParent.GetChild(aniIndex) as RectTransform;
                Vector2 sizeDelta = aniCache.sizeDelta;
                Vector2 anchoredPosition = aniCache.anchoredPosition;
                Image aniImage = aniCache.GetComponent<Image>();

                foreach (Image image in firstChild.GetComponentsInChildren<Image>())
                {
                    RectTransform imageRt = image.transform as RectTransform;
                    image.sprite = aniImage.sprite;
                    imageRt.sizeDelta = sizeDelta;
                    imageRt.anchoredPosition = anchoredPosition;
                }
                yield return new WaitForSeconds(times[aniIndex++]);
                StartCoroutine(PlayAniamtion());
            }
        }
    }
}
