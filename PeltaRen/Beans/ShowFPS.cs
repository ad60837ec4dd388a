using UnityEngine;

namespace PeltaRen
{
    /// <summary>Measures frames per second of game time; the result is in the static Fps.</summary>
    public class ShowFPS : MonoBehaviour
    {
        public static float Fps;

        int frames;
        float elapsed;

        void Update()
        {
            frames++;
            elapsed += Time.unscaledDeltaTime;
            if (elapsed >= 1f)
            {
                Fps = frames / elapsed;
                frames = 0;
                elapsed = 0f;
            }
        }
    }
}
