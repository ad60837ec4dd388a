/*
 * Holds the player's movement state as public fields and forwards Awake, Start, FixedUpdate and
 * Move to a hot-fix object built in its own Awake. HotFix.New passes this component as the
 * constructor's one argument, so the hot-fix side can reach these fields. If that type is missing,
 * hotFixEx stays null and every forwarded call returns without effect.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PeltaRen
{
    /// <summary>
    /// The player's ground/ladder movement state; hosts HotFix_Project.CharacterController2D, which does the work in
    /// Awake, Start, FixedUpdate and Move, reading and writing the fields below.
    /// </summary>
    public class CharacterController2D : MonoBehaviour
    {
        public object hotFixEx;

        public CharacterBean characterBean;
        public CharacterLoader characterLoader;
        public PlayerMove playerMove;

        public Rigidbody2D CharRigidbody2D;
        public CapsuleCollider2D FhCollider2D;
        public RectTransform groundCheck;
        public RectTransform myTransform;
        public int groundMask;
        public Vector2 groundedBox = new Vector2(20f, 4f);

        public UnityEvent OnLandEvent;
        public UnityEvent OnAirEvent;

        public bool isGrounded, isJumping, isWalking, isClimbing;
        public bool canClimb, canClimbUp, canClimbDown, canAirControl, canJumpDown;
        public float nextGroundCheckTime;
        public float nextGroundCheckLag = 0.2f;
        public float jumpVelocity = 555f;

        public bool isOnLadderRope;
        /// <summary>
        /// The property and the field share one value, so code may use either.
        /// </summary>
        public bool IsOnLadderRope { get => isOnLadderRope; set => isOnLadderRope = value; }

        /// <summary>True for a ladder, false for a rope.</summary>
        public bool isLadderOrRope;
        public bool IsLadderOrRope { get => isLadderOrRope; set => isLadderOrRope = value; }

        public bool isFacingRight;
        public bool IsFacingRight { get => isFacingRight; set => isFacingRight = value; }

        /// <summary>The portal the player stands at, or null.</summary>
        public GameObject ClosestPortal;

        private void Awake()
        {
            // Must come before the forwarded Awake, because HotFix.Call returns at once on a null
            // target.
            hotFixEx = HotFix.New("HotFix_Project.CharacterController2D", this);
            HotFix.Call(hotFixEx, "Awake");
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }

        private void FixedUpdate()
        {
            HotFix.Call(hotFixEx, "FixedUpdate");
        }

        /// <summary>
        /// All five values are always passed, optional ones included. The hot-fix Move therefore
        /// needs at least five parameters of matching types, since HotFix.Match rejects a call that
        /// has more arguments than parameters.
        /// </summary>
        public void Move(float x, float y, bool jump, bool playJumpSound = true, bool groundedFlip = true)
        {
            HotFix.Call(hotFixEx, "Move", x, y, jump, playJumpSound, groundedFlip);
        }
    }
}
