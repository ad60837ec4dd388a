/*
 * Scrolls a background horizontally by a fixed step on each physics tick. Start picks a starting
 * offset from the move direction and from whether the piece is tiled. FixedUpdate then moves it
 * and calls OverLeft or OverRight, which jump it back once it passes a bound, so the scroll loops.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project {
    public class BackgroundHorizontalMove : MonoBehaviour {
        public BackgroundType backgroundType;
        public float speed;
        public bool isHorizontalTiled;
        public Vector2 originPosition;
        public float leftMost;
        public float rightMost;
        float originalWidth;
        float originalWidthDoubleMultiple;
        RectTransform currentRectTransform;
        PeltaRen.Back back;

        void Start() {
            back = transform.parent.GetComponent<PeltaRen.Back>();
            currentRectTransform = transform as RectTransform;

            // Divides speed by 1000 / FPS. With FPS 50 the divisor is 20, so speed 40 becomes 2
            // per FixedUpdate.
            speed /= 1000 / GlobalConstants.FPS;

            if (isHorizontalTiled) {
                var size = currentRectTransform.sizeDelta;
                originalWidth = size.x;
                originalWidthDoubleMultiple = originalWidth * 2;

                // Tiled pieces start one width to the left when moving left, and three widths to
                // the left when moving right. These match the ranges that OverLeft and OverRight
                // wrap within.
                if (speed < 0) {
                    transform.Translate(-originalWidth, 0, 0);
                } else {
                    transform.Translate(-originalWidth * 3, 0, 0);
                }
            } else {
                if (speed < 0) {
                    // Untiled pieces get a bound two cx past the start in the move direction, and
                    // start one cx along that direction.
                    leftMost = currentRectTransform.anchoredPosition.x - back.cx * 2;
                    transform.Translate(-back.cx, 0, 0);
                } else {
                    rightMost = currentRectTransform.anchoredPosition.x + back.cx * 2;
                    transform.Translate(back.cx, 0, 0);
                }
            }
        }

        void FixedUpdate() {
            transform.Translate(speed, 0.0f, 0.0f);

            // Zero speed takes the rightward path.
            if (speed < 0) {
                OverLeft();
            } else {
                OverRight();
            }
        }

        void OverLeft() {
            var anchoredPosition = currentRectTransform.anchoredPosition;
            var x = anchoredPosition.x;
            if (isHorizontalTiled) {
                // Moving left, a tiled x snaps to -width on reaching -2×width: with width 100,
                // reaching -200 snaps to -100.
                if (x <= -originalWidthDoubleMultiple) {
                    anchoredPosition.x = -originalWidth;
                    currentRectTransform.anchoredPosition = anchoredPosition;
                }
            } else {
                if (x <= leftMost) {
                    currentRectTransform.Translate(back.cx, 0, 0);
                }
            }
        }

        void OverRight() {
            var anchoredPosition = currentRectTransform.anchoredPosition;
            var x = anchoredPosition.x;
            if (isHorizontalTiled) {
                // Moving right, a tiled x snaps to -3×width on reaching -2×width: with width 100,
                // reaching -200 snaps to -300.
                if (x >= -originalWidthDoubleMultiple) {
                    anchoredPosition.x = -originalWidth * 3;
                    currentRectTransform.anchoredPosition = anchoredPosition;
                }
            } else {
                if (x >= rightMost) {
                    currentRectTransform.Translate(-back.cx, 0, 0);
                }
            }
        }
    }
}
