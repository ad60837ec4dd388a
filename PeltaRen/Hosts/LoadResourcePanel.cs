using UnityEngine;
using UnityEngine.UI;

namespace PeltaRen
{
    /// <summary>
    /// The boot panel and the program's start component: its Start hands itself to
    /// HotFix_Project.LoadResourcePanel.StartLoadResource, which checks and downloads the resources,
    /// shows progress in the fields below and then opens the login scene.
    /// </summary>
    public class LoadResourcePanel : MonoBehaviour
    {
        public Text label;
        public Text percent;
        public Text totalCount;
        public Image loadingBar;

        private void Start()
        {
            HotFix.CallStatic("HotFix_Project.LoadResourcePanel", "StartLoadResource", this);
        }
    }
}
