/*
 * Moves its parent horizontally back and forth when moveType is 1, over a span of twice moveW
 * centred on where it was placed, and puts this object on the MAP_OBSTACLE layer.
 */
using UnityEngine;
using PeltaRen;

namespace HotFix_Project
{
    /// <summary>
    /// 移动障碍物
    /// </summary>
    class Trap : MonoBehaviour
    {
        public int damage;

        public int moveType;

        public float moveW;

        /// <summary>
        /// Twice moveW; movedDistance runs between 0 and this, with the sign following moveW.
        /// </summary>
        private float maxDistance;

        private float movedDistance;

        private float direction;

        private void Awake()
        {
            direction = 1;
        }

        private void Start()
        {
            // Shifts the parent back by moveW first, so the travel is centred on its placed
            // position.
            transform.parent.Translate(-moveW, 0, 0);
            maxDistance = moveW;
            maxDistance *= 2;
            gameObject.layer = (int)EmLayerMask.MAP_OBSTACLE;
        }

        private void FixedUpdate()
        {
            if (1 == moveType)
            {
                // With moveW 50 the parent moves 50 units per second in +x, turns back once
                // movedDistance passes 100 and again once it drops below 0; a negative moveW runs
                // the same path mirrored, from 0 down to -100.
                if (moveW < 0)
                {
                    if (movedDistance < maxDistance)
                    {
                        direction = -1;
                    }
                    else if (movedDistance > 0)
                    {
                        direction = 1;
                    }
                }
                else
                {
                    if (movedDistance > maxDistance)
                    {
                        direction = -1;
                    }
                    else if (movedDistance < 0)
                    {
                        direction = 1;
                    }
                }

                var distance = moveW * Time.fixedDeltaTime * direction;
                transform.parent.Translate(distance, 0, 0);
                movedDistance += distance;
            }
        }
    }
}
