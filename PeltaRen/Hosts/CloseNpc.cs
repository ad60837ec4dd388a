using UnityEngine;

namespace PeltaRen
{
    /// <summary>Close button of an NPC talk box (with a ButtonEffect); hosts HotFix_Project.CloseNpc.</summary>
    public class CloseNpc : MonoBehaviour
    {
        public object hotFixEx;

        /// <summary>The talk box destroyed on click.</summary>
        public GameObject needClosePanel;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.CloseNpc", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }
    }
}
