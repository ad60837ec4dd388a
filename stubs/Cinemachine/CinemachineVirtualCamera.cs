// Stand-in for Cinemachine's CinemachineVirtualCamera: a camera rig that tracks its Follow target in x/y and carries lens settings for the brain.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        // Enabled virtual cameras, most recently enabled last (that one is live).
        internal static readonly List<CinemachineVirtualCamera> active = new List<CinemachineVirtualCamera>();

        public Transform Follow;
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 10f };

        private void OnEnable()
        {
            active.Remove(this);
            active.Add(this);
        }

        private void OnDisable()
        {
            active.Remove(this);
        }

        // Moves the rig onto the target, keeping its own depth.
        internal void UpdateCameraState()
        {
            if (Follow == null)
            {
                return;
            }
            Vector3 target = Follow.position;
            transform.position = new Vector3(target.x, target.y, transform.position.z);
        }
    }
}
