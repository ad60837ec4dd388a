/*
 * Builds and tears down uGUI nodes: it clones prefabs loaded from Resources or GyResourceManager,
 * creates bare RectTransform nodes anchored at the parent's top-left, and recycles nodes through
 * the transform MapLoader.Pool. Nodes handed out by LoadNodeFromPool are recorded in poolNodes.
 * ReturnToPool parks a recorded node in the pool only when its components are just a Transform and
 * an Image, and destroys everything else. CreateNode and reused pool nodes both pass through
 * ResetNode, so both end up with the same layout, layer, tag and Image state. Without a pool, the
 * helpers fall back to creating new nodes or destroying at once.
 */
using System.Collections.Generic;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace HotFix_Project
{
    /// <summary>
    /// GyUtils: 节点创建/复制/删除, 对象池(MapLoader.Pool)
    /// </summary>
    public partial class GyUtils
    {
        #region 复制预制体

        /// <summary>
        /// Stripped before Resources.Load, because Resources paths are relative to the Resources
        /// folder: "Assets/Resources/UI/Panel" loads "UI/Panel".
        /// </summary>
        private const string RESOURCES_PATH = "Assets/Resources/";

        /// <summary>预制体: "Assets/Resources/..." 和无 "Assets/" 的路径从 Resources 读取, 其余 "Assets/..." 从热更资源包读取</summary>
        private static GameObject LoadPrefab(string path)
        {
            if (path.StartsWith(RESOURCES_PATH))
            {
                return Resources.Load<GameObject>(path.Substring(RESOURCES_PATH.Length));
            }
            if (path.StartsWith("Assets/"))
            {
                // Other project paths, such as the NpcTalk and CashShopItem prefab paths used by
                // the UI code, are loaded through GyResourceManager.
                return GyResourceManager.LoadAsset<GameObject>(path);
            }
            // A path without "Assets/" is taken as already relative to Resources.
            return Resources.Load<GameObject>(path);
        }

        /// <summary>复制预制体, 保留预制体名字(没有"(Clone)")</summary>
        public GameObject InstantiateGameObject(GameObject prefab, Transform parent)
        {
            // worldPositionStays false keeps the prefab's local position, rotation and scale under
            // the new parent instead of preserving its world placement.
            GameObject go = Object.Instantiate(prefab, parent, false);
            go.name = prefab.name;
            return go;
        }

        public GameObject InstantiateGameObject(GameObject prefab)
        {
            // The cast selects the Transform overload; a bare null would match both the Transform
            // and the GameObject overloads and not compile.
            return InstantiateGameObject(prefab, (Transform)null);
        }

        public GameObject InstantiateGameObject(GameObject prefab, GameObject parent)
        {
            return InstantiateGameObject(prefab, null == parent ? null : parent.transform);
        }

        public GameObject InstantiateGameObject(string prefabPath, Transform parent)
        {
            // A Resources path that matches nothing gives a null prefab, which Instantiate
            // rejects.
            return InstantiateGameObject(LoadPrefab(prefabPath), parent);
        }

        public GameObject InstantiateGameObject(string prefabPath, GameObject parent)
        {
            return InstantiateGameObject(LoadPrefab(prefabPath), parent);
        }

        #endregion

        #region 创建节点

        /// <summary>新节点: RectTransform 锚点在父节点左上角, 大小为 0, 可选 Image</summary>
        private static GameObject CreateNode(Transform parent, string name, bool withImage)
        {
            // Parenting happens first; ResetNode then sets local anchor, pivot, position, rotation
            // and scale, so the result is the same whatever the parent's own transform is.
            GameObject go = new GameObject(name);
            if (null != parent)
            {
                go.transform.SetParent(parent, false);
            }
            ResetNode(go);
            if (withImage)
            {
                go.AddComponent<Image>();
            }
            return go;
        }

        /// <summary>
        /// Puts a node into its fresh state: a top-left anchored RectTransform with zero size,
        /// default layer and tag, and, if it has an Image, a visible white Image with no sprite. It
        /// runs both on new nodes and on nodes taken out of the pool, so any of these properties
        /// changed by a previous user is undone.
        /// </summary>
        private static void ResetNode(GameObject go)
        {
            // A new GameObject has a plain Transform, and adding a RectTransform replaces it; pool
            // nodes already have a RectTransform and keep it.
            RectTransform rt = go.transform as RectTransform ?? go.AddComponent<RectTransform>();
            Instance.InitRectTransform(rt);
            rt.sizeDelta = Vector2.zero;
            go.layer = 0;
            go.tag = "Untagged";
            Image image = go.GetComponent<Image>();
            if (null != image)
            {
                image.sprite = null;
                image.color = Color.white;
                image.enabled = true;
            }
        }

        public GameObject LoadImageNode(Transform parent, string name = "Image")
        {
            return CreateNode(parent, name, true);
        }

        public GameObject LoadImageNode(GameObject parent, string name = "Image")
        {
            return CreateNode(null == parent ? null : parent.transform, name, true);
        }

        public GameObject LoadNodeNotImage()
        {
            return CreateNode(null, "Panel", false);
        }

        public GameObject LoadNodeNotImage(Transform parent, string name = "Panel")
        {
            return CreateNode(parent, name, false);
        }

        public GameObject LoadNodeNotImage(GameObject parent, string name)
        {
            return CreateNode(null == parent ? null : parent.transform, name, false);
        }

        /// <summary>图片节点; raycastTarget 为 false 时不挡点击(如盖在格子上的遮罩)</summary>
        public GameObject LoadNode(Transform parent, bool raycastTarget)
        {
            // Same as LoadImageNode except for raycastTarget, which a new Image has switched on.
            GameObject go = CreateNode(parent, "Image", true);
            go.GetComponent<Image>().raycastTarget = raycastTarget;
            return go;
        }

        /// <summary>文字节点(返回 UnityEngine.UI.Text)</summary>
        public Text LoadTextMeshProUGUINode(Transform parent, string text)
        {
            // Created without an Image so that the Text is the node's only Graphic, since a
            // GameObject cannot hold two Graphic components.
            GameObject go = CreateNode(parent, "Text", false);
            Text t = go.AddComponent<Text>();
            t.text = text;
            return t;
        }

        #endregion

        #region 对象池

        /// <summary>对象池交出的节点: 只有它们回收, 别的节点可能还有 Destroy(node, t) 没到时间</summary>
        private static readonly HashSet<GameObject> poolNodes = new HashSet<GameObject>();

        /// <summary>从对象池取节点(父节点就是对象池时新建, 用于预填充), 池中没有时新建</summary>
        public GameObject LoadNodeFromPool(GameObject parent, string name, bool withImage)
        {
            Transform parentTransform = null == parent ? null : parent.transform;
            Transform pool = MapLoader.Pool;
            // With no pool, or when filling the pool itself, a new node is created and registered
            // in poolNodes; taking a child of the pool here would only move it back under the
            // pool.
            if (null == pool || pool == parentTransform)
            {
                return PoolNode(CreateNode(parentTransform, name, withImage));
            }
            // Searches from the last child, so the most recently returned matching node is reused
            // first. Pool nodes hold only a Transform and an Image, so the presence of an Image is
            // the only difference to match on.
            for (int i = pool.childCount - 1; i >= 0; i--)
            {
                GameObject go = pool.GetChild(i).gameObject;
                if ((null != go.GetComponent<Image>()) != withImage)
                {
                    continue;
                }
                // No need to register again: only nodes already in poolNodes are ever parked in
                // the pool.
                go.transform.SetParent(parentTransform, false);
                go.name = name;
                // Needed because a returned node may have been inactive when it went back to the
                // pool.
                go.SetActive(true);
                ResetNode(go);
                return go;
            }
            // No pooled child has the wanted Image state, so a new node is created and registered.
            return PoolNode(CreateNode(parentTransform, name, withImage));
        }

        private static GameObject PoolNode(GameObject go)
        {
            poolNodes.Add(go);
            return go;
        }

        public GameObject LoadImageNodeFromPool(Transform parent)
        {
            return LoadNodeFromPool(null == parent ? null : parent.gameObject, "Image", true);
        }

        public GameObject LoadImageNodeFromPool(GameObject parent, string name)
        {
            return LoadNodeFromPool(parent, name, true);
        }

        public GameObject LoadNodeNotImageFromPool(GameObject parent, string name)
        {
            return LoadNodeFromPool(parent, name, false);
        }

        /// <summary>节点只有 RectTransform(和 Image)时可回收</summary>
        private static bool IsPoolableNode(GameObject go)
        {
            // RectTransform derives from Transform and passes. Any other component, such as Text,
            // EventTrigger or a script, makes the node non-poolable.
            foreach (Component component in go.GetComponents<Component>())
            {
                if (!(component is Transform) && !(component is Image))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>回收节点树: 对象池交出的可回收节点放回对象池, 其余立即销毁</summary>
        private static void ReturnToPool(Transform node, Transform pool)
        {
            // Children are handled first and from the last index, so reparenting or destroying a
            // child does not shift the indexes still to visit. By the time the node itself is
            // handled it has no children left, so every node parked in the pool is a leaf.
            for (int i = node.childCount - 1; i >= 0; i--)
            {
                ReturnToPool(node.GetChild(i), pool);
            }
            // Parked nodes stay in poolNodes so they can be handed out again. Destroyed ones are
            // removed so the set does not keep destroyed objects.
            if (poolNodes.Contains(node.gameObject) && IsPoolableNode(node.gameObject))
            {
                node.SetParent(pool, false);
            }
            else
            {
                poolNodes.Remove(node.gameObject);
                // DestroyImmediate rather than Destroy, so the tree leaves its parent at once and
                // a later childCount or Find on that parent no longer sees it.
                Object.DestroyImmediate(node.gameObject);
            }
        }

        /// <summary>回收节点树(立即离开原父节点); 没有对象池时立即销毁</summary>
        public void DeleteGameObjectToPool(GameObject go)
        {
            Transform pool = MapLoader.Pool;
            if (null == pool)
            {
                Object.DestroyImmediate(go);
                return;
            }
            ReturnToPool(go.transform, pool);
        }

        public void DeleteAllChildrenToPool(GameObject parent)
        {
            Transform t = parent.transform;
            // Iterates backwards because each call removes the child from t at once, by
            // reparenting it or by DestroyImmediate.
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                DeleteGameObjectToPool(t.GetChild(i).gameObject);
            }
        }

        #endregion

        #region 删除/位置/数量

        public void DeleteAllChildren(Transform parent, bool immediate = false)
        {
            // Iterates backwards so that DestroyImmediate, which removes a child at once, does not
            // shift the remaining indexes. With Destroy the children remain until the end of the
            // frame, so parent.childCount is unchanged right after this call.
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                GameObject child = parent.GetChild(i).gameObject;
                if (immediate)
                {
                    Object.DestroyImmediate(child);
                }
                else
                {
                    Object.Destroy(child);
                }
            }
        }

        /// <summary>锚点和轴心都在父节点左上角(地图坐标), 位置归零</summary>
        public void InitRectTransform(RectTransform rt)
        {
            // With anchor and pivot at the top-left corner, anchoredPosition is the offset of the
            // node's top-left from the parent's top-left. Because y grows upward, content below
            // the top edge has a negative y.
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);
            rt.anchoredPosition3D = Vector3.zero;
            rt.localRotation = Quaternion.identity;
            rt.localScale = Vector3.one;
        }

        /// <summary>居中于父节点</summary>
        public void RectTransformCenter(GameObject go)
        {
            RectTransform rt = go.transform as RectTransform;
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
        }

        /// <summary>图标右下角显示数量(子节点 "Quantity")</summary>
        public void ShowQuantity(Transform icon, int quantity)
        {
            // An existing Quantity child that has a Text is reused, so repeated calls only change
            // the number.
            Transform quantityNode = icon.Find("Quantity");
            Text text = null == quantityNode ? null : quantityNode.GetComponent<Text>();
            if (null == text)
            {
                text = LoadTextMeshProUGUINode(icon, null);
                text.name = "Quantity";
                RectTransform rt = text.transform as RectTransform;
                // Bottom-right anchor and pivot pin the label to the icon's bottom-right corner.
                rt.anchorMin = new Vector2(1, 0);
                rt.anchorMax = new Vector2(1, 0);
                rt.pivot = new Vector2(1, 0);
                text.alignment = TextAnchor.LowerRight;
                text.fontSize = 12;
            }
            text.text = quantity.ToString();
        }

        #endregion
    }
}
