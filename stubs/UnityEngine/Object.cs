// Stand-in for the Unity engine: the object model - Object (Unity's null semantics, Instantiate,
// Destroy, Find), GameObject, Component, Behaviour, MonoBehaviour (coroutines, Invoke, SendMessage),
// Transform, RectTransform and ScriptableObject. The lifecycle and the frames run in Engine (Player.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int lastId;
        [NonSerialized] internal int id = ++lastId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) { objectName = value; }

        public HideFlags hideFlags { get; set; }

        static bool Alive(Object o) => (object)o != null && !o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            if ((object)x == null || (object)y == null) return !Alive(x) && !Alive(y);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => Alive(exists);

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode() => id;
        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, false, position, rotation);

        /// <summary>Destroyed at the end of the current frame (of the next one when no frame runs).</summary>
        public static void Destroy(Object obj) { if (Alive(obj)) Engine.pendingDestroys.Add(obj); }

        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            if (t <= 0) Destroy(obj);
            else Engine.delayedDestroys.Add(new KeyValuePair<Object, double>(obj, Engine.time + t));
        }

        public static void DestroyImmediate(Object obj) { if (Alive(obj)) Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.dontDestroy = true;
        }

        /// <summary>The first such object on an active GameObject of the scenes, or null.</summary>
        public static Object FindObjectOfType(Type type) => Engine.FindAll(type).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindAll(typeof(T)).Cast<T>().ToArray();
    }

    public class ScriptableObject : Object { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;

        internal override string GetName() => go != null ? go.name : base.GetName();
        internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (go != null && this is MonoBehaviour mb) Engine.SyncBehaviour(mb);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && go != null && Engine.IsLive(go);
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awakened, started, onEnabledCalled;
        [NonSerialized] internal List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName)
        {
            var m = Engine.FindMethod(GetType(), methodName, null);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            if (!Engine.IsLive(go)) { Engine.InactiveCoroutineError(this); return null; }
            return Engine.StartRoutine(this, (IEnumerator)m.Invoke(this, null), methodName);
        }

        /// <summary>Stops the coroutines started with StartCoroutine(methodName).</summary>
        public void StopCoroutine(string methodName)
        {
            foreach (var c in routines.ToArray()) if (c.methodName == methodName) Engine.StopRoutine(c);
        }

        public void StopCoroutine(Coroutine routine) => Engine.StopRoutine(routine);

        public void StopAllCoroutines() { foreach (var c in routines.ToArray()) Engine.StopRoutine(c); }

        public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.InvokeCall { target = this, method = methodName, due = Engine.time + time });
        public void CancelInvoke() => Engine.invokes.RemoveAll(i => ReferenceEquals(i.target, this));

        public static void print(object message) => Debug.Log(message);
    }

    public sealed class GameObject : Object
    {
        // Tree and transform state live here; Transform and RectTransform are views of it.
        [NonSerialized] internal GameObject parent;
        [NonSerialized] internal List<GameObject> children = new List<GameObject>();
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool active = true, assetRoot, dontDestroy, dying;
        [NonSerialized] internal Vector3 localPosition;
        [NonSerialized] internal Quaternion localRotation = Quaternion.identity;
        [NonSerialized] internal Vector3 localScale = Vector3.one;
        [NonSerialized] internal bool isRect;
        [NonSerialized] internal Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f), sizeDelta = new Vector2(100, 100);

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { go = this });
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (parent == null ? !assetRoot : parent.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            active = value;
            Engine.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (destroyed) return null;
            if (componentType == typeof(Transform)) return transform;
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (componentType == typeof(RectTransform))
            {
                if (!isRect) { isRect = true; components[0] = new RectTransform { go = this }; }
                return transform;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) { Engine.behaviours.Add(mb); Engine.SyncBehaviour(mb); }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T GetComponentInParent<T>()
        {
            for (var g = this; g != null; g = g.parent)
                if (g.activeInHierarchy) { var c = g.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (var g in Engine.Tree(this))
                if (includeInactive || g.activeInHierarchy) list.AddRange(g.components.Where(c => !c.destroyed).OfType<T>());
            return list.ToArray();
        }

        /// <summary>Calls the named method (any access, this type or a base) on every MonoBehaviour here;
        /// nothing on an inactive object.</summary>
        internal void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (var c in components.ToArray())
                {
                    if (!(c is MonoBehaviour) || c.destroyed) continue;
                    var m = Engine.FindMethod(c.GetType(), methodName, value);
                    if (m == null) continue;
                    received = true;
                    // A method that returns IEnumerator runs as a coroutine, as Unity does.
                    if (Engine.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value }) is System.Collections.IEnumerator routine)
                        Engine.StartRoutine((MonoBehaviour)c, routine, null);
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver) => SendMessage(methodName, null, options);

        /// <summary>An active object by name, or by path from a root ("a/b/c").</summary>
        public static GameObject Find(string name)
        {
            foreach (var g in Engine.objects)
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                if (name.Contains('/'))
                {
                    if (g.parent != null) continue;
                    var t = g.transform.Find(name.Substring(name.IndexOf('/') + 1));
                    if (g.name == name.Substring(0, name.IndexOf('/')) && t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                else if (g.name == name) return g;
            }
            return null;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform() { }

        public Vector3 localPosition { get => go.localPosition; set => go.localPosition = value; }
        public Vector3 localScale { get => go.localScale; set => go.localScale = value; }
        public Vector3 localEulerAngles { get => go.localRotation.eulerAngles; set => go.localRotation = Quaternion.Euler(value.x, value.y, value.z); }

        public Transform parent { get => go.parent?.transform; set => SetParent(value, true); }
        public int childCount => go.children.Count;

        internal Quaternion rotation
        {
            get => go.parent == null ? go.localRotation : parent.rotation * go.localRotation;
            set => go.localRotation = go.parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        internal Vector3 lossyScale => go.parent == null ? go.localScale : Vector3.Scale(parent.lossyScale, go.localScale);

        /// <summary>World position: the parent's position plus the parent's rotation of (local position times the parent's scale).</summary>
        public Vector3 position
        {
            get => go.parent == null ? go.localPosition : parent.TransformPoint(go.localPosition);
            set => go.localPosition = go.parent == null ? value : parent.InverseTransformPoint(value);
        }

        internal Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => go.localRotation = go.localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        public void Translate(Vector3 translation) => position += rotation * translation;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            GameObject newParent = parent?.go;
            if (newParent == go.parent) return;
            for (var g = newParent; g != null; g = g.parent)
                if (g == go) throw new InvalidOperationException("Cannot make a GameObject a child of itself or of one of its children.");
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            go.parent?.children.Remove(go);
            go.parent = newParent;
            newParent?.children.Add(go);
            if (worldPositionStays)
            {
                rotation = rot;
                Vector3 ps = newParent == null ? Vector3.one : parent.lossyScale;
                go.localScale = new Vector3(ps.x == 0 ? scale.x : scale.x / ps.x, ps.y == 0 ? scale.y : scale.y / ps.y, ps.z == 0 ? scale.z : scale.z / ps.z);
                position = pos;
            }
            Engine.Sync(go);
        }

        public Transform GetChild(int index) => go.children[index].transform;

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place in this stub, unlike Unity, which reorders it among
            // the scene's root objects.
            if (go.parent == null) return;
            var list = go.parent.children;
            list.Remove(go);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), go);
        }

        /// <summary>A child by name, or by path ("a/b/c"); inactive children included.</summary>
        public Transform Find(string n)
        {
            var g = go;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                g = g.children.FirstOrDefault(c => c.name == part && !c.destroyed);
                if (g == null) return null;
            }
            return g.transform;
        }

        /// <summary>Walks the children by index, so changing them while looping skips some, as in Unity.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < go.children.Count; i++) yield return go.children[i].transform;
        }
    }

    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }

        public Vector2 anchorMin { get => go.anchorMin; set => go.anchorMin = value; }
        public Vector2 anchorMax { get => go.anchorMax; set => go.anchorMax = value; }
        public Vector2 pivot { get => go.pivot; set => go.pivot = value; }
        public Vector2 sizeDelta { get => go.sizeDelta; set => go.sizeDelta = value; }

        /// <summary>The size is sizeDelta (anchors are not stretched against the parent).</summary>
        public Rect rect => new Rect(-go.pivot.x * go.sizeDelta.x, -go.pivot.y * go.sizeDelta.y, go.sizeDelta.x, go.sizeDelta.y);
    }
}
