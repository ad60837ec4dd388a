/*
 * Opens and closes the world map and draws the map spots on it. MapBtWorldMap toggles the panel:
 * it finds the area file whose MapList contains the current map id and instantiates the panel. It
 * then loads that area's JSON and base image and adds a WorldMap component holding the JSON.
 * WorldMap places one spot image per MapList entry, adds hover handlers that show the map name,
 * and runs an arrow animation on the spot holding the current map. WorldMapMouseHoverShowMapName
 * shares one name label across all spots.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class MapBtWorldMap : BaseButton
    {
        /// <summary>
        /// Area ids used as suffixes of the WorldMap{area}.img.xml files, searched in this order.
        /// </summary>
        private static readonly string[] allArea = new[]
            {"000", "010", "011", "012", "020", "021", "030", "031", "040", "050", "060", "070", "080", "090", "100", "150", "151"};

        public override void OnClick()
        {
            // If a panel is already open, the button closes it.
            GameObject worldMapPanelGameObject = GameObject.Find("WorldMapPanel");
            if (null != worldMapPanelGameObject)
            {
                Destroy(worldMapPanelGameObject);
                GyUtils.Instance.PlayResourceAudio("UI/MenuDown");
                return;
            }
            
            string mapAreaId = null;
            var mapId = MapLoader.mapId;
            foreach (var area in allArea)
            {
                // Looks for mapId in every mapNo list of the area's MapList. The return only
                // leaves the callback, and the loop stops once mapAreaId has been set.
                GyUtils.Instance.GetJSON($"/Map/WorldMap/WorldMap{area}.img.xml", root =>
                {
                    var mapLists = root["MapList"].list;
                    foreach (var mapList in mapLists)
                    {
                        var mapNos = mapList["mapNo"].list;
                        foreach (var mapNoJSON in mapNos)
                        {
                            if (mapId == (int) mapNoJSON)
                            {
                                mapAreaId = area;
                                return;
                            }
                        }
                    }
                }, true);
                if (null != mapAreaId)
                {
                    break;
                }
            }

            // If no area lists the current map, an alert is shown and nothing opens.
            if (null == mapAreaId)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("暂无此区域的大地图"));
                return;
            }
            
            GyUtils.Instance.PlayResourceAudio("UI/MenuUp");
            GameObject needPrefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/WorldMapPanel.prefab");
            Transform parent = GameObject.Find("UICanvas").transform.Find("CharUI");

            // If "_TCKCanvas" under "TCK" is present, the panel goes there and its close control
            // is scaled three times; otherwise the panel goes under UICanvas/CharUI.
            var obj = GameObject.Find("TCK").transform.Find("_TCKCanvas");
            if (null != obj)
            {
                worldMapPanelGameObject = GyUtils.Instance.InstantiateGameObject(needPrefab, obj);
                ClosePanel closePanel = worldMapPanelGameObject.GetComponentInChildren<ClosePanel>();
                closePanel.transform.localScale *= 3;
                // The prefab's ClosePanel is swapped for a CloseBtn that points at the whole
                // panel.
                closePanel.gameObject.AddComponent<CloseBtn>().needClosePanel = worldMapPanelGameObject;
                Destroy(closePanel);
            }
            else
            {
                worldMapPanelGameObject = GyUtils.Instance.InstantiateGameObject(needPrefab, parent);
                ClosePanel closePanel = worldMapPanelGameObject.GetComponentInChildren<ClosePanel>();
                closePanel.gameObject.AddComponent<CloseBtn>().needClosePanel = worldMapPanelGameObject;
                Destroy(closePanel);
            }

            GyUtils.Instance.GetJSON($"/Map/WorldMap/WorldMap{mapAreaId}.img.xml", root =>
            {
                // Under isTw the base image comes from "/Map_tw" instead of "/Map".
                GyUtils.Instance.GetImage("/Map"+(GyUtils.isTw?"_tw":"")+$"/WorldMap/WorldMap{mapAreaId}/BaseImg.0.png", sprite =>
                {
                    // The button can close the panel before the image arrives, so a destroyed
                    // panel ends the callback.
                    if (null == worldMapPanelGameObject)
                    {
                        return;
                    }
                    Transform worldMap = worldMapPanelGameObject.transform.Find("WorldMap");
                    var worldMapObj = worldMap.GetComponent<Image>();
                    worldMapObj.sprite = sprite;
                    worldMapObj.SetNativeSize();
                    // root is set right after AddComponent, and Unity runs Start later, so
                    // WorldMap.Start sees it.
                    worldMap.gameObject.AddComponent<WorldMap>().root = root;
                });
            }, true);
        }
    }

    public class WorldMap : MonoBehaviour
    {
        /// <summary>
        /// Offsets of the spot images, indexed by the MapList entry's type, covering types 0 to 3.
        /// </summary>
        private static Vector2[] mapImageOrigins = new[]
        {
            new Vector2(9, 9),
            new Vector2(6, 6),
            new Vector2(9, 9),
            new Vector2(6, 6)
        };
        
        public JSONObject root;

        /// <summary>
        /// Per-frame offsets of the current-position arrow, one for each of its four frames.
        /// </summary>
        private static Vector2[] curPosOrigins = new[]
        {
            new Vector2(9, 42),
            new Vector2(9, 40),
            new Vector2(9, 38),
            new Vector2(9, 36)
        };

        private Text selectedMapName;
        void Start()
        {
            selectedMapName = transform.parent.Find("SelectedMapName").GetComponent<Text>();
            // The base image's origin, used to shift every spot into panel coordinates.
            Vector2 origin = (Vector2) root["BaseImg"]["0"]["origin"];
            var mapLists = root["MapList"];
            var mapId = MapLoader.mapId;
            foreach (var mapList in mapLists.list)
            {
                Vector2 pos = (Vector2) mapList["spot"];
                int type = (int) mapList["type"];
                JSONObject mapNo = mapList["mapNo"];
                MapLoader.minimapSpriteAtlas.GetImage($"/Map/MapHelper/worldMap.mapImage.{type}.png", sprite =>
                {
                    GameObject node = GyUtils.Instance.LoadImageNode(gameObject);
                    var image = node.GetComponent<Image>();
                    image.sprite = sprite;
                    image.SetNativeSize();
                    var mapImageOrigin = mapImageOrigins[type];
                    // For example, with spot (100, 50), type 1 offset (6, 6) and base origin (200,
                    // 150), pos becomes (100, 50) - (-194, -144) = (294, 194); y is then negated
                    // for anchoredPosition, giving (294, -194).
                    pos -= (mapImageOrigin - origin);
                    pos.y = -pos.y;
                    ((RectTransform) node.transform).anchoredPosition = pos;
                    // The node's name and hover map id come from the first mapNo entry, while the
                    // current-map check below looks at all of the entries.
                    image.name = (string)mapNo["0"];
                    node.AddComponent<WorldMapMouseHoverShowMapName>().mapId = (int) mapNo["0"];
                    var mapNos = mapNo.list;
                    foreach (var mapNoJson in mapNos)
                    {
                        if (mapId == (int) mapNoJson)
                        {
                            // Only a spot listing the current map gets a "curPos" child and the
                            // arrow animation.
                            GameObject curPosNode = GyUtils.Instance.LoadImageNode(node);
                            curPosNode.name = "curPos";
                            PlayArrowAnimation(curPosOrigins, mapImageOrigin, curPosNode, 0);
                            break;
                        }
                    }
                });
            }
        }

        private static void PlayArrowAnimation(Vector2[] curPosOrigins, Vector2 org, GameObject curPosNode, int index)
        {
            // Frames wrap back to 0 after the last origin, so the animation loops.
            if (index >= curPosOrigins.Length)
            {
                index = 0;
            }
            MapLoader.minimapSpriteAtlas.GetImage($"/Map/MapHelper/worldMap.curPos.{index}.png", sprite2 =>
            {
                // The chain stops once the arrow node is destroyed, for example when the map
                // closes.
                if (null == curPosNode)
                {
                    return;
                }
                var imageCurPos = curPosNode.GetComponent<Image>();
                imageCurPos.sprite = sprite2;
                imageCurPos.SetNativeSize();
                // For example, frame 0 with offset (6, 6) gives (9, 42) - (6, 6) = (3, 36), and x
                // is flipped to give (-3, 36).
                var off = -org + curPosOrigins[index];
                off.x *= -1;
                ((RectTransform)curPosNode.transform).anchoredPosition = off;
                GyUtils.Instance.StartDelayExecute(() =>
                {
                    // The next frame runs after a delay of 0.1; ++index advances the captured
                    // index before the call.
                    PlayArrowAnimation(curPosOrigins, org, curPosNode, ++index);
                }, 0.1f);
            });
        }
    }

    public class WorldMapMouseHoverShowMapName : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public int mapId;
        public Text selectedMapName;
        private RectTransform rt;
        private RectTransform nameNode;

        void Start()
        {
            rt = transform as RectTransform;
            // The label lives on the spot's grandparent under the name "ShowMapName", so spots
            // after the first reuse it instead of creating another.
            var parent = transform.parent.parent;
            var oldNode = parent.Find("ShowMapName") as RectTransform;
            if (null == oldNode)
            {
                var needPrefab =
                    GyResourceManager.LoadAsset<GameObject>(
                        "Assets/Editor/HotFixResources/Prefabs/Character/CharacterName.prefab");
                nameNode = GyUtils.Instance.InstantiateGameObject(needPrefab, parent).transform as RectTransform;
                nameNode.gameObject.SetActive(false);
                nameNode.name = "ShowMapName";
            }
            else
            {
                nameNode = oldNode;
            }
            // includeInactive is needed because the label is created hidden.
            selectedMapName = nameNode.GetComponentInChildren<Text>(true);
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            // The name arrives through a callback, so selectedMapName is checked in case the label
            // was destroyed first.
            GyUtils.Instance.GetMapNameById(mapId, (mapName) =>
            {
                if (null == selectedMapName)
                {
                    return;
                }

                selectedMapName.text = mapName;
                // The label is placed at the spot's world position offset by (10, 30).
                nameNode.position = rt.position + new Vector3(10, 30);
                nameNode.gameObject.SetActive(true);
            });
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // A missing or destroyed label makes the exit do nothing.
            if (null == selectedMapName)
            {
                return;
            }

            selectedMapName.text = "";
            nameNode.gameObject.SetActive(false);
        }
    }
}
