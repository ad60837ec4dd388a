/*
 * Holds one mob animation frame's node name, image path, origin, invincibility flag and two values
 * defaulting to -1, printable as JSON.
 */
namespace HotFix_Project
{
    using UnityEngine;

    public class MobSingleAnimateFrameData
    {
        public string nodeName;

        public string imagePath;

        public Vector2 origin;

        public bool isInvincible;

        public float a0 = -1;

        public float a1 = -1;

        public override string ToString()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
