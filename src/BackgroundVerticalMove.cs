/*
 * Scrolls a background vertically each rendered frame. Start scales and negates speed, and shifts
 * tiled pieces down by one height. Update then moves the piece, and once it passes topMost or
 * bottomMost, steps it back by the parent Back's cy.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project {
    public class BackgroundVerticalMove : MonoBehaviour {
        public BackgroundType backgroundType;
        public float speed;
        public bool isVerticalTiled;
        public Vector2 originPosition;
        public float topMost;
        public float bottomMost;
        float originalHeight;
        float originalHeightDoubleMultiple;

        void Start() {
            // Same scaling as the horizontal mover: speed divided by 1000 / FPS.
            speed /= 1000 / GlobalConstants.FPS;
            speed = -speed; //服务器配置的方向与屏幕方向相反，在此反转

            if (isVerticalTiled) {
                var size = (transform as RectTransform).sizeDelta;
                originalHeight = size.y;
                originalHeightDoubleMultiple = originalHeight * 2;
                transform.Translate(0, -originalHeight, 0);
            }
        }

        void Update() {
            transform.Translate(0.0f, speed, 0.0f);

            // Positive speed moves up and checks topMost; zero or negative speed checks
            // bottomMost. Both bounds are public fields that Start does not compute.
            if (speed > 0) {
                OverTop();
            } else {
                OverBottom();
            }
        }

        void OverTop() {
            RectTransform rt = transform as RectTransform;
            if (rt.anchoredPosition.y >= topMost) {
                var back = transform.parent.GetComponent<PeltaRen.Back>();
                rt.Translate(0, -back.cy, 0);
            }
        }

        void OverBottom() {
            RectTransform rt = transform as RectTransform;
            if (rt.anchoredPosition.y <= bottomMost) {
                var back = transform.parent.GetComponent<PeltaRen.Back>();
                rt.Translate(0, back.cy, 0);
            }
        }
    }
}
