using UnityEngine;

namespace PeltaRen
{
    /// <summary>A monster's movement state; hosts HotFix_Project.MobMove (Start, Update, FixedUpdate).</summary>
    public class MobMove : MonoBehaviour
    {
        /// <summary>True when this client simulates the mobs of the map.</summary>
        public static bool isMainClient;

        public object hotFixEx;
        public Mob mob;
        public bool isDied;
        public bool isFacingRight;
        public float speed, maxSpeed;
        public bool canPlayMoveAnimation;
        /// <summary>Patrol x-range (min, max).</summary>
        public Vector2 moveRect;
        public RectTransform rectTransform;
        public MobAnimateEvent mobAnimateEvent;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.MobMove", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }

        private void Update()
        {
            HotFix.Call(hotFixEx, "Update");
        }

        private void FixedUpdate()
        {
            HotFix.Call(hotFixEx, "FixedUpdate");
        }
    }
}
