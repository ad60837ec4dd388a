using UnityEngine;

namespace PeltaRen
{
    /// <summary>One map background entry (Wz Map/Back data); hosts HotFix_Project.Back, which adds the camera sync.</summary>
    public class Back : MonoBehaviour
    {
        public object hotFixEx;

        public short no, x, y, rx, ry, cx, cy, a;
        public byte type;
        public string bS;
        public bool front, ani;
        public float width, height;
        public Vector2 originPosition;
        public Vector3 originPosition3D;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.Back", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }
    }
}
