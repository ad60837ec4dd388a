// Stand-in for Cinemachine's CinemachineBrain: while enabled, puts its camera where the live virtual camera is, after all Updates.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
        private void LateUpdate()
        {
            int count = CinemachineVirtualCamera.active.Count;
            if (count == 0)
            {
                return;
            }
            CinemachineVirtualCamera vcam = CinemachineVirtualCamera.active[count - 1];
            vcam.UpdateCameraState();
            transform.position = vcam.transform.position;
        }
    }
}
