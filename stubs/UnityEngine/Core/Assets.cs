// Stand-in for Unity's Resources, AssetBundle and SceneManager: prefabs and scenes are text layouts under EngineLoop.DataRoot; other asset types are blank placeholders (from Resources only for the files the data folder holds).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    // Loads assets by asset path ("Assets/.../X.prefab" is the file {DataRoot}/Assets/.../X.prefab). Loaded assets are cached.
    internal static class AssetStore
    {
        static readonly Dictionary<(Type, string), Object> cache = new Dictionary<(Type, string), Object>();
        internal static void Clear() => cache.Clear();

        internal static Object Load(string assetPath, Type type, bool addPrefabExtension)
        {
            bool wantsGameObject = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object);
            if (wantsGameObject)
            {
                string file = Path.Combine(EngineLoop.DataRoot, assetPath.TrimStart('/'));
                if (addPrefabExtension && !File.Exists(file)) file += ".prefab";
                file = Path.GetFullPath(file);
                if (!File.Exists(file))
                {
                    if (type != typeof(Object)) { Debug.LogWarning("Asset not found: " + assetPath); return null; }
                }
                else
                {
                    if (!cache.TryGetValue((typeof(GameObject), file), out Object asset) || asset == null)
                        cache[(typeof(GameObject), file)] = asset = LayoutLoader.LoadPrefab(file);
                    GameObject go = (GameObject)asset;
                    return type == typeof(GameObject) || type == typeof(Object) ? go : go.GetComponent(type);
                }
                return null;
            }
            string key = assetPath.Replace('\\', '/');
            if (cache.TryGetValue((type, key), out Object o) && o != null) return o;
            // Asset names drop the file extension; Resources paths have none (names such as "Common.BtStart.normal.0" keep their dots).
            string name = addPrefabExtension ? key.Substring(key.LastIndexOf('/') + 1) : Path.GetFileNameWithoutExtension(key);
            // Resources answer only for a file the data folder holds at that path (any extension); a sprite atlas file lists its sprites' names, one a line.
            string held = null;
            if (addPrefabExtension)
            {
                string dir = Path.Combine(EngineLoop.DataRoot, Path.GetDirectoryName(key.TrimStart('/')) ?? "");
                held = Directory.Exists(dir) ? Directory.EnumerateFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name) : null;
                if (held == null) return null;
            }
            Object placeholder = Placeholder.Create(type, name);
            if (placeholder is U2D.SpriteAtlas atlas && held != null) atlas.spriteNames.UnionWith(File.ReadAllLines(held).Select(l => l.Trim()).Where(l => l.Length > 0));
            if (placeholder != null) cache[(type, key)] = placeholder;
            return placeholder;
        }
    }

    public static class Resources
    {
        // Resources.Load("Prefabs/X") reads {DataRoot}/Assets/Resources/Prefabs/X.prefab; sprites and other art are blank placeholders of the files there, null when there is none.
        public static T Load<T>(string path) where T : Object => (T)AssetStore.Load("Assets/Resources/" + path, typeof(T), true);
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
        internal static void ClearCache() => AssetStore.Clear();
    }

    // A bundle file must exist (as in Unity); its assets are read by asset path from the data folder.
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError($"Unable to open archive file: {path}"); return null; }
            return new AssetBundle { name = Path.GetFileName(path) };
        }
        public T LoadAsset<T>(string name) where T : Object => (T)AssetStore.Load(name, typeof(T), false);
    }
}

namespace UnityEngine.SceneManagement
{
    // A handle by name; isLoaded reflects the scene now loaded.
    public struct Scene
    {
        readonly string sceneName;
        internal Scene(string name) { sceneName = name; }
        public string name => sceneName;
        public bool isLoaded => sceneName != null && SceneManager.loadedScene == sceneName;
    }

    public static class SceneManager
    {
        internal static string loadedScene;
        static string pendingScene;

        // As in Unity, the scene is loaded at the start of the next frame: the old scene's objects (except DontDestroyOnLoad ones) are destroyed,
        // then {DataRoot}/Scenes/{name}.scene is built and woken.
        public static void LoadScene(string sceneName)
        {
            string file = Path.Combine(EngineLoop.DataRoot, "Scenes", sceneName + ".scene");
            if (!File.Exists(file)) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded: {file} not found"); return; }
            pendingScene = sceneName;
        }
        public static Scene GetSceneByName(string name) => new Scene(name);
        public static Scene GetActiveScene() => new Scene(loadedScene);

        internal static void ProcessPendingLoad()
        {
            if (pendingScene == null) return;
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject root in GameObject.sceneRoots.ToArray()) if (!root.dontDestroyOnLoad) EngineLoop.DestroyNow(root);
            loadedScene = null;
            LayoutLoader.LoadScene(Path.Combine(EngineLoop.DataRoot, "Scenes", name + ".scene"));
            loadedScene = name;
        }

        internal static void ResetState() { loadedScene = null; pendingScene = null; }
    }
}
