using UnityEngine;

namespace PeltaRen
{
    /// <summary>On a dragged icon: keeps it under the pointer and remembers what is dragged and from where.</summary>
    public class FollowMouseMove : MonoBehaviour
    {
        /// <summary>Item or equip id being dragged.</summary>
        public int id;
        /// <summary>Its inventory position.</summary>
        public short position;
        public Vector3 originalPosition;
        /// <summary>The source slot.</summary>
        public RectTransform originalGameObject;

        void Update()
        {
            Vector3 pointer = Input.mousePosition;
            Canvas canvas = GetComponentInParent<Canvas>();
            Camera camera = canvas != null ? canvas.worldCamera : null;
            if (camera != null)
            {
                pointer.z = camera.WorldToScreenPoint(transform.position).z;
                transform.position = camera.ScreenToWorldPoint(pointer);
            }
            else
            {
                transform.position = new Vector3(pointer.x, pointer.y, transform.position.z);
            }
        }
    }
}
