using UnityEngine;

namespace PeltaRen
{
    /// <summary>
    /// Marks the level-up button of a SkillItem prefab. The hot-fix code finds it, destroys it and adds
    /// HotFix_Project.SkillLevelUp (which sends the request) in its place, so it does nothing itself.
    /// </summary>
    public class SkillLevelUp : MonoBehaviour
    {
    }
}
