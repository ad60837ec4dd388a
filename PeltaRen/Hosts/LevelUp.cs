/*
 * Acts on pointer down, not on a completed click, so the hot-fix action starts as the press begins
 * and receives this component.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeltaRen
{
    /// <summary>The level-up button: a press runs HotFix_Project.LevelUp.LevelUpAction(this).</summary>
    public class LevelUp : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            HotFix.CallStatic("HotFix_Project.LevelUp", "LevelUpAction", this);
        }
    }
}
