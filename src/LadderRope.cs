/*
 * Places a ladder or rope marker from map coordinates, gives it a trigger collider, then records
 * the footholds at its two ends. Start converts the coordinates with GlobalConstants.VIEW_CENTER
 * and sizes the rect to the span between y1 and y2. It keeps the Image only as a blue editor
 * marker and adds a child container carrying a BoxCollider2D trigger. A delayed callback then
 * raycasts near the top and bottom ends to fill the foothold fields.
 */
using UnityEngine;
using PeltaRen;

namespace HotFix_Project {
    public class LadderRope : MonoBehaviour {
        public bool isLadder;
        public float x;
        public float y1;
        public float y2;


        public float height;

        /// <summary>
        /// Set by the delayed upward ray in Start; stays Vector2.zero with a null foothold when
        /// that ray hits nothing.
        /// </summary>
        public Vector2 topFootholdPoint;
        public PeltaRen.Foothold topFoothold;

        public Vector2 bottomFootholdPoint;
        public PeltaRen.Foothold bottomFoothold;


        void Start()
        {
            topFootholdPoint = Vector2.zero;
            bottomFootholdPoint = Vector2.zero;

            // 修正位置
            float y = Mathf.Min(y1, y2) + GlobalConstants.VIEW_CENTER.y;
            // The smaller of y1 and y2 is the upper end, and negation turns downward map y into
            // upward UI y: y1 = 100, y2 = 300 gives y = -(100 + VIEW_CENTER.y) and a height of
            // 200.
            y = -y;

            float x = this.x + GlobalConstants.VIEW_CENTER.x;

            RectTransform rt = this.transform as RectTransform;
            rt.anchoredPosition = new Vector2(x, y);

            // 修正高度
            height = Mathf.Abs(y2 - y1);
            Vector2 sizeDelta = rt.sizeDelta;

            if (Application.isEditor)
            {
                sizeDelta.x = 1;
            }

            sizeDelta.y = height;
            rt.sizeDelta = sizeDelta;

            UnityEngine.UI.Image image = this.gameObject.GetComponent<UnityEngine.UI.Image>();

            image.color = Color.clear;

            if (Application.isEditor)
            {
                image.color = Color.blue;
            }
            else
            {
                Destroy(image);
            }

            float containerWidth;
            // Ladders get a 10-unit wide trigger and ropes a 2-unit one; both span the full
            // height.
            if (isLadder)
            {
                containerWidth = 10;
            }
            else
            {
                containerWidth = 2;
            }


            GameObject container = GyUtils.Instance.LoadNodeNotImageFromPool(this.gameObject, "Panel");
            BoxCollider2D collider = container.AddComponent<BoxCollider2D>();

            collider.size = new Vector2(containerWidth, height);
            collider.isTrigger = true;

            RectTransform containerTransform = container.transform as RectTransform;

            containerTransform.pivot = new Vector2(0.5f, 0.5f);
            containerTransform.anchorMin = new Vector2(0.5f, 0.5f);
            containerTransform.anchorMax = new Vector2(0.5f, 0.5f);

            containerTransform.sizeDelta = new Vector2(containerWidth, height);

            container.tag = "LadderRope";
            container.layer = 17;

            // The top ray starts 2 below this position and looks up 6, covering from 2 below to 4
            // above the top end; the bottom ray mirrors it from 2 above the bottom end. The
            // single-slot buffer keeps only the first hit, and the rt check stops the callback
            // once the object has been destroyed.
            GyUtils.Instance.StartDelayExecute(delegate ()
            {
                if (null == rt)
                {
                    return;
                }

                RaycastHit2D[] hit = new RaycastHit2D[1];

                Vector2 origin = (Vector2)(this.transform.position + new Vector3(0, -2, 0));
                Vector2 direction = Vector2.up;
                int num = Physics2D.RaycastNonAlloc(origin, direction, hit, 6, 64);

                if (num > 0)
                {
                    RaycastHit2D hit2d = hit[0];

                    topFootholdPoint = hit2d.point;

                    topFoothold = hit2d.transform.GetComponentInParent<PeltaRen.Foothold>();
                }

                origin = (Vector2)(this.transform.position + new Vector3(0, -height, 0) + new Vector3(0, 2, 0));
                direction = Vector2.down;
                num = Physics2D.RaycastNonAlloc(origin, direction, hit, 6, 64);

                if (num > 0)
                {
                    RaycastHit2D hit2d = hit[0];

                    bottomFootholdPoint = hit2d.point;

                    bottomFoothold = hit2d.transform.GetComponentInParent<PeltaRen.Foothold>();
                }
            }, 2);
        }
    }
}
