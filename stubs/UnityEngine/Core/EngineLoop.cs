// Stand-in for Unity's player loop: life cycle (Awake/OnEnable/Start/Update/...), coroutines, Invoke and deferred Destroy, stepped by the host one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Each Step advances Time by this fixed 0.02 seconds, whatever real time passes; in Unity
        /// a frame lasts as long as it really took.
        /// </summary>
        const float FrameSeconds = 0.02f;
        public static string DataRoot { get; private set; } = Directory.GetCurrentDirectory();
        // Physics hooks run here, right after FixedUpdate.
        public static event Action FixedStep;
        // Stand-ins that hold program state outside the scene (sockets) drop it here.
        internal static event Action Resetting;

        static readonly List<Behaviour> behaviours = new List<Behaviour>();   // awoken, not destroyed
        static readonly List<Behaviour> startQueue = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float due)> destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        class InvokeEntry { public MonoBehaviour owner; public string method; public float due, repeat; }

        // Sets the data folder and reads {dataRoot}/Settings/Application.ini.
        public static void Init(string dataRoot)
        {
            DataRoot = Path.GetFullPath(dataRoot);
            Application.LoadSettings(Path.Combine(DataRoot, "Settings", "Application.ini"));
        }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

        // One frame: scene load, pending Start, FixedUpdate, FixedStep, Update, coroutines, LateUpdate, Invokes, end-of-frame coroutines, destroys.
        public static void Step()
        {
            Time.Advance(FrameSeconds);
            SceneManagement.SceneManager.ProcessPendingLoad();
            RunStarts();
            // FixedUpdate, and then FixedStep, runs exactly once per Step here; Unity runs
            // FixedUpdate zero, one or several times a frame, once for each fixed timestep the
            // elapsed time covers.
            Broadcast("FixedUpdate");
            FixedStep?.Invoke();
            RunStarts();
            Broadcast("Update");
            RunCoroutines(false);
            Broadcast("LateUpdate");
            RunInvokes();
            RunCoroutines(true);
            RunDestroys();
        }

        // Destroys every scene object, clears all queues and resets time, random and loaded assets (for tests).
        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (GameObject root in GameObject.sceneRoots.ToArray()) DestroyNow(root);
            GameObject.sceneRoots.Clear();
            behaviours.Clear(); startQueue.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear();
            Time.Reset();
            Input.ResetKeys();
            Random.InitState(0);
            Resources.ClearCache();
            SceneManagement.SceneManager.ResetState();
        }

        // ---- messages ----
        static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (methodCache.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(Object) && m == null; t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == argc && !mi.ContainsGenericParameters) { m = mi; break; }
            methodCache[key] = m;
            return m;
        }

        static object Invoke(MethodInfo m, Component target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            catch (ArgumentException e) { Debug.LogException(e, target); }
            return null;
        }

        // Calls a message (any access level, declared in the class or a base class) on one component; exceptions are logged, as Unity does.
        public static void SendMessageTo(Component c, string method, params object[] args)
        {
            if (c == null || c.destroyed) return;
            args ??= Array.Empty<object>();
            MethodInfo m = FindMethod(c.GetType(), method, args.Length);
            if (m == null && args.Length == 1) { m = FindMethod(c.GetType(), method, 0); args = Array.Empty<object>(); }
            if (m != null) Invoke(m, c, args);
        }

        internal static void CallMethod(Component c, string method)
        {
            MethodInfo m = FindMethod(c.GetType(), method, 0);
            if (m == null) { Debug.LogError($"Method '{method}' not found on {c.GetType().Name}"); return; }
            Invoke(m, c, null);
        }

        static void Call(Behaviour b, string message)
        {
            MethodInfo m = FindMethod(b.GetType(), message, 0);
            if (m != null) Invoke(m, b, null);
        }

        static void Broadcast(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (!b.destroyed && b.liveEnabled && b.started && FindMethod(b.GetType(), message, 0) != null) Call(b, message);
        }

        // Unity sends OnApplicationPause(bool) to every live script.
        public static void SendApplicationPause(bool paused)
        {
            foreach (Behaviour b in behaviours.ToArray()) if (!b.destroyed && b.liveEnabled) SendMessageTo(b, "OnApplicationPause", paused);
        }

        // ---- life cycle ----
        internal static void Awaken(Behaviour b)
        {
            if (b.destroyed || b.go == null || b.go.isAsset || !b.go.activeInHierarchy) return;
            if (!b.awoken)
            {
                b.awoken = true;
                behaviours.Add(b);
                Call(b, "Awake");
                if (b.destroyed || !b.go.activeInHierarchy) return;
            }
            if (b.enabled && !b.liveEnabled) Enable(b);
        }

        static void Enable(Behaviour b)
        {
            b.liveEnabled = true;
            Call(b, "OnEnable");
            if (!b.started && !b.startQueued) { b.startQueued = true; startQueue.Add(b); }
        }

        static void Disable(Behaviour b)
        {
            b.liveEnabled = false;
            Call(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.enabled && !b.liveEnabled) Enable(b);
            else if (!b.enabled && b.liveEnabled) Disable(b);
        }

        // Awake/OnEnable for every behaviour of an active tree, object by object, depth-first.
        internal static void WakeTree(GameObject root)
        {
            foreach (GameObject go in root.DepthFirst(false).ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c is Behaviour b) Awaken(b);
        }

        // The tree went inactive: OnDisable on its enabled behaviours, and their coroutines stop.
        internal static void Deactivate(GameObject root)
        {
            foreach (GameObject go in root.DepthFirst(true).ToArray())
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                    if (c is Behaviour b && b.liveEnabled) Disable(b);
                }
        }

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                Behaviour[] batch = startQueue.ToArray();
                startQueue.Clear();
                foreach (Behaviour b in batch)
                {
                    b.startQueued = false;
                    if (b.destroyed || b.started || !b.liveEnabled) continue;
                    b.started = true;
                    Call(b, "Start");
                }
            }
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (!destroys.Any(d => ReferenceEquals(d.obj, obj))) destroys.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        static void RunDestroys()
        {
            var due = destroys.Where(d => d.due <= Time.time + 1e-4f).ToList();
            destroys.RemoveAll(d => due.Contains(d));
            foreach (var d in due) if (!d.obj.destroyed) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (!go.isAsset && go.activeInHierarchy)
                        foreach (GameObject g in go.DepthFirst(true).ToArray())
                            foreach (Component c in g.components.ToArray()) if (c is Behaviour b && b.liveEnabled) Disable(b);
                    GameObject[] tree = go.DepthFirst(true).ToArray();
                    foreach (GameObject g in tree)
                        foreach (Component c in g.components.ToArray()) DestroyComponent(c);
                    Transform p = go.transform.parent;
                    if (p != null) p.children.Remove(go.transform); else GameObject.sceneRoots.Remove(go);
                    foreach (GameObject g in tree) { g.transform.destroyed = true; g.destroyed = true; }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component comp:
                    if (comp is Behaviour b2 && b2.liveEnabled) Disable(b2);
                    DestroyComponent(comp);
                    comp.go.components.Remove(comp);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is Transform || c.destroyed) return;
            if (c is MonoBehaviour mb) { StopAllCoroutines(mb); CancelInvoke(mb); }
            if (c is Behaviour b && b.awoken) { Call(b, "OnDestroy"); behaviours.Remove(b); }
            c.destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) { co.done = true; coroutines.Remove(co); }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToArray()) StopCoroutine(co);
        }

        // Runs the coroutine until its next yield, then records what it waits for.
        static void Advance(Coroutine co)
        {
            co.waitingOn = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.owner); StopCoroutine(co); return; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { StopCoroutine(co); return; }
                    continue;
                }
                object y = top.Current;
                co.yieldFrame = Time.frameCount;
                switch (y)
                {
                    case WaitForSeconds w: co.waitingOn = w; co.resumeAt = Time.time + w.seconds; return;
                    case CustomYieldInstruction c: if (!c.keepWaiting) continue; co.waitingOn = c; return;
                    case AsyncOperation op: if (op.isDone) continue; co.waitingOn = op; return;
                    case Coroutine other: if (other.done) continue; co.waitingOn = other; return;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    default: co.waitingOn = y; return;   // null, WaitForEndOfFrame and anything else: next frame / end of frame
                }
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.waitingOn;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || co.yieldFrame >= Time.frameCount) return false;
            switch (w)
            {
                case WaitForSeconds _: return Time.time >= co.resumeAt - 1e-4f;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { StopCoroutine(co); continue; }
                if (Ready(co, endOfFrame)) Advance(co);
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat) =>
            invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + Math.Max(0f, delay), repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour owner) => invokes.RemoveAll(i => ReferenceEquals(i.owner, owner));

        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.OrderBy(i => i.due).ToArray())
            {
                if (!invokes.Contains(e)) continue;
                if (e.owner.destroyed) { invokes.Remove(e); continue; }
                if (e.due > Time.time + 1e-4f) continue;
                if (e.repeat > 0f) e.due += e.repeat; else invokes.Remove(e);
                CallMethod(e.owner, e.method);
            }
        }
    }
}
