/*
 * Shows an animated tile for two seconds after each enable. UnActive hides the object after 2 s.
 * Meanwhile PlayAniamtion copies the sprite, size and position of the next child of Images onto a
 * single image node every 0.095 s, looping over the children. The frame index is kept across
 * disabling, so a later enable resumes the cycle mid-way.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class Skill_3111003_Tile : MonoBehaviour
    {
        private byte aniIndex;

        private RectTransform rt;
        private RectTransform imageNode;
        private RectTransform cacheImageParent;

        private WaitForSeconds seconds;

        private void Awake()
        {
            rt = transform as RectTransform; 
            imageNode = rt.Find("Panel_1/Panel_3/F/Image") as RectTransform;
            cacheImageParent = rt.Find("Images") as RectTransform;
            // At 0.095 s per frame, about 21 frames appear before the two-second timeout.
            seconds = new WaitForSeconds(0.095f);
        }

        private void OnEnable()
        {
            name = "Skill_3111003_Tile";
            StartCoroutine(UnActive());
            StartCoroutine(PlayAniamtion());
        }

        private void OnDisable()
        {
            name += "_Idle";
        }

        IEnumerator UnActive()
        {
            yield return new WaitForSeconds(2);
            gameObject.SetActive(false);
        }

        IEnumerator PlayAniamtion()
        {
            // Wrapping at childCount loops the frames.
            if(aniIndex >= cacheImageParent.childCount)
            {
                aniIndex = 0;
            }
            RectTransform aniCache = cacheImageParent.GetChild(aniIndex) as RectTransform;
            Vector2 sizeDelta = aniCache.sizeDelta;
            Vector2 anchoredPosition = aniCache.anchoredPosition;
            Image aniImage = aniCache.GetComponent<Image>();

            imageNode.GetComponent<Image>().sprite = aniImage.sprite;
            imageNode.sizeDelta = sizeDelta;
            imageNode.anchoredPosition = anchoredPosition;

            aniIndex++;

            // When UnActive deactivates the object, this coroutine stops with it.
            yield return seconds;
            StartCoroutine(PlayAniamtion());
        }
    }
}
