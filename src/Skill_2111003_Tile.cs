/*
 * Names the object Skill_2111003_Tile while it is enabled and appends _Idle when it is disabled.
 */
using UnityEngine;

namespace HotFix_Project
{
    class Skill_2111003_Tile : MonoBehaviour
    {
        private void OnEnable()
        {
            name = "Skill_2111003_Tile";
        }

        private void OnDisable()
        {
            name += "_Idle";
        }
    }
}
