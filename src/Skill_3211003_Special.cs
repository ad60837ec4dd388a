/*
 * Moves two arrow panels down at 500 units per second while swapping their sprite to the next
 * child of Images every 0.1 s, wrapping at the end. When more than 150 units have been covered,
 * Update resets both panels and distance and deactivates the object, which also stops the sprite
 * coroutine. aniIndex keeps its value, so each new enable continues the sprite cycle from where
 * the last one stopped.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class Skill_3211003_Special : MonoBehaviour
    {
        private RectTransform rt;
        private RectTransform panel_3;
        private RectTransform panel_4;

        private RectTransform cacheImageParent;

        private float distance;
        /// <summary>
        /// One cached wait object is reused for every frame.
        /// </summary>
        private WaitForSeconds seconds;
        private byte aniIndex;

        private void Awake()
        {
            rt = transform as RectTransform;
            panel_3 = rt.Find("Panel_1/Panel_3") as RectTransform;
            panel_4 = rt.Find("Panel_2/Panel_4") as RectTransform;
            cacheImageParent = rt.Find("Images") as RectTransform;
            seconds = new WaitForSeconds(0.1f);
        }

        private void OnEnable()
        {
            name = "Skill_3211003_Special";
            StartCoroutine(PlayArrowAnimation());
        }

        private void OnDisable()
        {
            name += "_Idle";
        }

        private void Update()
        {
            // At 60 fps each step is about 8.3 units down; 150 / 500 means the limit is passed
            // after roughly 0.3 s.
            float y = -500f * Time.deltaTime;
            panel_3.Translate(0, y, 0);
            panel_4.Translate(0, y, 0);
            distance += Mathf.Abs(y);
            if (distance > 150)
            {
                panel_3.anchoredPosition = Vector2.zero;
                panel_4.anchoredPosition = Vector2.zero;
                distance = 0;
                gameObject.SetActive(false);
            }
        }

        IEnumerator PlayArrowAnimation()
        {
            // Wrapping at childCount loops the frames indefinitely.
            if (aniIndex >= cacheImageParent.childCount)
            {
                aniIndex = 0;
            }
            RectTransform aniCache = cacheImageParent.GetChild(aniIndex) as RectTransform;
            Vector2 sizeDelta = aniCache.sizeDelta;
            Vector2 anchoredPosition = aniCache.anchoredPosition;
            Image aniImage = aniCache.GetComponent<Image>();

            // Both panels receive the same frame so the arrows stay in step.
            foreach (Image image in panel_3.GetComponentsInChildren<Image>())
            {
                RectTransform imageRt = image.transform as RectTransform;
                image.sprite = aniImage.sprite;
                imageRt.sizeDelta = sizeDelta;
                imageRt.anchoredPosition = anchoredPosition;
            }
            foreach (Image image in panel_4.GetComponentsInChildren<Image>())
            {
                RectTransform imageRt = image.transform as RectTransform;
                image.sprite = aniImage.sprite;
                imageRt.sizeDelta = sizeDelta;
                imageRt.anchoredPosition = anchoredPosition;
            }
            aniIndex++;
            yield return seconds;
            StartCoroutine(PlayArrowAnimation());
        }
    }
}
