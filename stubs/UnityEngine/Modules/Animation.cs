// Stand-in for Unity's legacy Animation/AnimationClip/AnimationCurve/AnimationEvent/WrapMode and Animator: a playing clip advances each frame, fires its events by name on its GameObject's scripts and applies its float curves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2 }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public int intParameter;
    }

    // Evaluated linearly between keys, clamped outside them.
    public class AnimationCurve
    {
        readonly List<(float time, float value)> keyList = new List<(float, float)>();

        // Keys stay sorted by time; a second key at the same time is refused (-1), as in Unity.
        public int AddKey(float time, float value)
        {
            int i = keyList.FindIndex(k => k.time >= time);
            if (i >= 0 && keyList[i].time == time) return -1;
            if (i < 0) i = keyList.Count;
            keyList.Insert(i, (time, value));
            return i;
        }

        public float Evaluate(float time)
        {
            if (keyList.Count == 0) return 0;
            if (time <= keyList[0].time) return keyList[0].value;
            for (int i = 1; i < keyList.Count; i++)
                if (time <= keyList[i].time)
                {
                    var a = keyList[i - 1]; var b = keyList[i];
                    return b.time > a.time ? a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time) : b.value;
                }
            return keyList[keyList.Count - 1].value;
        }

        internal float EndTime => keyList.Count > 0 ? keyList[keyList.Count - 1].time : 0;
    }

    public class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
        internal readonly List<(string path, Type type, string property, AnimationCurve curve)> curves = new List<(string, Type, string, AnimationCurve)>();

        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationEvent[] events => eventList.ToArray();
        // The clip lasts until its last curve key or event.
        public float length => Math.Max(curves.Count > 0 ? curves.Max(c => c.curve.EndTime) : 0, eventList.Count > 0 ? eventList.Max(e => e.time) : 0);

        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null) return;
            int i = eventList.FindIndex(e => e.time > evt.time);
            eventList.Insert(i < 0 ? eventList.Count : i, evt);
        }

        // One curve per (path, type, property): setting it again replaces it; a null curve removes it.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
            if (curve != null) curves.Add((relativePath ?? "", type, propertyName, curve));
        }
    }

    // Plays one clip at a time (plus a queue of PlayQueued clips); advanced on each EngineLoop.FixedStep (one per frame) by Time.deltaTime.
    // Loop clips repeat; other clips stop at their end and start the next queued clip.
    public class Animation : Behaviour
    {
        static bool hooked;

        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        readonly Queue<string> queued = new Queue<string>();
        AnimationClip current;
        float time;
        bool fresh;    // events at exactly the start time still have to fire

        public Animation()
        {
            if (!hooked) { hooked = true; EngineLoop.FixedStep += StepAll; }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null || newName == null) return;
            clips[newName] = clip;
        }
        public AnimationClip GetClip(string name) => name != null && clips.TryGetValue(name, out AnimationClip c) ? c : null;

        public bool Play(string animation)
        {
            AnimationClip c = GetClip(animation);
            if (c == null) return false;
            queued.Clear();
            Begin(c);
            return true;
        }
        // Plays after the current clip ends (at once when nothing plays).
        public void PlayQueued(string animation)
        {
            if (GetClip(animation) == null) return;
            if (current == null) Begin(GetClip(animation));
            else queued.Enqueue(animation);
        }

        void Begin(AnimationClip c) { current = c; time = 0; fresh = true; }

        static void StepAll()
        {
            var playing = new List<Animation>();
            foreach (Component c in Physics2D.ActiveComponents())
                if (c is Animation a && a.current != null && a.isActiveAndEnabled) playing.Add(a);
            foreach (Animation a in playing)
                if (!a.destroyed && a.current != null && a.isActiveAndEnabled) a.Advance(Time.deltaTime);
        }

        void Advance(float dt)
        {
            AnimationClip c = current;
            float len = c.length;
            WrapMode mode = c.wrapMode;
            float target = time + dt;
            if (mode == WrapMode.Loop && len > 0)
            {
                // Fire each cycle's events; a cycle's end and the next cycle's start both fire when the time wraps.
                int guard = 0;
                while (target >= len && guard++ < 1000)
                {
                    if (!Fire(c, time, len)) return;
                    time = 0; fresh = true; target -= len;
                }
                if (Fire(c, time, target)) { time = target; ApplyCurves(c, time); }
                return;
            }
            if (target < len)
            {
                if (Fire(c, time, target)) { time = target; ApplyCurves(c, time); }
                return;
            }
            if (!Fire(c, time, len)) return;
            time = len;
            ApplyCurves(c, len);
            current = null;
            while (queued.Count > 0 && current == null) { AnimationClip next = GetClip(queued.Dequeue()); if (next != null) Begin(next); }
        }

        // Fires the events in (from, to] (or [from, to] at the start of a cycle). Returns false when an event changed what plays.
        bool Fire(AnimationClip c, float from, float to)
        {
            bool incl = fresh;
            fresh = false;
            foreach (AnimationEvent e in c.eventList.ToArray())
            {
                if (!(incl ? e.time >= from : e.time > from) || e.time > to) continue;
                Dispatch(e);
                if (current != c || destroyed || !isActiveAndEnabled) return false;
                if (fresh) return false;   // restarted by the event
            }
            return true;
        }

        // Calls functionName on each MonoBehaviour of this GameObject that declares it, passing the event when the method takes a parameter.
        void Dispatch(AnimationEvent e)
        {
            if (string.IsNullOrEmpty(e.functionName)) return;
            foreach (MonoBehaviour m in gameObject.GetComponents<MonoBehaviour>())
            {
                if (m == null) continue;
                MethodInfo mi = FindMethod(m.GetType(), e.functionName);
                if (mi == null) continue;
                ParameterInfo[] ps = mi.GetParameters();
                if (ps.Length == 0) EngineLoop.SendMessageTo(m, e.functionName);
                else
                {
                    Type pt = ps[0].ParameterType;
                    object arg = pt == typeof(string) ? e.stringParameter : pt == typeof(int) ? e.intParameter : (object)e;
                    EngineLoop.SendMessageTo(m, e.functionName, arg);
                }
            }
        }

        static MethodInfo FindMethod(Type t, string name)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1) return mi;
            return null;
        }

        // Float curves on a component's property: "m_Color.a" sets the alpha of the component's color; "m_X" sets a float property x.
        void ApplyCurves(AnimationClip c, float t)
        {
            foreach (var cv in c.curves)
            {
                Transform target = string.IsNullOrEmpty(cv.path) ? transform : transform.Find(cv.path);
                Component comp = target != null && cv.type != null ? target.GetComponent(cv.type) : null;
                if (comp == null) continue;
                string[] parts = cv.property.Split('.');
                string prop = parts[0].StartsWith("m_") ? parts[0].Substring(2) : parts[0];
                if (prop.Length == 0) continue;
                PropertyInfo pi = comp.GetType().GetProperty(char.ToLowerInvariant(prop[0]) + prop.Substring(1), BindingFlags.Instance | BindingFlags.Public);
                if (pi == null || !pi.CanWrite) continue;
                float v = cv.curve.Evaluate(t);
                if (pi.PropertyType == typeof(float)) pi.SetValue(comp, v);
                else if (pi.PropertyType == typeof(Color) && parts.Length == 2)
                {
                    Color col = (Color)pi.GetValue(comp);
                    switch (parts[1]) { case "r": col.r = v; break; case "g": col.g = v; break; case "b": col.b = v; break; case "a": col.a = v; break; }
                    pi.SetValue(comp, col);
                }
            }
        }
    }

    public class RuntimeAnimatorController : Object { }

    // Holds its controller; runs nothing.
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    }
}
