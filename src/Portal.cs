/*
 * Places a map portal from its serialized fields and sets it up by type. Every listed type gets a
 * trigger collider on the Portal layer, and the animated and effect types also get a minimap
 * marker and a PortalAnimateFrame fed from MapHelper data. The x and y fields are map coordinates
 * that are offset by the view center, with y flipped for UI space.
 */
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;

namespace HotFix_Project
{
    public class Portal : MonoBehaviour
    {

        public string index;
        public string pn;
        public byte pt;
        public float x;
        public float y;
        public int tm;
        public string tn;

        // Use this for initialization
        void Start()
        {
            RectTransform rect = transform as RectTransform;
            // The position is applied when pt is 0 or either coordinate is non-zero, so a portal
            // of a non-zero type at (0, 0) keeps its existing position.
            if (0 == pt || 0 != x || 0 != y)
            {
                // For example, x 100 and y 50 with a view center of (400, 300) give
                // anchoredPosition (500, -350).
                rect.anchoredPosition = new Vector2(x + GlobalConstants.VIEW_CENTER.x, -(y + GlobalConstants.VIEW_CENTER.y));
            }

            // Types not listed here get neither a collider nor an animation.
            switch (pt)
            {
                case (byte)PortalType.AREA:
                case (byte)PortalType.AREA_USE_BUTTON:
                case (byte)PortalType.AREA_USE_BUTTON_1:
                case (byte)PortalType.TIMING_OPEN_WALL:
                    {
                        AttachCollider();
                    }
                    break;
                case (byte)PortalType.AREA_USE_BUTTON_ANIMATED:
                case (byte)PortalType.AREA_EFFECT:
                case (byte)PortalType.AREA_EFFECT_1:
                    {
                        AttachCollider();
                        ShowPortal();
                    }
                    break;
                case (byte)PortalType.UPRIGHT_USE_BUTTON:
                    {
                        AttachCollider();
                    }
                    break;
            }
        }

        private void AttachCollider()
        {
            this.gameObject.layer = LayerMask.NameToLayer("Portal");
            this.tag = "Portal";
            // Adds a new collider on each call; the 60 by 100 box is raised 30 units above the
            // anchor.
            BoxCollider2D portalCollider = gameObject.AddComponent<BoxCollider2D>();
            portalCollider.isTrigger = true;
            portalCollider.offset = new Vector2(0, 30);
            portalCollider.size = new Vector2(60, 100);
        }

        private void ShowPortal()
        {
            LoadMiniMapPortal();

            GyUtils.Instance.GetJSON("/Map/MapHelper.img.xml", delegate (JSONObject mapHelper)
            {
                PortalAnimateFrame portalAnimateFrame = this.gameObject.AddComponent<PortalAnimateFrame>();
                // The PortalAnimateFrame is added only once the JSON arrives, with its frames
                // taken from portal/game/pv.
                portalAnimateFrame.aniArr = mapHelper["portal"]["game"]["pv"];
            }, true);
        }

        private void LoadMiniMapPortal()
        {
            // No marker is made when the map has no minimap or when CharUI is not found under
            // UICanvas.
            if (!MapLoader.isHaveMiniMap)
            {
                return;
            }

            GameObject uiCanvas = GameObject.Find("UICanvas");

            Transform charUITransform = uiCanvas.transform.Find("CharUI");

            if (null == charUITransform)
            {
                return;
            }

            RectTransform miniMapImage = charUITransform.Find("MiniMapPanel").Find("MapMask/MiniMapImage") as RectTransform;
            GameObject gameObject = GyUtils.Instance.LoadImageNode(miniMapImage, this.pn);
            RectTransform rect = gameObject.transform as RectTransform;
            rect.pivot = new Vector2(0.5f, 0F);
            // The marker's pivot is its bottom centre; its position scales x and y by the minimap
            // scales, flips y and subtracts the minimap origin, so x 200, scale 0.1 and origin x 5
            // give 15.
            rect.anchoredPosition = -MapLoader.miniMapOrigin + new Vector2(x * MapLoader.miniMapScaleX, -y * MapLoader.miniMapScaleY);


            Image image = gameObject.GetComponent<Image>();
            MapLoader.minimapSpriteAtlas.GetImage("/Map/MapHelper/minimap.portal.png", delegate (Sprite sprite)
            {
                if (null == image) { return; }
                image.sprite = sprite;
                image.SetNativeSize();
            }); // can not use 'return sprite' here!
        }
    }
}
