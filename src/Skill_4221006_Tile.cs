/*
 * Keeps the object named Skill_4221006_Tile from wake and on every enable, and appends _Idle while
 * it is disabled.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class Skill_4221006_Tile : MonoBehaviour
    {
        private void Awake()
        {
            name = "Skill_4221006_Tile";
        }

        private void OnEnable()
        {
            name = "Skill_4221006_Tile";
        }

        private void OnDisable()
        {
            name += "_Idle";
        }
    }
}
