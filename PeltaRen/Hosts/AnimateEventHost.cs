using UnityEngine;

namespace PeltaRen
{
    /// <summary>An image node that receives the frame AnimationEvents and hands them to the hot-fix class of the same name (HotFix_Project.{class}).</summary>
    public abstract class AnimateEventHost : MonoBehaviour
    {
        public object hotFixEx;
        /// <summary>The image node it drives.</summary>
        public string nodeName;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project." + GetType().Name, this);
        }

        public void ChangeImage(AnimationEvent animationEvent) => HotFix.Call(hotFixEx, "ChangeImage", animationEvent);

        public void NoAction() => HotFix.Call(hotFixEx, "NoAction");
    }
}
