using UnityEngine;

namespace PeltaRen
{
    /// <summary>The NPC image node: receives the frame AnimationEvents and hands them to HotFix_Project.NpcAnimateEvent.</summary>
    public class NpcAnimateEvent : MonoBehaviour
    {
        public object hotFixEx;
        /// <summary>The image node it drives.</summary>
        public string nodeName;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.NpcAnimateEvent", this);
        }

        public void ChangeImage(AnimationEvent animationEvent) => HotFix.Call(hotFixEx, "ChangeImage", animationEvent);

        public void NoAction() => HotFix.Call(hotFixEx, "NoAction");
    }
}
