// Stand-in for Unity's Canvas, CanvasGroup, Camera, AudioSource/AudioClip and Material: they keep their settings; nothing is drawn or heard.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    // An orthographic camera looking down +z, unrotated; the screen is Screen.width x Screen.height pixels.
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// Read-only here and always taken from the screen, while Unity's aspect can also be set.
        /// </summary>
        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float vx = 0.5f + (position.x - c.x) / (2f * orthographicSize * aspect);
            float vy = 0.5f + (position.y - c.y) / (2f * orthographicSize);
            return new Vector3(vx * Screen.width, vy * Screen.height, position.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float vx = Screen.width > 0 ? position.x / Screen.width : 0.5f, vy = Screen.height > 0 ? position.y / Screen.height : 0.5f;
            return new Vector3(c.x + (vx - 0.5f) * 2f * orthographicSize * aspect, c.y + (vy - 0.5f) * 2f * orthographicSize, c.z + position.z);
        }

        // The first enabled Camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                    foreach (Camera c in go.GetComponents<Camera>())
                        if (c.isActiveAndEnabled) return c;
                return null;
            }
        }
    }

    public class AudioClip : Object { }

    // Silent: Play only marks it as playing.
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public void Play() { }
    }

    public class Material : Object
    {
        internal Material() { }
    }
}
