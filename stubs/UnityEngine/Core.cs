// Stand-in for Unity's runtime services (UnityEngine): Time, Screen, Application, Input, PlayerPrefs,
// Resources, Debug and the inspector attributes. The values the player would read from the device
// are set by the host.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        /// <summary>
        /// deltaTime is not capped here, unlike Unity, which limits it to Time.maximumDeltaTime.
        /// </summary>
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            // Advances by frame lengths only, unlike Unity, which reads the real clock.
            realtimeSinceStartup += dt;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = realtimeSinceStartup = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum RuntimePlatform { WindowsEditor, WindowsPlayer, LinuxPlayer, Android, IPhonePlayer }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
        public int fingerId { get; set; }
    }

    public static class Input
    {
        static readonly bool[] down = new bool[3], up = new bool[3], held = new bool[3];

        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount => touches.Length;

        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];
        public static bool GetMouseButton(int button) => held[button];

        /// <summary>The host presses or releases a mouse button for the coming frame.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed && !held[button]) down[button] = true;
            if (!pressed && held[button]) up[button] = true;
            held[button] = pressed;
        }

        internal static void EndFrame()
        {
            Array.Clear(down, 0, 3);
            Array.Clear(up, 0, 3);
        }

        internal static void Reset()
        {
            EndFrame();
            Array.Clear(held, 0, 3);
            mousePosition = Vector3.zero;
            touches = new Touch[0];
        }
    }

    /// <summary>An in-memory store for the run.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> store = new Dictionary<string, object>();

        public static bool HasKey(string key) => store.ContainsKey(key);
        public static void DeleteKey(string key) => store.Remove(key);
        public static void DeleteAll() => store.Clear();
        /// <summary>
        /// Save does nothing here, unlike Unity, which writes the prefs to disk.
        /// </summary>
        public static void Save() { }

        public static void SetInt(string key, int value) => store[key] = value;
        public static void SetFloat(string key, float value) => store[key] = value;
        public static void SetString(string key, string value) => store[key] = value;

        public static int GetInt(string key, int defaultValue = 0) => store.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => store.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => store.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }

    /// <summary>Prefabs and assets that the host registers by name; there are no asset files.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) => assets[path] = asset;
        internal static void Clear() => assets.Clear();

        public static Object Load(string path) => assets.TryGetValue(path, out var a) ? a : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;

        /// <summary>Every component of the type in the scene, on inactive objects too.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            // Prefabs are left out, since they are not in Engine.objects; Unity's
            // FindObjectsOfTypeAll also returns loaded assets.
            foreach (var go in Engine.objects.ToArray())
                foreach (var c in go.components)
                    if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
        /// <summary>
        /// Both draw nothing here, unlike Unity, which draws them in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute() { }
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }

    /// <summary>The Android Java bridge. There is no Android device here: every construction fails.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new Exception("AndroidJavaObject: no Android device (" + className + ")");
        }

        public T Call<T>(string method, params object[] args) => throw new Exception("AndroidJavaObject: no Android device");
        public T Get<T>(string field) => throw new Exception("AndroidJavaObject: no Android device");
        public T GetStatic<T>(string field) => throw new Exception("AndroidJavaObject: no Android device");
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    /// <summary>Remote settings: values the host sets, and the Updated event it raises when the service answers.</summary>
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static event UpdatedEventHandler Updated;

        static RemoteSettings() { Engine.ResetState += () => { values.Clear(); Updated = null; }; }

        public static void Set(string key, object value) => values[key] = value;
        public static void RaiseUpdated() => Updated?.Invoke();

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) ? Convert.ToSingle(v, CultureInfo.InvariantCulture) : defaultValue;
    }
}
