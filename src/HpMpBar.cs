/*
 * Builds a small floating HP and MP bar under its parent by cloning the HUD gauges from UICanvas,
 * and animates their fill. Start lays out the node, clones the HP bar and then the MP bar into a
 * vertical layout, and tweens each from empty up to the init values' ratio. Later callers use
 * UpdateCharacterHp and UpdateCharacterMp with explicit start and end fill values from 0 to 1.
 */
using UnityEngine;
using UnityEngine.UI;


namespace HotFix_Project
{
    class HpMpBar : MonoBehaviour
    {
        /// <summary>
        /// Must be set before Start runs, because Start reads them once to compute the first fill
        /// ratios.
        /// </summary>
        public long initHp;
        public long initMaxHp;

        public long initMp;
        public long initMaxMp;

        private Coroutine updateHpCoroutine;
        private Coroutine updateMpCoroutine;

        Image hpBarImage;
        Image mpBarImage;
        void Start()
        {
            GameObject g = gameObject;
            name = "HpMpBar";
            RectTransform rt = transform as RectTransform;
            // Zero anchors, pivot and size place the node's bottom-left corner 70 units above the
            // parent's lower-left corner. The half scale halves the cloned gauges.
            rt.position = rt.parent.position;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = Vector2.zero;
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = new Vector2(0, 70f);
            rt.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            g.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            // The layout stacks children in order, so the HP clone sits above the MP clone, both
            // centred at the bottom.
            VerticalLayoutGroup vlg = g.AddComponent<VerticalLayoutGroup>();
            vlg.childAlignment = TextAnchor.LowerCenter;
            vlg.childControlWidth = false;
            vlg.childForceExpandWidth = false;
            vlg.childForceExpandHeight = false;
            LoadHpBox(g);
            LoadMpBox(g);
            
            // The fill ratio is current over max: 500 of 1000 HP gives 0.5, animated up from 0.
            UpdateCharacterHp(0, initHp * 0.1f / (initMaxHp * 0.1f));
            UpdateCharacterMp(0, initMp * 0.1f / (initMaxMp * 0.1f));
        }

        void LoadHpBox(GameObject g)
        {
            Transform uiCanvas = GameObject.Find("UICanvas").transform;
            Transform hpBarContainerNode = uiCanvas.Find("CharUI/BottomStat/Gauge/HpBar");
            // The clone's own Image is the one whose fillAmount is animated; a child image with
            // the graduation sprite is added on top of it.
            GameObject clone = GyUtils.Instance.InstantiateGameObject(hpBarContainerNode.gameObject, g);
            hpBarImage = clone.GetComponent<Image>();
            Image image = GyUtils.Instance.LoadImageNode(clone).GetComponent<Image>();
            image.sprite = GyUtils.GetGraduationBoxSprite();
            image.SetNativeSize();
        }

        void LoadMpBox(GameObject g)
        {
            Transform uiCanvas = GameObject.Find("UICanvas").transform;
            Transform mpBarContainerNode = uiCanvas.Find("CharUI/BottomStat/Gauge/MpBar");
            GameObject clone = GyUtils.Instance.InstantiateGameObject(mpBarContainerNode.gameObject, g);
            mpBarImage = clone.GetComponent<Image>();
            Image image = GyUtils.Instance.LoadImageNode(clone).GetComponent<Image>();
            image.sprite = GyUtils.GetGraduationBoxSprite();
            image.SetNativeSize();
        }

        /// <summary>
        /// Stops any running HP tween first so two tweens never fight over fillAmount. The new
        /// tween jumps to start, eases to end over 0.3 seconds and clears its handle when done.
        /// </summary>
        public void UpdateCharacterHp(float start, float end)
        {
            if (null != updateHpCoroutine)
            {
                GyUtils.Instance.StopCoroutine(updateHpCoroutine);
            }
            updateHpCoroutine = GyUtils.Instance.Transition((time) =>
            {
                // The bar may be gone before the tween ends; in that case the step does nothing.
                if (null == hpBarImage)
                {
                    return;
                }
                hpBarImage.fillAmount = Mathf.Lerp(start, end, time);
            }, 0.3f, () =>
            {
                updateHpCoroutine = null;
            });
        }

        /// <summary>
        /// Same as UpdateCharacterHp, but for the MP bar and with its own coroutine handle.
        /// </summary>
        public void UpdateCharacterMp(float start, float end)
        {
            if (null != updateMpCoroutine)
            {
                GyUtils.Instance.StopCoroutine(updateMpCoroutine);
            }
            updateMpCoroutine = GyUtils.Instance.Transition((time) =>
            {
                if (null == mpBarImage)
                {
                    return;
                }
                mpBarImage.fillAmount = Mathf.Lerp(start, end, time);
            }, 0.3f, () =>
            {
                updateMpCoroutine = null;
            });
        }

    }
}
