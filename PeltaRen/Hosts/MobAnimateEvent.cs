using UnityEngine;

namespace PeltaRen
{
    /// <summary>The mob image node: receives the frame AnimationEvents and hands them to HotFix_Project.MobAnimateEvent.</summary>
    public class MobAnimateEvent : MonoBehaviour
    {
        public object hotFixEx;
        /// <summary>The frame node now shown ("" before the first, as Unity serializes a public string).</summary>
        public string nodeName = "";
        public MobMove mobMove;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.MobAnimateEvent", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }

        public void ChangeImage(AnimationEvent animationEvent) => HotFix.Call(hotFixEx, "ChangeImage", animationEvent);

        public void NoAction() => HotFix.Call(hotFixEx, "NoAction");
    }
}
