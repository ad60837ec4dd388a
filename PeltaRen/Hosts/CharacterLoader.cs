using UnityEngine;

namespace PeltaRen
{
    /// <summary>
    /// The avatar of a character: equipped look ids, current motion, facing and attack state. It renders no art;
    /// the avatar itself is built by HotFix_Project.CharacterLoader, created here when that type exists, which gets
    /// Start and Update and the ChangeMotion/ReloadAll requests. Facing is the rotation of the ActionOffset node:
    /// y = 180 faces right, 0 faces left.
    /// </summary>
    public class CharacterLoader : MonoBehaviour
    {
        public object hotFixEx;
        public CharacterBean characterBean;

        /// <summary>Equipped look ids; -1 or 0 = none.</summary>
        public int skin, face, hair, cap, coat, pants, shoes, weapon;

        /// <summary>An attack animation is running.</summary>
        public bool isAttacking { get; set; }
        public bool IsAttacking => isAttacking;

        /// <summary>The current motion ("stand", "walk", "jump", "ladder", ...).</summary>
        public string characterMotion = "stand";

        /// <summary>The motion's frame is frozen (on a ladder without moving).</summary>
        public bool isPauseMotionAnimate;
        public bool IsPauseMotionAnimate { get => isPauseMotionAnimate; set => isPauseMotionAnimate = value; }

        /// <summary>The avatar body node "ActionOffset".</summary>
        public GameObject actionOffset;

        /// <summary>The weapon's attack sound name; null = look it up again.</summary>
        public string sfx;

        private bool inHotFix; // a request is being handled by the hot-fix object (it may call back here)

        private void Awake()
        {
            if (characterBean == null)
            {
                characterBean = GetComponent<CharacterBean>();
            }
            if (actionOffset == null)
            {
                actionOffset = transform.Find("ActionOffset")?.gameObject;
            }
            hotFixEx = HotFix.New("HotFix_Project.CharacterLoader", this);
        }

        private void Start()
        {
            ActionOffset();
            HotFix.Call(hotFixEx, "Start");
        }

        private void Update()
        {
            HotFix.Call(hotFixEx, "Update");
        }

        public bool IsFacingRight()
        {
            if (actionOffset == null)
            {
                return false;
            }
            float y = ((actionOffset.transform.localEulerAngles.y % 360) + 360) % 360;
            return y > 90 && y < 270;
        }

        public void FaceToLeft()
        {
            ActionOffset().transform.localEulerAngles = Vector3.zero;
        }

        public void FaceToRight()
        {
            ActionOffset().transform.localEulerAngles = new Vector3(0, 180, 0);
        }

        /// <summary>Plays a motion, keeping the current facing.</summary>
        public void ChangeMotion(string motion)
        {
            ChangeMotion(motion, false, IsFacingRight());
        }

        /// <summary>Plays a motion; a new motion ends the pause, the same one keeps it.</summary>
        public void ChangeMotion(string motion, bool isOnce, bool faceRight)
        {
            ToHotFix("ChangeMotion", motion, isOnce, faceRight);
            if (characterMotion != motion)
            {
                isPauseMotionAnimate = false;
            }
            characterMotion = motion;
        }

        /// <summary>Rebuilds the avatar after equipment changes; its motion plays again.</summary>
        public void ReloadAll()
        {
            ToHotFix("ReloadAll");
            isPauseMotionAnimate = false;
        }

        /// <summary>True while the motion is an attack (swing*, stab*, shoot*, proneStab).</summary>
        public bool IsAttackMotion()
        {
            string m = characterMotion ?? "";
            return m.StartsWith("swing") || m.StartsWith("stab") || m.StartsWith("shoot") || m == "proneStab";
        }

        private void ToHotFix(string method, params object[] args)
        {
            if (hotFixEx == null || inHotFix)
            {
                return;
            }
            inHotFix = true;
            try
            {
                HotFix.Call(hotFixEx, method, args);
            }
            finally
            {
                inHotFix = false;
            }
        }

        private GameObject ActionOffset()
        {
            if (actionOffset == null)
            {
                actionOffset = transform.Find("ActionOffset")?.gameObject;
            }
            if (actionOffset == null)
            {
                actionOffset = new GameObject("ActionOffset");
                actionOffset.transform.SetParent(transform);
            }
            return actionOffset;
        }
    }
}
