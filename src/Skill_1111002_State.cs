/*
 * Spins a ring effect. On wake it adds Skill_1111002_StateChild to every child of the state node.
 * Each frame it then turns bg and state in opposite directions, bg at 360 degrees per second and
 * state at 150.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    class Skill_1111002_State : MonoBehaviour
    {
        public sbyte state;
        private RectTransform bg;
        private RectTransform stateRt;

        private void Awake()
        {
            bg = transform.Find("bg") as RectTransform;
            stateRt = transform.Find("state") as RectTransform;

            for (int i = 0, iMax = stateRt.childCount; i < iMax; ++i)
            {
                stateRt.GetChild(i).gameObject.AddComponent<Skill_1111002_StateChild>();
            }
        }

        private void Update()
        {
            bg.Rotate(0, 0, -360f * Time.deltaTime);
            stateRt.Rotate(0, 0, 150f * Time.deltaTime);
        }
    }
}
