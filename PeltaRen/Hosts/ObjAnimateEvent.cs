using UnityEngine;

namespace PeltaRen
{
    /// <summary>A map-object image node: receives the frame AnimationEvents and hands them to HotFix_Project.ObjAnimateEvent.</summary>
    public class ObjAnimateEvent : MonoBehaviour
    {
        public object hotFixEx;
        /// <summary>The image node it drives.</summary>
        public string nodeName;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.ObjAnimateEvent", this);
        }

        public void ChangeImage(AnimationEvent animationEvent) => HotFix.Call(hotFixEx, "ChangeImage", animationEvent);

        public void NoAction() => HotFix.Call(hotFixEx, "NoAction");
    }
}
