using UnityEngine;

namespace PeltaRen
{
    /// <summary>
    /// In the login scene: its Start builds the login map through the hot-fix HotFix_Project.StartLaunch.LoadLoginMap
    /// (login background, login UI, cameras, saved account).
    /// </summary>
    public class LoginLaunch : MonoBehaviour
    {
        private void Start()
        {
            HotFix.CallStatic("HotFix_Project.StartLaunch", "LoadLoginMap");
        }
    }
}
