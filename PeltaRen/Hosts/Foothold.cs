using UnityEngine;

namespace PeltaRen
{
    /// <summary>One foothold (Wz Map foothold line); hosts HotFix_Project.Foothold, which lays out its collider on Start.</summary>
    public class Foothold : MonoBehaviour
    {
        /// <summary>The lowest foothold y of the map; falling below it respawns the player.</summary>
        public static float MapLowestY;

        public object hotFixEx;

        public bool isWall;
        public bool isSlope;
        public float width, height;
        public short x, y, x1, x2, y1, y2;
        public short prev, next;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.Foothold", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }
    }
}
