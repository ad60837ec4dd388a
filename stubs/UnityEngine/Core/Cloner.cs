// Deep clone of a GameObject hierarchy for Object.Instantiate: copies the components' serialized fields by reflection (as Unity does) and remaps references into the clone.
#pragma warning disable SYSLIB0050 // [Serializable]/[NonSerialized] flags are read as Unity reads them
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;

        // Builds the clone tree (not live yet: the caller makes it live), filling map original -> clone.
        internal static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component from, Component to)>();
            GameObject root = CloneNode(src, null, map, pairs);
            foreach (var (from, to) in pairs) CopyFields(from, to, from.GetType(), map);
            return root;
        }

        static GameObject CloneNode(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, true) { tag = src.tag, layer = src.layer, isStatic = src.isStatic };
            map[src] = go;
            if (parent != null) go.transform.SetParent(parent, false);
            Transform st = src.transform, dt = go.transform;
            dt.anchored = st.anchored; dt.anchorMinV = st.anchorMinV; dt.anchorMaxV = st.anchorMaxV; dt.pivotV = st.pivotV; dt.sizeDeltaV = st.sizeDeltaV;
            dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            map[st] = dt;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = go.AddComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in st.children.ToArray()) CloneNode(child.gameObject, dt, map, pairs);
            if (!src.activeSelf) go.SetActive(false);
            return go;
        }

        // Unity copies serialized fields: public or [SerializeField], not [NonSerialized]; for the engine's own components every field.
        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == engine;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!Copyable(f.FieldType, engineType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, depth, engineType));
                }
            }
        }

        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool Copyable(Type t, bool engineType)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Any struct field is copied whole, private fields included, whether or not the struct
            // is [Serializable]; Unity copies only serializable struct types, and within them only
            // their serialized fields.
            if (t.IsValueType) return true;
            Type e = ElementType(t);
            if (e != null) return ElementType(e) == null && Copyable(e, engineType);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t == typeof(object)) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsGenericType;
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, int depth, bool engineType)
        {
            // A null field stays null in the clone; Unity instantiates through its serializer, so
            // a null serialized array, List or [Serializable] plain class comes back as an empty
            // collection or a new instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object clone) ? clone : o;
            if (v is string || declared.IsPrimitive || declared.IsEnum || declared.IsValueType) return v;
            Type e = ElementType(declared);
            if (e != null)
            {
                var src = (IList)v;
                IList dst = declared.IsArray ? Array.CreateInstance(e, src.Count) : (IList)Activator.CreateInstance(declared);
                for (int i = 0; i < src.Count; i++)
                {
                    object item = CopyValue(src[i], e, map, depth, engineType);
                    if (declared.IsArray) dst[i] = item; else dst.Add(item);
                }
                return dst;
            }
            if (depth >= 10) return null;
            // A [Serializable] plain class is copied by value.
            Type vt = v.GetType();
            object copy = vt.GetConstructor(Fields, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(vt, true) : RuntimeHelpers.GetUninitializedObject(vt);
            CopyPlain(v, copy, map, depth + 1, engineType);
            return copy;
        }

        static void CopyPlain(object from, object to, Dictionary<Object, Object> map, int depth, bool engineType)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsLiteral || f.IsInitOnly) continue;
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || !(engineType || f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) || !Copyable(f.FieldType, engineType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, depth, engineType));
                }
        }
    }
}
