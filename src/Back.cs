/*
 * Keeps scrolling backgrounds in step with the main camera. Back wraps a PeltaRen.Back and stores
 * itself in that object's hotFixEx field. BackSyncCamera, a component on the same GameObject,
 * passes the camera position to PeltaRen.GyUtils.BackSyncCamera on every physics step. Its saved
 * previous position, offsets and back offset go by ref, so the helper carries them from one step
 * to the next.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class Back
    {
        public bool flip = false;

        public BackSyncCamera BackSyncCamera { get { return backSyncCamera; } }

        private PeltaRen.Back gyBack;
        private BackSyncCamera backSyncCamera;

        /// <summary>
        /// Links both ways: after construction, gyBack.hotFixEx points back at this wrapper.
        /// </summary>
        public Back(PeltaRen.Back gyBack)
        {
             this.gyBack = gyBack;
            gyBack.hotFixEx = this;
        }

        void Start()
        {
            backSyncCamera = gyBack.gameObject.AddComponent<BackSyncCamera>();
        }
    }

    public class BackSyncCamera : MonoBehaviour
    {
        PeltaRen.Back back;
        Transform cameraTransform;
        CameraMove cameraMove;
        Vector3 preCameraPosition;
        float offsetX;
        float offsetY;
        Vector3 backOffset;

        Vector2 viewportSizeHalf;

        void Start()
        {
            back = GetComponent<PeltaRen.Back>();
            cameraTransform = Camera.main.transform;
            cameraMove = cameraTransform.GetComponent<CameraMove>();
            preCameraPosition = cameraTransform.position;
            backOffset = Vector3.zero;
            viewportSizeHalf = MapLoader.viewportSize / 2;
        }

        Vector3 cameraPosition;
        float preSyncTime;
        private void FixedUpdate()
        {
            if (PeltaRen.GlobalCache.MapId < 0) { return; }
            cameraPosition = cameraTransform.position;
            if (preCameraPosition == cameraPosition)
            {
                // The first 101 still steps nudge every time. The next six are spaced at least 0.5
                // seconds of Time.time apart, and after that a still camera triggers no sync at
                // all. A moving camera still syncs but does not reset count, so the sbyte stays at
                // 107.
                if (count > 100)
                {
                    float time = Time.time;
                    if (time - preSyncTime < 0.5f) { return; }
                    preSyncTime = time;
                    if (count > 106)
                    {
                        return;
                    }
                }
                count++;
                //如果前后的相机焦点一样则后面所有背景都不会动, 为了让所有的背景都正常偏移，则自动让相机偏移1像素再偏移回去
                if (offset)
                {
                    preCameraPosition.x = cameraPosition.x + 1;
                    preCameraPosition.y = cameraPosition.y + 1;
                }
                else
                {
                    preCameraPosition.x = cameraPosition.x - 1;
                    preCameraPosition.y = cameraPosition.y - 1;
                }
                offset = !offset;
                Sync();
                return;
            }
            Sync();
        }

        bool offset = false;
        sbyte count = 0;

        public void Sync()
        {
            PeltaRen.GyUtils.BackSyncCamera(back, viewportSizeHalf, cameraPosition, ref preCameraPosition, ref offsetX, ref offsetY, ref backOffset);
        }
    }
}
