// Loader of the text layouts that stand in for Unity prefabs (*.prefab) and scenes (*.scene).
//
// Format: one line per node.
//
//   <path> [inactive] [tag=<Tag>] [layer=<number or layer name>] [| <Component> [<member>=<value> ...]] [| <Component> ...]
//
// - Blank lines and lines starting with '#' are ignored.
// - Tokens are separated by blanks. Double quotes group a token that holds blanks or '|' ("CM vcam1", text="Hello world");
//   inside quotes \" \\ \n \t are escapes. An unquoted '|' starts the next component.
// - <path>: the node's slash path from the top of the file (UIPanel/Top/Close). Every line makes a new node. Its parent is the
//   node made last with the parent path; missing parents are made as plain nodes. A prefab has one top node (its root);
//   a scene may have several.
// - Flags: inactive (SetActive(false)), tag=Player, layer=12 or layer=Foothold.
// - <Component>: a Component type by simple name (Image), full name (PeltaRen.CharacterBean) or assembly-qualified name
//   (with a ','), from any loaded assembly (or a dll beside the program). "RectTransform" sets values on the node's transform.
// - <member>=<value>: a property with a setter or a field, of any access level, set before Awake. Values:
//     numbers, true/false, enum names (flags as A,B);
//     Vector2/Vector3/Quaternion/Color/Rect as comma lists: 1,2  1,2,3  x,y,z,w  r,g,b[,a]  x,y,w,h;
//     text as is;
//     @<path>: a node of the same file -> GameObject, Transform, or the member's component type on that node (the node made last with that path);
//     a path ending in .prefab -> that prefab asset ({DataRoot}/<path>), for GameObject or component members;
//     other engine assets (Sprite, AudioClip, Material, ...): a blank placeholder named by the value;
//     arrays and List<T>: items separated by ';';
//     any other type with a constructor taking one string is built from the text.
//
// Example:
//   # LoginScene.scene
//   FrameCanvas | Canvas | GraphicRaycaster
//   FrameCanvas/Frame | RectTransform anchoredPosition=0,10 sizeDelta=800,600
//   FrameCanvas/Frame/Title | Text text="Hello world" fontSize=14 color=1,1,1,1
//   FrameCanvas/Frame/Login inactive tag=Untagged | Image sprite=Login.btn | Button interactable=true
//   "CM vcam1" | Camera
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class LayoutLoader
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        static bool probedDlls;

        // A prefab asset: its single root, outside the scene (no life cycle, not found by Find) until instantiated.
        public static GameObject LoadPrefab(string file)
        {
            List<GameObject> roots = Parse(File.ReadAllText(file), file, false);
            if (roots.Count != 1) throw new FormatException($"{file}: a prefab needs exactly one top node, found {roots.Count}");
            return roots[0];
        }

        // Builds a scene layout into the scene and runs Awake/OnEnable on it; returns its top nodes.
        public static List<GameObject> LoadScene(string file) => Parse(File.ReadAllText(file), file, true);

        public static List<GameObject> Parse(string text, string source, bool live)
        {
            var roots = new List<GameObject>();
            var byPath = new Dictionary<string, GameObject>();
            var pending = new List<(Component comp, string member, string value, int line)>();
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            for (int n = 0; n < lines.Length; n++)
            {
                string trimmed = lines[n].Trim();
                if (trimmed.Length == 0 || trimmed[0] == '#') continue;
                string where = $"{source}:{n + 1}";
                List<string> tokens = Tokenize(trimmed, where);
                if (tokens.Count == 0 || tokens[0] == null) throw new FormatException($"{where}: a line starts with the node path");
                string path = tokens[0].Trim('/');
                GameObject go = MakeNode(path, byPath, roots);
                int i = 1;
                for (; i < tokens.Count && tokens[i] != null; i++)
                {
                    string flag = tokens[i];
                    if (flag == "inactive") go.SetActive(false);
                    else if (flag.StartsWith("tag=")) go.tag = flag.Substring(4);
                    else if (flag.StartsWith("layer="))
                    {
                        string l = flag.Substring(6);
                        go.layer = int.TryParse(l, out int num) ? num : LayerMask.NameToLayer(l);
                        if (go.layer < 0) throw new FormatException($"{where}: unknown layer '{l}'");
                    }
                    else throw new FormatException($"{where}: unknown flag '{flag}' (flags: inactive, tag=, layer=; components follow '|')");
                }
                while (i < tokens.Count)
                {
                    i++; // the '|'
                    if (i >= tokens.Count || tokens[i] == null) throw new FormatException($"{where}: '|' must be followed by a component type");
                    Type type = FindComponentType(tokens[i], where);
                    Component comp = go.AddComponent(type);
                    for (i++; i < tokens.Count && tokens[i] != null; i++)
                    {
                        int eq = tokens[i].IndexOf('=');
                        if (eq <= 0) throw new FormatException($"{where}: expected member=value, got '{tokens[i]}'");
                        pending.Add((comp, tokens[i].Substring(0, eq), tokens[i].Substring(eq + 1), n + 1));
                    }
                }
            }
            foreach (var (comp, member, value, line) in pending) SetMember(comp, member, value, byPath, $"{source}:{line}");
            if (live) foreach (GameObject root in roots) root.SetLive();
            return roots;
        }

        static GameObject MakeNode(string path, Dictionary<string, GameObject> byPath, List<GameObject> roots)
        {
            int slash = path.LastIndexOf('/');
            string name = slash < 0 ? path : path.Substring(slash + 1);
            var go = new GameObject(name, true);
            if (slash < 0) roots.Add(go);
            else
            {
                string parentPath = path.Substring(0, slash);
                if (!byPath.TryGetValue(parentPath, out GameObject parent)) parent = MakeNode(parentPath, byPath, roots);
                go.transform.SetParent(parent.transform, false);
            }
            byPath[path] = go;
            return go;
        }

        // Tokens of a line; null stands for an unquoted '|'.
        static List<string> Tokenize(string line, string where)
        {
            var tokens = new List<string>();
            var cur = new StringBuilder();
            bool inQuote = false, has = false;
            void Flush() { if (has) tokens.Add(cur.ToString()); cur.Clear(); has = false; }
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (inQuote)
                {
                    if (c == '\\' && i + 1 < line.Length)
                    {
                        char e = line[++i];
                        cur.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e);
                    }
                    else if (c == '"') inQuote = false;
                    else cur.Append(c);
                }
                else if (c == '"') { inQuote = true; has = true; }
                else if (char.IsWhiteSpace(c)) Flush();
                else if (c == '|') { Flush(); tokens.Add(null); }
                else { cur.Append(c); has = true; }
            }
            if (inQuote) throw new FormatException($"{where}: unclosed quote");
            Flush();
            return tokens;
        }

        internal static Type FindComponentType(string name, string where = "")
        {
            if (typeCache.TryGetValue(name, out Type cached)) return cached;
            Type found = name.Contains(',') ? Type.GetType(name) : Search(name, where);
            if (found == null && !name.Contains(',') && !probedDlls)
            {
                probedDlls = true;
                // Assemblies the program has not touched yet (e.g. the hot-fix assembly, created by name at run time).
                var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
                foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                    if (!loaded.Contains(Path.GetFileNameWithoutExtension(dll)))
                        try { Assembly.LoadFrom(dll); } catch (Exception) { }
                found = Search(name, where);
            }
            if (found == null || !typeof(Component).IsAssignableFrom(found)) throw new FormatException($"{where}: no Component type '{name}'");
            return typeCache[name] = found;
        }

        static Type Search(string name, string where)
        {
            var matches = new List<Type>();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                {
                    if (!typeof(Component).IsAssignableFrom(t)) continue;
                    if (t.FullName == name) return t;
                    if (t.Name == name) matches.Add(t);
                }
            }
            if (matches.Count > 1) throw new FormatException($"{where}: '{name}' is ambiguous ({string.Join(", ", matches.Select(t => t.FullName))}); use the full name");
            return matches.FirstOrDefault();
        }

        static void SetMember(Component comp, string member, string value, Dictionary<string, GameObject> byPath, string where)
        {
            for (Type t = comp.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(member, Members);
                if (p != null && p.GetIndexParameters().Length == 0 && p.GetSetMethod(true) != null)
                {
                    p.SetValue(comp, Convert(value, p.PropertyType, byPath, where));
                    return;
                }
                FieldInfo f = t.GetField(member, Members);
                if (f != null && !f.IsLiteral)
                {
                    f.SetValue(comp, Convert(value, f.FieldType, byPath, where));
                    return;
                }
            }
            throw new FormatException($"{where}: {comp.GetType().Name} has no settable member '{member}'");
        }

        static float[] Floats(string s, int min, int max, string where)
        {
            float[] v = s.Split(',').Select(x => float.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
            if (v.Length < min || v.Length > max) throw new FormatException($"{where}: '{s}' needs {min}..{max} numbers");
            return v;
        }

        static object Convert(string s, Type t, Dictionary<string, GameObject> byPath, string where)
        {
            if (t == typeof(string) || t == typeof(object)) return s;
            if (Nullable.GetUnderlyingType(t) is Type inner) t = inner;
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (s.Length == 0 || s == "null") return null;
                if (s.StartsWith("@"))
                {
                    if (!byPath.TryGetValue(s.Substring(1).Trim('/'), out GameObject node)) throw new FormatException($"{where}: no node '{s.Substring(1)}' in this file");
                    if (t == typeof(GameObject) || t == typeof(Object)) return node;
                    Component c = node.GetComponent(t);
                    if (c == null) throw new FormatException($"{where}: node '{s.Substring(1)}' has no {t.Name}");
                    return c;
                }
                if (s.EndsWith(".prefab") && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
                    return AssetStore.Load(s, t, false) ?? throw new FormatException($"{where}: prefab '{s}' not found");
                return Placeholder.Create(t, s) ?? throw new FormatException($"{where}: cannot make a {t.Name} from '{s}'");
            }
            if (t == typeof(bool)) return bool.Parse(s);
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            if (t == typeof(Vector2)) { float[] v = Floats(s, 2, 2, where); return new Vector2(v[0], v[1]); }
            if (t == typeof(Vector3)) { float[] v = Floats(s, 2, 3, where); return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0f); }
            if (t == typeof(Quaternion)) { float[] v = Floats(s, 4, 4, where); return new Quaternion(v[0], v[1], v[2], v[3]); }
            if (t == typeof(Color)) { float[] v = Floats(s, 3, 4, where); return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f); }
            if (t == typeof(Rect)) { float[] v = Floats(s, 4, 4, where); return new Rect(v[0], v[1], v[2], v[3]); }
            Type element = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            if (element != null)
            {
                object[] items = s.Length == 0 ? new object[0] : s.Split(';').Select(x => Convert(x, element, byPath, where)).ToArray();
                IList list = t.IsArray ? Array.CreateInstance(element, items.Length) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Length; i++) { if (t.IsArray) list[i] = items[i]; else list.Add(items[i]); }
                return list;
            }
            ConstructorInfo ctor = t.GetConstructor(new[] { typeof(string) });
            if (ctor != null) return ctor.Invoke(new object[] { s });
            throw new FormatException($"{where}: cannot set a {t.Name} from text");
        }
    }
}
