/*
 * Wraps a PeltaRen.Foothold and, in Start, lays it out from its endpoints x1,y1 and x2,y2. It
 * positions and sizes the RectTransform, classifies the segment as wall, slope or flat, and builds
 * a child Panel with a BoxCollider2D on the Foothold layer. Walls with a missing neighbour link
 * are checked against the other neighbour for isPlatformEdgeWall. The static MapLowestY follows
 * the lowest non-wall point.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project {
    public class Foothold {
        public const int LEFT_MOST_INDEX = 4094;
        public const int RIGHT_MOST_INDEX = 4095;
        public bool isPlatformEdgeWall;
        public PeltaRen.Foothold gyFoothold;

        public Foothold(PeltaRen.Foothold gyFoothold) {
            // Back-reference so the PeltaRen.Foothold can reach this wrapper.
            gyFoothold.hotFixEx = this;
            this.gyFoothold = gyFoothold;
        }

        void Start() {
            // Position uses the smaller endpoint coordinate on each axis, shifted by VIEW_CENTER,
            // with y negated after the shift.
            gyFoothold.x = (short)(Mathf.Min(gyFoothold.x1, gyFoothold.x2) + GlobalConstants.VIEW_CENTER.x);
            gyFoothold.y = (short)(-(Mathf.Min(gyFoothold.y1, gyFoothold.y2) + GlobalConstants.VIEW_CENTER.y));

            RectTransform rt = (RectTransform)gyFoothold.transform;
            rt.anchoredPosition = new Vector2(gyFoothold.x, gyFoothold.y);

            gyFoothold.width = Mathf.Abs(gyFoothold.x2 - gyFoothold.x1);
            gyFoothold.height = Mathf.Abs(gyFoothold.y2 - gyFoothold.y1);

            // A width of 1 or less is clamped to 1. If the segment also spans more than 1 in
            // height, it is a wall.
            if (gyFoothold.width <= 1) {
                gyFoothold.width = 1;

                if (gyFoothold.height > 1) {
                    gyFoothold.isWall = true;

                    // With prev below 1, the wall is compared with its next foothold; the else
                    // branch does the same with prev when next is below 1. The wall becomes a
                    // platform edge when its world y is at or above the neighbour's, read when the
                    // delayed call runs.
                    if (gyFoothold.prev < 1) {
                        var nextFh = MapLoader.Instance.footholdList[gyFoothold.next];
                        if (nextFh != null) {
                            GyUtils.Instance.StartDelayExecute(() => {
                                if (null == rt) {
                                    return;
                                }

                                if (nextFh == null) {
                                    return;
                                }

                                if (rt.position.y >= nextFh.gyFoothold.transform.position.y) {
                                    isPlatformEdgeWall = true;
                                }
                            }, 0f);
                        }
                    } else if (gyFoothold.next < 1) {
                        var prevFh = MapLoader.Instance.footholdList[gyFoothold.prev];
                        if (prevFh != null) {
                            GyUtils.Instance.StartDelayExecute(() => {
                                if (null == rt) {
                                    return;
                                }

                                if (prevFh == null) {
                                    return;
                                }

                                if (rt.position.y >= prevFh.gyFoothold.transform.position.y) {
                                    isPlatformEdgeWall = true;
                                }
                            }, 0f);
                        }
                    }
                }
            }

            if (gyFoothold.height <= 1) {
                gyFoothold.height = 1;
            }

            rt.sizeDelta = new Vector2(gyFoothold.width, gyFoothold.height);

            Object.Destroy(gyFoothold.gameObject.GetComponent<Image>());
            GameObject panel;
            // In the editor, the Panel keeps a red image so colliders are visible; other builds
            // get a Panel without an image.
            if (Application.isEditor) {
                panel = GyUtils.Instance.LoadNodeFromPool(gyFoothold.gameObject, "Panel", true);
                panel.GetComponent<Image>().color = Color.red;
            } else {
                panel = GyUtils.Instance.LoadNodeNotImageFromPool(gyFoothold.gameObject, "Panel");
            }

            var boxCollider2D = panel.AddComponent<BoxCollider2D>();
            gyFoothold.isSlope = gyFoothold.width > 1 && gyFoothold.height > 1 && !gyFoothold.isWall;
            // Taken before the slope branch, so y uses the unrotated height.
            var y = gyFoothold.y - gyFoothold.height;
            if (gyFoothold.isSlope) {
                // A slope becomes a rotated bar. Width 30 and height 40 give length 50 and an
                // angle of about 53°, negated when y2 > y1; the bar's height is then set to 1.
                var rad = Mathf.Atan2(gyFoothold.height, gyFoothold.width);
                var angle = rad * 180 / Mathf.PI;
                if (gyFoothold.y2 > gyFoothold.y1) {
                    angle = -angle;
                }

                gyFoothold.width = Mathf.Sqrt(Mathf.Pow(gyFoothold.width, 2) + Mathf.Pow(gyFoothold.height, 2));
                gyFoothold.height = 1;
                panel.transform.Rotate(0, 0, angle);
            }

            boxCollider2D.size = new Vector2(gyFoothold.width, gyFoothold.height);
            RectTransform panelRt = panel.transform as RectTransform;
            panelRt.pivot = new Vector2(0.5f, 0.5f);
            panelRt.anchorMin = new Vector2(0.5f, 0.5f);
            panelRt.anchorMax = new Vector2(0.5f, 0.5f);
            panelRt.sizeDelta = new Vector2(gyFoothold.width, gyFoothold.height);

            panel.layer = LayerMask.NameToLayer("Foothold");

            //平台
            panel.tag = "Foothold";
            // Every non-wall reaches this point with height 1, so flat and sloped footholds become
            // one-way platforms while walls stay solid.
            if (1 == gyFoothold.height) {
                boxCollider2D.usedByEffector = true;
                panel.AddComponent<PlatformEffector2D>();
            }

            // Lowers MapLowestY to 10 below y only when y falls under its current value. For
            // example, y -100 sets it to -110, and a later -105 leaves it unchanged.
            if (!gyFoothold.isWall && PeltaRen.Foothold.MapLowestY > y) {
                PeltaRen.Foothold.MapLowestY = y - 10;
            }

            // The foothold named RightMost schedules ResetCinemachineConfiner through
            // StartDelayExecute with a delay of 1.
            if (gyFoothold.name == "RightMost") {
                GyUtils.Instance.StartDelayExecute(() => {
                    GyUtils.ResetCinemachineConfiner();
                }, 1);
            }
        }
    }
}
