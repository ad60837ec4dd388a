using UnityEngine;

namespace PeltaRen
{
    /// <summary>
    /// Keyboard/joystick movement of a player (its GameObject name is the uid); hosts HotFix_Project.PlayerMove,
    /// which reads the input on Update and moves through the CharacterController2D on FixedUpdate.
    /// </summary>
    public class PlayerMove : MonoBehaviour
    {
        public object hotFixEx;
        public CharacterController2D characterController2D;
        public float moveX, moveY;
        public float speedX = 125, speedY = 90;
        public bool jump;
        /// <summary>Until this time, FixedUpdate sends the movement to the server.</summary>
        public float endTime;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.PlayerMove", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }

        private void Update()
        {
            HotFix.Call(hotFixEx, Application.isMobilePlatform ? "UpdateForMobile" : "UpdateForWindows");
        }

        private void FixedUpdate()
        {
            HotFix.Call(hotFixEx, "FixedUpdate");
        }

        public void PlayerMoveSynchronization() => HotFix.Call(hotFixEx, "PlayerMoveSynchronization");
    }
}
