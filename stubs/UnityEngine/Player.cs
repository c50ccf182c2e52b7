// Stand-in for the Unity engine: the player. Player is the host's side (scenes, resources, frames,
// input, animation events); Engine keeps the objects and runs the lifecycle, coroutines, invokes,
// animation events, destroys and scene loads the way the Unity player does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The Unity player's part, driven by the host and the tests.
    /// Frame order: scheduled actions due, Start (before a script's first Update), Update, coroutines and
    /// Invoke calls due, animation events due, the Updated event, LateUpdate, OnGUI, then the end of the
    /// frame: Destroy calls, then a scene load asked for during the frame.
    /// Scene builders run with the lifecycle held back, as a scene's objects are deserialized in Unity: when
    /// the builder returns, Awake and OnEnable run on every active object; Start comes with the next frame.
    /// Outside a builder, AddComponent/Instantiate/SetActive call Awake and OnEnable at once (active objects).
    /// UI objects: a UI component (Image, Button, Toggle, Slider, TextMeshProUGUI...) brings a RectTransform, as
    /// in Unity; other UI objects (panels) get one with AddComponent&lt;RectTransform&gt;().
    /// Prefabs: build them under NewPrefab(name) (or register the root with RegisterResource); such objects
    /// are assets, outside the scene: no lifecycle, not found by Find, kept over scene loads.
    /// Resources.Load(path) rule: the object registered for the path; else a blank placeholder (missing art),
    /// one per path, by the path's folders: a folder named Audio, Sound, Sounds, SFX or Music gives an
    /// AudioClip; Sprites, Textures, Icons or Images a Sprite; Materials a Material; anything else (Prefabs/...)
    /// a blank prefab GameObject named after the last part, with no components. So `as GameObject` works on
    /// every path, and `as ImpactEffect` (or any component) is null as in Unity, where a prefab loads as a
    /// GameObject. Resources.Load&lt;T&gt;(path) gives a placeholder of T (for a component: on a blank prefab).
    /// </summary>
    public static class Player
    {
        public const float DefaultFrameTime = 1f / 30;

        /// <summary>Game time of one frame; Time.deltaTime.</summary>
        public static float FrameTime { get; set; } = DefaultFrameTime;


        /// <summary>Raised once per frame after the scripts' Update and coroutines.</summary>
        public static event Action Updated;

        /// <summary>Debug.Log/LogWarning/LogError lines (warnings and errors prefixed), exceptions, "OpenURL url", "Quit".</summary>
        public static Action<string> Output = Console.WriteLine;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Exceptions thrown by scripts (callbacks, coroutines, invokes, scheduled actions); each is
        /// also printed through Output, and the player goes on as Unity does.</summary>
        public static List<Exception> Exceptions => Engine.exceptions;

        /// <summary>True while a WWW request is under way. Frames run on game time, so a host that wants the answer
        /// of a real request (WWW keeps a coroutine waiting) sleeps between frames while this is true.</summary>
        public static bool Downloading => Volatile.Read(ref WWW.running) > 0;

        /// <summary>The build index is the order of registration.</summary>
        public static void RegisterScene(string name, Action build) => Engine.scenes.Add(new KeyValuePair<string, Action>(name, build));

        /// <summary>What Resources.Load(path) returns. A root GameObject (or a component's root object) becomes an asset.</summary>
        public static void RegisterResource(string path, Object asset)
        {
            Engine.resources[path] = asset;
            GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (go != null && go.parent == null && !go.assetRoot) { go.assetRoot = true; Engine.Sync(go); }
        }

        /// <summary>An animation clip's event: after animator.Play(state), at time seconds, SendMessage(methodName)
        /// on the animator's GameObject (while the animator is active). Kept on Instantiate clones.</summary>
        public static void RegisterAnimationEvent(Animator animator, string state, float time, string methodName) => Engine.AddAnimationEvent(animator, state, time, methodName);

        /// <summary>A new prefab root: an asset outside the scene, for Instantiate and RegisterResource.</summary>
        public static GameObject NewPrefab(string name) => new GameObject(name) { assetRoot = true };

        /// <summary>The root objects of the scene, DontDestroyOnLoad ones included, in creation order.</summary>
        public static GameObject[] Roots() => Engine.objects.Where(g => g.parent == null && !g.destroyed && !g.assetRoot).ToArray();

        public static void Frame() => Engine.Frame();

        /// <summary>Frames for that much game time (at least one).</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-3));
            for (int i = 0; i < frames; i++) Engine.Frame();
        }

        /// <summary>Runs the action on a later frame (never the current one), once delay seconds of game time have passed.</summary>
        public static void Schedule(Action action, float delay = 0) => Engine.Schedule(action, delay);

        /// <summary>Presses the left button at a screen position (Input.mousePosition). Camera.ScreenToWorldPoint
        /// maps screen to world 1:1, so pressing at an object's world position hits its Collider2D.
        /// The next frame sees GetMouseButtonDown(0) and GetMouseButton(0).</summary>
        public static void MouseDown(Vector3 screenPos) => Input.Press(screenPos);

        /// <summary>Releases the button; if no frame has seen the press yet, the release comes after the next frame.</summary>
        public static void MouseUp() => Input.Release();

        /// <summary>A key pressed for one frame: the next frame sees GetKeyDown and GetKey.</summary>
        public static void KeyDown(KeyCode key) => Input.PressKey(key);

        /// <summary>For every project component under root: null public or [SerializeField] fields (not
        /// [HideInInspector]) of an engine type get a new blank: GameObject, Transform or a component on a new child
        /// object named after the field; an asset (Sprite, AudioClip, Material...) named after the field. Null lists
        /// and arrays of engine types become empty. Fields of the project's own types are not touched.</summary>
        public static void FillBlanks(GameObject root) => Engine.FillBlanks(root);

        /// <summary>The texts that GUI.Label drew in the latest frame.</summary>
        public static IReadOnlyList<string> Labels => GUI.labels;

        /// <summary>Destroys every object (OnDisable/OnDestroy as when the player closes), and clears PlayerPrefs,
        /// scenes, resources, animation events, GUI labels, time, frame count, FrameTime, the schedule, Invoke calls,
        /// input, QuitRequested and Exceptions. Output and Updated subscribers stay.</summary>
        public static void Reset() => Engine.Reset();

        internal static void RaiseUpdated()
        {
            if (Updated == null) return;
            foreach (Action a in Updated.GetInvocationList())
            {
                try { a(); }
                catch (Exception e) { Engine.LogException(e); }
            }
        }
    }

    internal static class Engine
    {
        internal const double Epsilon = 1e-4;
        internal static double time;
        internal static int frame;
        static bool inFrame;
        static int deferDepth;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<KeyValuePair<Object, double>> delayedDestroys = new List<KeyValuePair<Object, double>>();
        static readonly List<Scheduled> scheduled = new List<Scheduled>();
        internal static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        internal static int activeScene = -1;
        static int pendingScene = -1;
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();
        static readonly Dictionary<Animator, List<AnimationEvent>> animationEvents = new Dictionary<Animator, List<AnimationEvent>>(ReferenceEqualityComparer.Instance);
        static readonly List<PendingEvent> pendingEvents = new List<PendingEvent>();
        internal static readonly List<Exception> exceptions = new List<Exception>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> methods = new Dictionary<(Type, string, Type), MethodInfo>();
        static GameObject defaultCamera;

        internal class InvokeCall { public MonoBehaviour target; public string method; public double due; }
        class Scheduled { public Action action; public double due; public int minFrame; }
        class AnimationEvent { public string state; public float time; public string method; }
        class PendingEvent { public Animator animator; public int play; public double due; public string method; }

        // ---- frames ----

        internal static void Frame()
        {
            if (inFrame) throw new InvalidOperationException("Player.Frame called during a frame");
            inFrame = true;
            frame++;
            time += Player.FrameTime;
            try
            {
                RunScheduled();
                RunStarts();
                SendToAll("Update");
                RunCoroutines();
                RunInvokes();
                RunAnimationEvents();
                Player.RaiseUpdated();
                SendToAll("LateUpdate");
                GUI.labels.Clear();
                SendToAll("OnGUI");
                EndOfFrame();
            }
            finally
            {
                inFrame = false;
                Input.EndFrame();
                Compact();
            }
            if (pendingScene >= 0 && deferDepth == 0) LoadPending();
        }

        internal static void Schedule(Action action, float delay) => scheduled.Add(new Scheduled { action = action, due = time + delay - Epsilon, minFrame = frame + 1 });

        static void RunScheduled()
        {
            foreach (var s in scheduled.Where(s => s.minFrame <= frame && s.due <= time).OrderBy(s => s.due).ToList())
            {
                scheduled.Remove(s);
                try { s.action(); }
                catch (Exception e) { LogException(e); }
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (var mb in behaviours.ToArray())
                {
                    if (mb.started || mb.destroyed || !mb.awakened || !mb.onEnabledCalled) continue;
                    mb.started = true;
                    any = true;
                    var m = Magic(mb.GetType(), "Start");
                    if (m != null && Call(mb, m, null) is IEnumerator e) StartRoutine(mb, e, null);
                }
                if (!any) break;
            }
        }

        static void SendToAll(string message)
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (!mb.started || mb.destroyed || !mb.onEnabledCalled) continue;
                var m = Magic(mb.GetType(), message);
                if (m != null) Call(mb, m, null);
            }
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.Where(i => i.due <= time + Epsilon).OrderBy(i => i.due).ToList())
            {
                if (!invokes.Remove(i) || i.target.destroyed) continue;
                var m = FindMethod(i.target.GetType(), i.method, null);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called.");
                else Call(i.target, m, null);
            }
        }

        static void EndOfFrame()
        {
            foreach (var d in delayedDestroys.Where(d => d.Value <= time + Epsilon).ToList())
            {
                delayedDestroys.Remove(d);
                pendingDestroys.Add(d.Key);
            }
            for (int pass = 0; pass < 100 && pendingDestroys.Count > 0; pass++)
            {
                var list = pendingDestroys.ToList();
                pendingDestroys.Clear();
                foreach (var o in list) if (!o.destroyed) DestroyNow(o);
            }
        }

        static void Compact()
        {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        // ---- lifecycle ----

        internal static bool IsLive(GameObject go) => go != null && go.activeInHierarchy;

        internal static List<GameObject> Tree(GameObject root)
        {
            var list = new List<GameObject>();
            void Add(GameObject g) { list.Add(g); foreach (var c in g.children) Add(c); }
            Add(root);
            return list;
        }

        /// <summary>Brings every component under go in line with its active state: Awake once when it is first
        /// active, OnEnable/OnDisable as it turns on or off; deactivation stops its coroutines.</summary>
        internal static void Sync(GameObject go)
        {
            if (deferDepth > 0 || go.destroyed) return;
            foreach (var g in Tree(go))
                foreach (var c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb) SyncBehaviour(mb);
                    else if (c is Animator a && !IsLive(g)) a.ResetState();
                }
        }

        internal static void SyncBehaviour(MonoBehaviour mb)
        {
            if (deferDepth > 0 || mb.destroyed || mb.go == null) return;
            if (!mb.awakened && IsLive(mb.go))
            {
                mb.awakened = true;
                CallMagic(mb, "Awake");
            }
            bool on = !mb.destroyed && mb.awakened && mb.enabled && IsLive(mb.go);
            if (on && !mb.onEnabledCalled)
            {
                mb.onEnabledCalled = true;
                CallMagic(mb, "OnEnable");
            }
            else if (!on && mb.onEnabledCalled)
            {
                mb.onEnabledCalled = false;
                CallMagic(mb, "OnDisable");
            }
            if (!IsLive(mb.go)) foreach (var c in mb.routines.ToArray()) StopRoutine(c);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go) DestroyObject(go);
            else if (obj is Transform t) Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        static void DestroyObject(GameObject go)
        {
            if (go.destroyed || go.dying) return;
            var all = Tree(go);
            foreach (var g in all) g.dying = true;
            foreach (var g in all)
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                    if (mb.onEnabledCalled && !mb.destroyed) { mb.onEnabledCalled = false; CallMagic(mb, "OnDisable"); }
            foreach (var g in all)
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                    if (mb.awakened && !mb.destroyed) CallMagic(mb, "OnDestroy");
            foreach (var g in all)
            {
                foreach (var c in g.components) Forget(c);
                g.destroyed = true;
            }
            go.parent?.children.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.onEnabledCalled) { mb.onEnabledCalled = false; CallMagic(mb, "OnDisable"); }
                if (mb.awakened) CallMagic(mb, "OnDestroy");
            }
            Forget(c);
            c.go.components.Remove(c);
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is Animator a) animationEvents.Remove(a);
            if (!(c is MonoBehaviour mb)) return;
            foreach (var r in mb.routines.ToArray()) StopRoutine(r);
            invokes.RemoveAll(i => ReferenceEquals(i.target, mb));
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (var g in objects.ToArray())
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- reflection ----

        /// <summary>A method by name on the type or a base (any access): with one parameter that takes value when a
        /// value is given, else without parameters.</summary>
        internal static MethodInfo FindMethod(Type type, string name, object value)
        {
            var key = (type, name, value?.GetType());
            if (methods.TryGetValue(key, out var found)) return found;
            MethodInfo noArgs = null, oneArg = null;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0 && noArgs == null) noArgs = m;
                    else if (ps.Length == 1 && value != null && oneArg == null && ps[0].ParameterType.IsInstanceOfType(value)) oneArg = m;
                }
            return methods[key] = oneArg ?? noArgs;
        }

        static MethodInfo Magic(Type type, string name) => FindMethod(type, name, null);

        static void CallMagic(MonoBehaviour mb, string name)
        {
            var m = Magic(mb.GetType(), name);
            if (m != null) Call(mb, m, null);
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
            catch (Exception e) { LogException(e); }
            return null;
        }

        internal static void LogException(Exception e)
        {
            exceptions.Add(e);
            Player.Output?.Invoke(e.ToString());
        }

        // ---- coroutines ----

        internal static void InactiveCoroutineError(MonoBehaviour mb) =>
            Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!IsLive(owner.go)) { InactiveCoroutineError(owner); return null; }
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Add(routine);
            owner.routines.Add(c);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        /// <summary>Runs the coroutine to its next yield: null waits a frame, WaitForSeconds the time, a Coroutine
        /// until it ends, an IEnumerator (a CustomYieldInstruction too) runs nested at once.</summary>
        static void Step(Coroutine c)
        {
            while (!c.stopped && !c.done)
            {
                if (c.stack.Count == 0) { Finish(c); return; }
                var top = c.stack[c.stack.Count - 1];
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    LogException(e);
                    StopRoutine(c);
                    return;
                }
                if (c.stopped || c.done) return;
                if (!moved) { c.stack.RemoveAt(c.stack.Count - 1); continue; }
                object y = top.Current;
                c.resumeFrame = frame + 1;
                switch (y)
                {
                    case WaitForSeconds w:
                        c.waitUntil = time + w.seconds - Epsilon;
                        return;
                    case Coroutine inner:
                        if (inner.done) continue;
                        c.waitingFor = inner;
                        inner.waiters.Add(c);
                        return;
                    case IEnumerator nested:
                        c.stack.Add(nested);
                        continue;
                    default:
                        return;
                }
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            c.owner.routines.Remove(c);
            coroutines.Remove(c);
            foreach (var w in c.waiters)
                if (!w.stopped && !w.done && w.waitingFor == c) { w.waitingFor = null; Step(w); }
        }

        internal static void StopRoutine(Coroutine c)
        {
            c.stopped = true;
            c.owner.routines.Remove(c);
            coroutines.Remove(c);
        }

        static void RunCoroutines()
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.stopped || c.waitingFor != null || c.resumeFrame > frame || c.waitUntil > time) continue;
                c.waitUntil = 0;
                Step(c);
            }
        }

        // ---- animation events ----

        internal static void AddAnimationEvent(Animator animator, string state, float t, string method)
        {
            if (!animationEvents.TryGetValue(animator, out var list)) animationEvents[animator] = list = new List<AnimationEvent>();
            list.Add(new AnimationEvent { state = state, time = t, method = method });
        }

        internal static void AnimatorPlayed(Animator animator, string state)
        {
            if (!animationEvents.TryGetValue(animator, out var list)) return;
            foreach (var e in list)
                if (e.state == state) pendingEvents.Add(new PendingEvent { animator = animator, play = animator.playId, due = time + e.time - Epsilon, method = e.method });
        }

        static void RunAnimationEvents()
        {
            foreach (var p in pendingEvents.Where(p => p.due <= time).OrderBy(p => p.due).ToList())
            {
                pendingEvents.Remove(p);
                var a = p.animator;
                if (a.destroyed || a.playId != p.play || !a.isActiveAndEnabled) continue;
                a.gameObject.SendMessage(p.method, null, SendMessageOptions.RequireReceiver);
            }
        }

        // ---- scenes ----

        internal static void LoadScene(int index)
        {
            if (index < 0 || index >= scenes.Count)
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingScene = index;
            // A press from the host comes between frames: its load waits for the end of the next
            // frame, as a press inside a frame does in Unity. Only the first scene loads at once.
            if (!inFrame && deferDepth == 0 && activeScene < 0) LoadPending();
        }

        static void LoadPending()
        {
            while (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                foreach (var root in objects.Where(g => g.parent == null && !g.destroyed && !g.dontDestroy && !g.assetRoot).ToList())
                    DestroyObject(root);
                pendingDestroys.RemoveAll(o => o.destroyed);
                activeScene = index;
                deferDepth++;
                try { scenes[index].Value(); }
                catch (Exception e) { LogException(e); }
                finally { deferDepth--; }
                foreach (var root in objects.Where(g => g.parent == null && !g.destroyed).ToList()) Sync(root);
                Compact();
            }
        }

        internal static Scene ActiveScene() => activeScene < 0 ? default : new Scene(scenes[activeScene].Key, activeScene);

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var sources = Tree(src);
            GameObject root;
            deferDepth++;
            try
            {
                foreach (var s in sources)
                {
                    var c = new GameObject(s.name)
                    {
                        active = s.active, localPosition = s.localPosition, localRotation = s.localRotation,
                        localScale = s.localScale, anchorMin = s.anchorMin, anchorMax = s.anchorMax, pivot = s.pivot, sizeDelta = s.sizeDelta
                    };
                    if (s.isRect) c.AddComponent<RectTransform>();
                    map[s] = c;
                    if (s != src)
                    {
                        var p = (GameObject)map[s.parent];
                        c.parent = p;
                        p.children.Add(c);
                    }
                }
                foreach (var s in sources)
                    foreach (var comp in s.components)
                    {
                        if (comp is Transform || comp.destroyed) continue;
                        var c = (GameObject)map[s];
                        var nc = (Component)Activator.CreateInstance(comp.GetType(), true);
                        nc.go = c;
                        c.components.Add(nc);
                        map[comp] = nc;
                        if (nc is MonoBehaviour mb) behaviours.Add(mb);
                    }
                foreach (var kv in map.ToArray())
                {
                    if (!(kv.Key is Component sc)) continue;
                    CopyFields(sc, kv.Value, map, 0);
                    if (sc is Animator a && animationEvents.TryGetValue(a, out var events))
                        animationEvents[(Animator)kv.Value] = new List<AnimationEvent>(events);
                }
                root = (GameObject)map[src];
                root.name = src.name + "(Clone)";
                var st = src.transform;
                if (parent == null || worldStays)
                {
                    root.localPosition = st.position;
                    root.localRotation = st.rotation;
                    root.localScale = st.lossyScale;
                }
                if (parent != null) root.transform.SetParent(parent, worldStays);
                if (position.HasValue)
                {
                    root.transform.position = position.Value;
                    root.transform.rotation = rotation.Value;
                }
            }
            finally { deferDepth--; }
            Sync(root);
            return original is Component oc ? (Object)map[oc] : root;
        }

        /// <summary>Copies the instance fields (public and private; not [NonSerialized], readonly or delegates) of the
        /// types a clone keeps: values, engine objects (remapped inside the clone), UnityEvents, lists and arrays of
        /// those, [Serializable] plain classes. Other fields keep what the constructor gave them.</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || !Copyable(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
        }

        static bool Copyable(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Copyable(t.GetElementType());
            if (IsList(t)) return Copyable(t.GetGenericArguments()[0]);
            return IsPlainSerializable(t);
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsPlainSerializable(Type t) =>
            t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly
            && !t.Assembly.GetName().Name.StartsWith("System", StringComparison.Ordinal);

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string) return v;
            if (v is Object o)
            {
                if (map.TryGetValue(o, out var mapped)) return mapped;
                if (o is Transform tr && tr.go != null && map.TryGetValue(tr.go, out var g)) return ((GameObject)g).transform;
                return o;
            }
            if (v is UnityEventBase e) return e.Copy(target => target is Object t && map.TryGetValue(t, out var m) ? m : target);
            var type = v.GetType();
            if (type.IsValueType) return v;
            if (v is Array a)
            {
                var n = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return n;
            }
            if (IsList(type))
            {
                var n = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) n.Add(CopyValue(item, map, depth));
                return n;
            }
            if (IsPlainSerializable(type))
            {
                if (depth >= 10) return null;
                object n = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }

        // ---- host helpers ----

        static bool IsEngineType(Type t) =>
            t.Assembly == typeof(Engine).Assembly && t.Namespace != null && t.Namespace != "UnityEngine.Purchasing"
            && (t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine.", StringComparison.Ordinal) || t.Namespace == "TMPro");

        internal static void FillBlanks(GameObject root)
        {
            foreach (var g in Tree(root))
                foreach (var c in g.components.ToArray())
                {
                    if (c.destroyed || IsEngineType(c.GetType())) continue;
                    for (var t = c.GetType(); t != null && !IsEngineType(t); t = t.BaseType)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(HideInInspector), false)) continue;
                            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                            if (f.GetValue(c) != null) continue;
                            var ft = f.FieldType;
                            object blank = null;
                            if (ft.IsArray && IsEngineType(ft.GetElementType())) blank = Array.CreateInstance(ft.GetElementType(), 0);
                            else if (IsList(ft) && IsEngineType(ft.GetGenericArguments()[0])) blank = Activator.CreateInstance(ft);
                            else if (IsEngineType(ft)) blank = Blank(ft, f.Name, g);
                            if (blank != null) f.SetValue(c, blank);
                        }
                }
        }

        static object Blank(Type type, string name, GameObject owner)
        {
            if (type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
            if (type == typeof(UI.Graphic)) type = typeof(UI.Image);
            if (type == typeof(TMPro.TMP_Text)) type = typeof(TMPro.TextMeshProUGUI);
            if (type.IsAbstract) return null;
            if (typeof(UnityEventBase).IsAssignableFrom(type)) return Activator.CreateInstance(type, true);
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
            {
                if (!typeof(Object).IsAssignableFrom(type)) return null;
                var asset = (Object)Activator.CreateInstance(type, true);
                asset.name = name;
                return asset;
            }
            var child = new GameObject(name);
            if (owner.isRect) child.AddComponent<RectTransform>();
            child.transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject)) return child;
            if (type == typeof(Transform)) return child.transform;
            return child.AddComponent(type);
        }

        internal static Object Load(string path, Type type)
        {
            if (resources.TryGetValue(path, out var o) && o != null)
            {
                if (type == null || type.IsInstanceOfType(o)) return o;
                if (o is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
                return null;
            }
            string[] parts = path.ToLowerInvariant().Split('/');
            if (type == null)
            {
                type = typeof(GameObject);
                if (parts.Any(p => p == "audio" || p == "sound" || p == "sounds" || p == "sfx" || p == "music")) type = typeof(AudioClip);
                else if (parts.Any(p => p == "sprites" || p == "textures" || p == "icons" || p == "images")) type = typeof(Sprite);
                else if (parts.Contains("materials")) type = typeof(Material);
            }
            string key = type.FullName + ":" + path;
            if (placeholders.TryGetValue(key, out o) && o != null) return o;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(GameObject)) o = Player.NewPrefab(name);
            else if (typeof(Component).IsAssignableFrom(type)) o = Player.NewPrefab(name).AddComponent(type);
            else { o = (Object)Activator.CreateInstance(type, true); o.name = name; }
            return placeholders[key] = o;
        }

        internal static Camera MainCamera()
        {
            foreach (var g in objects)
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (var c in g.components)
                        if (c is Camera cam && cam.enabled && !cam.destroyed) return cam;
            if (defaultCamera == null)
            {
                defaultCamera = Player.NewPrefab("Main Camera");
                defaultCamera.localPosition = new Vector3(0, 0, -10);
                defaultCamera.AddComponent<Camera>();
            }
            return defaultCamera.GetComponent<Camera>();
        }

        internal static void Reset()
        {
            pendingScene = -1;
            for (int pass = 0; pass < 3; pass++)
                foreach (var root in objects.Where(g => g.parent == null && !g.destroyed).ToList()) DestroyObject(root);
            foreach (var g in objects)
            {
                foreach (var c in g.components) c.destroyed = true;
                g.destroyed = true;
            }
            foreach (var o in resources.Values.Concat(placeholders.Values)) if (o != null) o.destroyed = true;
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            delayedDestroys.Clear();
            scheduled.Clear();
            scenes.Clear();
            activeScene = -1;
            resources.Clear();
            placeholders.Clear();
            animationEvents.Clear();
            pendingEvents.Clear();
            GUI.labels.Clear();
            defaultCamera = null;
            time = 0;
            frame = 0;
            inFrame = false;
            deferDepth = 0;
            Player.FrameTime = Player.DefaultFrameTime;
            Player.QuitRequested = false;
            Input.Clear();
            PlayerPrefs.DeleteAll();
            exceptions.Clear();
        }
    }
}
