// Stand-in for the Unity engine: Time, Input, Screen, Camera, Physics2D (point hits on 2D colliders),
// Resources, SceneManager, Application, Debug, PlayerPrefs (in memory), JsonUtility, GUI, attributes,
// SortingGroup and PostProcessing.GraphicsUtils.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => Player.FrameTime;
        public static float unscaledDeltaTime => Player.FrameTime;
        public static float time => (float)Engine.time;
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Home, End, PageUp, PageDown,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Menu
    }

    /// <summary>Set by the host through Player.MouseDown/MouseUp/KeyDown; only the left mouse button exists.</summary>
    public static class Input
    {
        static bool held, down, seen, releaseAfterFrame;
        static Vector3 position;
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition => position;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);

        internal static void Press(Vector3 screenPos)
        {
            position = screenPos;
            held = down = true;
            seen = releaseAfterFrame = false;
        }

        internal static void Release()
        {
            if (held && !seen) releaseAfterFrame = true;
            else held = false;
        }

        internal static void PressKey(KeyCode key) => keys.Add(key);

        internal static void EndFrame()
        {
            seen = true;
            down = false;
            keys.Clear();
            if (releaseAfterFrame) { held = false; releaseAfterFrame = false; }
        }

        internal static void Clear()
        {
            held = down = seen = releaseAfterFrame = false;
            position = Vector3.zero;
            keys.Clear();
        }
    }

    /// <summary>A portrait phone screen.</summary>
    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5;

        /// <summary>The first enabled camera on an active object, else a default one at (0, 0, -10) outside the scene.</summary>
        public static Camera main => Engine.MainCamera();

        /// <summary>1:1 - world x, y are the screen x, y; z is the camera's z plus the given z.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => new Vector3(position.x, position.y, transform.position.z + position.z);
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        internal virtual Vector2 Size => new Vector2(1, 1);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal override Vector2 Size => size;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            var hits = RaycastAll(origin, direction);
            return hits.Length > 0 ? hits[0] : default;
        }

        /// <summary>The enabled colliders on active objects whose box (position plus offset, size times the lossy scale;
        /// rotation ignored) holds the origin, topmost first: lowest z (nearest the camera), then the latest created.
        /// The direction is not followed: src passes Vector3.forward, which is zero in 2D.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            var hits = new List<KeyValuePair<Collider2D, float>>();
            foreach (var g in Engine.objects)
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                foreach (var c in g.components)
                {
                    if (!(c is Collider2D col) || !col.enabled || col.destroyed) continue;
                    var t = col.transform;
                    Vector3 s = t.lossyScale, p = t.position;
                    Vector2 size = col.Size;
                    float cx = p.x + col.offset.x * s.x, cy = p.y + col.offset.y * s.y;
                    float hw = Math.Abs(size.x * s.x) / 2, hh = Math.Abs(size.y * s.y) / 2;
                    if (Math.Abs(origin.x - cx) <= hw && Math.Abs(origin.y - cy) <= hh) hits.Add(new KeyValuePair<Collider2D, float>(col, p.z));
                }
            }
            return hits.Select((h, i) => new { h, i }).OrderBy(x => x.h.Value).ThenByDescending(x => x.i)
                .Select(x => new RaycastHit2D { collider = x.h.Key }).ToArray();
        }
    }

    public static class Resources
    {
        /// <summary>The registered asset, else a blank placeholder chosen by the path (rule in Player).</summary>
        public static Object Load(string path) => Engine.Load(path, null);
        public static T Load<T>(string path) where T : Object => Engine.Load(path, typeof(T)) as T;
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static bool isEditor => false;
        public static string version => "1.0";
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) => Player.Output?.Invoke("OpenURL " + url);

        public static void Quit()
        {
            Player.QuitRequested = true;
            Player.Output?.Invoke("Quit");
        }
    }

    public static class Debug
    {
        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Player.Output?.Invoke(Text(message));
        public static void LogWarning(object message) => Player.Output?.Invoke("Warning: " + Text(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Player.Output?.Invoke("Error: " + Text(message));
    }

    /// <summary>In memory; Player.Reset clears it.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
        public static void DeleteKey(string key) => values.Remove(key);
        public static void DeleteAll() => values.Clear();
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>Public fields by exact name. As with Unity's serializer, a [Serializable] class field or a list the
        /// JSON leaves out is an empty instance, never null.</summary>
        public static T FromJson<T>(string json)
        {
            T result = JsonSerializer.Deserialize<T>(json, options);
            if (result != null) FillNulls(result, 0);
            return result;
        }

        static void FillNulls(object o, int depth)
        {
            if (depth > 10) return;
            foreach (var f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                var t = f.FieldType;
                object v = f.GetValue(o);
                if (v == null)
                {
                    if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                    else if (t.IsClass && t != typeof(string) && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null) v = Activator.CreateInstance(t);
                    if (v != null) f.SetValue(o, v);
                }
                if (v != null && !(v is string) && !(v is IEnumerable) && t.IsClass) FillNulls(v, depth + 1);
            }
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public sealed class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public class GUI
    {
        /// <summary>The texts that Label drew in the latest frame (Player.Labels).</summary>
        internal static readonly List<string> labels = new List<string>();

        /// <summary>No pixels are drawn (the player has no screen): the text is kept for the frame.</summary>
        public static void Label(Rect position, string text, GUIStyle style) => labels.Add(text);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public abstract class PropertyAttribute : Attribute { }

    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    public class SpaceAttribute : PropertyAttribute
    {
        public readonly float height;
        public SpaceAttribute(float height) { this.height = height; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }

        public string name { get; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => Engine.ActiveScene();

        /// <summary>Builds the registered scene at the end of the current frame (of the next one when no frame runs; the first scene at once).</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);

        public static void LoadScene(string sceneName)
        {
            int index = Engine.scenes.FindIndex(s => s.Key == sceneName);
            if (index < 0) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            else Engine.LoadScene(index);
        }
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}

namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        public static void Destroy(Object obj) => Object.Destroy(obj);
    }
}
