/*
 * Places one map tile from its JSON entry tile and loads its sprite, delaying tiles that are far
 * from the local player. LoadImage decides when to load. LoadImage_0 fetches the tile set's JSON,
 * reads origin and z, and reorders this node among its siblings by z. It then assigns the sprite
 * from the static spritesCache, the tile set's atlas or an http fetch. Every sibling under the
 * same parent must carry a LayerTileRender, because the reorder reads each one's z.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.U2D;
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;

namespace HotFix_Project {
    public class LayerTileRender : MonoBehaviour {
        /// <summary>
        /// Shared by all tiles and keyed by full image path.
        /// </summary>
        public static readonly Dictionary<string, Sprite> spritesCache = new Dictionary<string, Sprite>();
        public JSONObject tile;
        public string linkName;
        //图像Z
        public short z;
        private RectTransform rt;
        
        void Start() {
            Vector2 pos = (Vector2)tile;
            rt = transform as RectTransform;

            //>>>>修改锚点，让图像位置摆放准确
            Vector2 anchoredPosition = pos + GlobalConstants.VIEW_CENTER;
            anchoredPosition = new Vector2(anchoredPosition.x, anchoredPosition.y);
            anchoredPosition.y = -anchoredPosition.y; //反
            rt.anchoredPosition = anchoredPosition;

            LoadImage();
        }

        void LoadImage() {
            // A negative mapId loads at once, without the distance check.
            if (MapLoader.mapId < 0) {
                LoadImage_0();
                return;
            }

            //优先加载玩家周围一定距离/屏幕的物体
            GameObject player = GyUtils.Instance.FindMyPlayer();
            if (null == player) { //理论上不可能为null
                //等待
                GyUtils.Instance.StartDelayExecute(() => {
                    LoadImage();
                }, 0.2F);
                return;
            }

            Vector3 tmpPos = rt.position;
            var distance = Vector3.Distance(player.transform.position, tmpPos);
            float width = MapLoader.viewportSize.x;
            if (distance < width) {
                LoadImage_0();
                return;
            }

            // The delay grows with the distance beyond one viewport width: distance 1500 with
            // width 1000 waits (1500 - 1000) / 500 = 1.
            float time = Mathf.Abs(distance - width) / 500;
            GyUtils.Instance.StartDelayExecute(() => {
                LoadImage_0();
            }, time);
        }

        void LoadImage_0() {
            // Stops when the tile was destroyed while waiting.
            if (null == rt) {
                return;
            }

            var u = (string)tile["u"];
            var no = (short)tile["no"];
            var zM = (short)tile["zM"];

            var tileLinkPath = "/Map/Tile/" + linkName + ".img.xml";
            var imagePath = string.Format("/Map/Tile/{0}/{1}.{2}.png", linkName, u, no);
            GyUtils.Instance.GetJSON(tileLinkPath, tileLink => {
                if (null == this) {
                    return;
                }

                var childImageName = u + "." + no;
                var arr = tileLink[u][no];

                // The object cast forces a plain reference check, bypassing any == overload on
                // JSONObject.
                if ((object)arr == null) {
                    Debug.LogError(tileLinkPath + "   " + childImageName);
                    return;
                }
                Vector2 origin = (Vector2)arr["origin"];
                //修改Y,不反,x需要反过来
                origin.x = -origin.x;

                var zJSONObject = arr["z"];
                // A z in the tile set's entry replaces the z already set on this component.
                if (null != (object)zJSONObject) {
                    z = (short)zJSONObject;
                }

                var parentTransform = transform.parent;
                // Each pass moves this tile to one index below the first sibling with a larger z;
                // a second pass settles cases that one pass leaves out of order. For example, with
                // siblings z 0 and 5 followed by this tile at 2, pass one moves it to index 0 and
                // pass two to index 1, giving 0, 2, 5.
                for (int j = 0; j < 2; j++) {//解决平台1 2 的遮挡问题
                    for (int i = 0, len = parentTransform.childCount; i < len; i++) {
                        var childTransform = parentTransform.GetChild(i);
                        var childLayerTileRender = childTransform.GetComponent<LayerTileRender>();//子物体的z
                        //当前物体的Z小于该子物体的Z时，插到该子物体之前
                        if (z < childLayerTileRender.z) {
                            var siblingIndex = childTransform.GetSiblingIndex();
                            transform.SetSiblingIndex(siblingIndex > 0 ? siblingIndex - 1 : siblingIndex);
                            break;
                        }
                    }
                }

                // The child must still be named Image. It is then renamed to u.no, the same name
                // looked up in the atlas.
                var childImage = transform.Find("Image").gameObject;
                childImage.name = childImageName;
                var childImageTransform = childImage.transform as RectTransform;
                var image = childImage.GetComponent<Image>();
                childImageTransform.anchoredPosition = new Vector2(origin.x, origin.y);
                if (spritesCache.TryGetValue(imagePath, out Sprite s)) {
                    image.sprite = s;
                    image.SetNativeSize();
                } else {
                    // On a cache miss, the atlas is tried first, then an http fetch when the atlas
                    // or the named sprite is missing. Every successful path stores the sprite in
                    // spritesCache.
                    GyUtils.LoadResourcesAsync<SpriteAtlas>("SpriteAtlas/Map/Tile/" + linkName, spriteAtlas => {
                        if (null == image) {
                            return;
                        }

                        if (null == spriteAtlas) {
                            GyUtils.Instance.GetImage("http" + imagePath, spriteHttp => {
                                if (null == image) {
                                    return;
                                }

                                image.sprite = spriteHttp;
                                image.SetNativeSize();
                                spritesCache[imagePath] = spriteHttp;
                            });

                            return;
                        }

                        var sprite = spriteAtlas.GetSprite(childImageName);
                        if (null == sprite) {
                            GyUtils.Instance.GetImage("http" + imagePath, spriteHttp => {
                                if (null == image) {
                                    return;
                                }

                                image.sprite = spriteHttp;
                                image.SetNativeSize();
                                spritesCache[imagePath] = spriteHttp;
                            });

                            return;
                        }

                        image.sprite = sprite;
                        image.SetNativeSize();
                        spritesCache[imagePath] = sprite;
                    });
                }
            }, true);
        }
    }
}
