/*
 * Slides two panels upward at 500 units per second. After more than 150 units, it resets them to
 * the origin and deactivates, and the name gains _Idle while disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class Skill_3211004_Special : MonoBehaviour
    {
        private RectTransform rt;
        private RectTransform panel_3;
        private RectTransform panel_4;
        private float distance;

        private void Awake()
        {
            rt = transform as RectTransform;
            panel_3 = rt.Find("Panel_1/Panel_3") as RectTransform;
            panel_4 = rt.Find("Panel_2/Panel_4") as RectTransform;
        }

        private void OnEnable()
        {
            name = "Skill_3211004_Special";
        }

        private void OnDisable()
        {
            name += "_Idle";
        }

        private void Update()
        {
            float y = 500f * Time.deltaTime;
            panel_3.Translate(0, y, 0);
            panel_4.Translate(0, y, 0);
            // The absolute value lets the same limit work for this upward movement.
            distance += Mathf.Abs(y);
            if (distance > 150)
            {
                panel_3.anchoredPosition = Vector2.zero;
                panel_4.anchoredPosition = Vector2.zero;
                distance = 0;
                gameObject.SetActive(false);
            }
        }
    }
}
