/*
 * Pins its Text to the top centre of the parent, 300×24 and 10 units below the top edge. Each
 * frame it compares the cached map id with MapLoader.mapId and requests the map name only when the
 * id has changed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project {
    /// <summary>
    /// 画面上方显示当前地图名称, 切换地图时更新
    /// </summary>
    public class MapNameText : MonoBehaviour {
        Text text;
        /// <summary>
        /// Starting at -1 makes the first Update fetch a name unless MapLoader.mapId is also -1.
        /// </summary>
        int mapId = -1;

        void Start() {
            var rt = transform as RectTransform;
            rt.anchorMin = new Vector2(0.5f, 1);
            rt.anchorMax = new Vector2(0.5f, 1);
            rt.pivot = new Vector2(0.5f, 1);
            rt.sizeDelta = new Vector2(300, 24);
            rt.anchoredPosition = new Vector2(0, -10);
            text = GetComponent<Text>();
            text.alignment = TextAnchor.UpperCenter;
            text.raycastTarget = false;
            text.text = "";
        }

        void Update() {
            if (mapId == MapLoader.mapId) {
                return;
            }
            mapId = MapLoader.mapId;
            GyUtils.Instance.GetMapNameById(mapId, mapName => {
                // The name comes back through a callback, possibly after this component is gone,
                // so the Text is checked first.
                if (null != text) {
                    text.text = mapName;
                }
            });
        }
    }
}
