// Stand-in for Unity's Transform and RectTransform: hierarchy (children in sibling order), local/world TRS, Find by path, anchors of UI rects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentT;
        // Position is kept as the RectTransform's anchoredPosition (x, y) and z; localPosition is derived from the parent rect and anchors.
        internal Vector3 anchored;
        internal Vector2 anchorMinV = new Vector2(0.5f, 0.5f), anchorMaxV = new Vector2(0.5f, 0.5f), pivotV = new Vector2(0.5f, 0.5f), sizeDeltaV = new Vector2(100f, 100f);
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal Transform() { }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }
        public IEnumerator GetEnumerator() { for (int i = 0; i < children.Count; i++) yield return children[i]; }

        // Each segment of "a/b" names a direct child (first match in sibling order); inactive children are found too.
        public Transform Find(string n)
        {
            if (n == null) throw new ArgumentNullException(nameof(n));
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (Transform t = p; t != null; t = t.parentT) if (t == this) throw new InvalidOperationException("SetParent would make a cycle");
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool wasActive = go.activeInHierarchy;
            if (parentT != null) parentT.children.Remove(this); else GameObject.sceneRoots.Remove(go);
            parentT = p;
            if (p != null) p.children.Add(this); else if (!go.isAsset) GameObject.sceneRoots.Add(go);
            if (worldPositionStays)
            {
                rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                position = wp;
            }
            if (go.isAsset) return;
            bool nowActive = go.activeInHierarchy;
            if (wasActive && !nowActive) EngineLoop.Deactivate(go);
            else if (!wasActive && nowActive) EngineLoop.WakeTree(go);
        }
        static float Div(float a, float b) => b == 0 ? a : a / b;

        public int GetSiblingIndex() => parentT != null ? parentT.children.IndexOf(this) : Math.Max(0, GameObject.sceneRoots.IndexOf(go));
        public void SetSiblingIndex(int index)
        {
            if (parentT == null)
            {
                var roots = GameObject.sceneRoots;
                if (!roots.Remove(go)) return;
                roots.Insert(Math.Clamp(index, 0, roots.Count), go);
                return;
            }
            var s = parentT.children;
            s.Remove(this);
            s.Insert(Math.Clamp(index, 0, s.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // Offset of the anchor reference point from the parent's pivot (zero for default centred anchors or a size-less parent).
        internal Vector2 AnchorOffset()
        {
            if (parentT == null) return Vector2.zero;
            Rect pr = parentT.RectInLocal();
            Vector2 a = new Vector2(Mathf.LerpUnclamped(anchorMinV.x, anchorMaxV.x, pivotV.x), Mathf.LerpUnclamped(anchorMinV.y, anchorMaxV.y, pivotV.y));
            return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
        }
        internal Vector2 RectSize()
        {
            Vector2 ps = parentT != null ? parentT.RectSize() : Vector2.zero;
            return sizeDeltaV + Vector2.Scale(anchorMaxV - anchorMinV, ps);
        }
        internal Rect RectInLocal() { Vector2 s = RectSize(); return new Rect(-pivotV.x * s.x, -pivotV.y * s.y, s.x, s.y); }

        public Vector3 localPosition
        {
            get { Vector2 o = AnchorOffset(); return new Vector3(anchored.x + o.x, anchored.y + o.y, anchored.z); }
            set { Vector2 o = AnchorOffset(); anchored = new Vector3(value.x - o.x, value.y - o.y, value.z); }
        }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentT != null ? parentT.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentT != null ? parentT.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => parentT != null ? parentT.rotation * localRot : localRot;
            set => localRot = parentT != null ? Quaternion.Inverse(parentT.rotation) * value : value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// The scale is multiplied axis by axis and rotation is ignored. Unity derives lossyScale
        /// from the world matrix, so under a rotated parent with non-uniform scale Unity's value
        /// can differ from this one.
        /// </summary>
        public Vector3 lossyScale => parentT != null ? Vector3.Scale(parentT.lossyScale, localScl) : localScl;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRot * Vector3.Scale(localScl, p);
            return parentT != null ? parentT.TransformPoint(local) : local;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = (parentT != null ? parentT.InverseTransformPoint(p) : p) - localPosition;
            q = Quaternion.Inverse(localRot) * q;
            return new Vector3(Div(q.x, localScl.x), Div(q.y, localScl.y), Div(q.z, localScl.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRot = localRot * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
    }

    // Every GameObject's transform is a RectTransform here.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get => new Vector2(anchored.x, anchored.y); set => anchored = new Vector3(value.x, value.y, anchored.z); }
        public Vector3 anchoredPosition3D { get => anchored; set => anchored = value; }
        public Vector2 anchorMin { get => anchorMinV; set => anchorMinV = value; }
        public Vector2 anchorMax { get => anchorMaxV; set => anchorMaxV = value; }
        public Vector2 pivot { get => pivotV; set => pivotV = value; }
        public Vector2 sizeDelta { get => sizeDeltaV; set => sizeDeltaV = value; }
        public Rect rect => RectInLocal();
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDeltaV, pivotV);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDeltaV -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivotV);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDeltaV, Vector2.one - pivotV);
            set
            {
                Vector2 d = value - offsetMax;
                sizeDeltaV += d;
                anchoredPosition += Vector2.Scale(d, pivotV);
            }
        }
    }

    /// <summary>
    /// Only the parameterless and message constructors exist here. Unity's UnityException also has
    /// a constructor that takes an inner exception.
    /// </summary>
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
