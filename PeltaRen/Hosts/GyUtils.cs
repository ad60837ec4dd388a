using UnityEngine;

namespace PeltaRen
{
    /// <summary>
    /// The main assembly's utility singleton: the MonoBehaviour on which hot-fix coroutines run,
    /// plus the few helpers the hot-fix code calls on it.
    /// </summary>
    public class GyUtils : MonoBehaviour
    {
        private static GyUtils instance;

        /// <summary>The singleton (the first one awoken, e.g. on "Init" of the start scene); its object survives scene loads.
        /// Created on a GameObject "GyUtils" when none is alive.</summary>
        public static GyUtils Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("GyUtils");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<GyUtils>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

        /// <summary>Shows a message to the player (logged).</summary>
        public void AlertBlueOK(string text)
        {
            Debug.Log("AlertBlueOK: " + text);
        }

        /// <summary>
        /// One parallax step of a map background after the camera moved from prevCameraPos to cameraPos.
        /// The back follows the camera by (100 + rx) / 100 horizontally and (100 + ry) / 100 vertically
        /// (rx = -100 stays with the map, 0 stays on screen); on the axis a scrolling type animates, rx/ry is
        /// its scroll speed and the back stays with the map. Movement is applied in whole pixels: offsetX/offsetY
        /// keep the fractions, backOffset the total applied.
        /// </summary>
        public static void BackSyncCamera(Back back, Vector2 viewportHalf, Vector3 cameraPos, ref Vector3 prevCameraPos,
            ref float offsetX, ref float offsetY, ref Vector3 backOffset)
        {
            Vector3 delta = cameraPos - prevCameraPos;
            prevCameraPos = cameraPos;

            var type = (BackgroundType)back.type;
            bool scrollsX = type == BackgroundType.ScrollingLeftward || type == BackgroundType.ScrollingRightward;
            bool scrollsY = type == BackgroundType.ScrollingUpward || type == BackgroundType.ScrollingDownward;
            offsetX += scrollsX ? 0 : delta.x * (100 + back.rx) / 100f;
            offsetY += scrollsY ? 0 : delta.y * (100 + back.ry) / 100f;

            float stepX = (int)offsetX;
            float stepY = (int)offsetY;
            if (stepX == 0 && stepY == 0)
            {
                return;
            }
            offsetX -= stepX;
            offsetY -= stepY;
            var step = new Vector3(stepX, stepY, 0);
            backOffset += step;
            back.transform.position += step;
        }

        /// <summary>Fills the texture with transparent pixels.</summary>
        public static void ClearColor(Texture2D texture)
        {
            var pixels = new Color[texture.width * texture.height]; // all (0, 0, 0, 0)
            texture.SetPixels(0, 0, texture.width, texture.height, pixels);
        }
    }
}
