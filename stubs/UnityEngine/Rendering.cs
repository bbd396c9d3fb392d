// Stand-in for Unity's rendering, particles, lights, audio, animation, camera and immediate-mode GUI
// (UnityEngine). Nothing is drawn or heard: each component keeps its state so that results can be read.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public static class Shader
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<int, Color>(source.colors);
            mainTextureOffset = source.mainTextureOffset;
        }

        public Vector2 mainTextureOffset { get; set; }
        public Color color { get => GetColor(Shader.PropertyToID("_Color")); set => SetColor(Shader.PropertyToID("_Color"), value); }
        /// <summary>
        /// Gives true only once a color has been set for the id. Unity answers from the shader, so
        /// a fresh material reports no properties here.
        /// </summary>
        public bool HasProperty(int id) => colors.ContainsKey(id);
        public Color GetColor(int id) => colors.TryGetValue(id, out var c) ? c : Color.clear;
        public void SetColor(int id, Color c) => colors[id] = c;
        public void SetColor(string name, Color c) => SetColor(Shader.PropertyToID(name), c);
    }

    public class Renderer : Component
    {
        Material shared;
        bool instanced;

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public Material sharedMaterial { get => shared; set { shared = value; instanced = false; } }

        // Reading material gives the renderer its own copy, as Unity does.
        public Material material
        {
            get
            {
                if (!instanced && shared != null)
                {
                    shared = new Material(shared) { name = shared.name + " (Instance)" };
                    instanced = true;
                }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Gradient colorGradient { get; set; } = new Gradient();
        public int positionCount { get => positions.Length; set => System.Array.Resize(ref positions, value); }
        /// <summary>
        /// An index outside positionCount throws IndexOutOfRangeException; Unity logs an error
        /// instead.
        /// </summary>
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class TrailRenderer : Renderer
    {
        Gradient gradient = new Gradient();

        public float time { get; set; } = 5f;
        public int clearCount { get; private set; }
        // Unity hands out a copy of the gradient.
        public Gradient colorGradient
        {
            get { var g = new Gradient(); g.SetKeys(gradient.colorKeys, gradient.alphaKeys); return g; }
            set { gradient = new Gradient(); gradient.SetKeys(value.colorKeys, value.alphaKeys); }
        }
        public void Clear() => clearCount++;
    }

    public class ParticleSystem : Component
    {
        [System.Serializable]
        internal class State
        {
            public bool emissionEnabled = true;
            public float rateOverTime = 10f;
            public float startLifetime = 5f;
            public bool playing = true;
        }

        internal State state = new State();

        public bool isPlaying => state.playing;
        public void Play() => state.playing = true;
        public void Stop() => state.playing = false;

        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);

        /// <summary>
        /// Only a constant is kept; curve and random modes are not modelled.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct EmissionModule
        {
            readonly ParticleSystem owner;
            internal EmissionModule(ParticleSystem owner) { this.owner = owner; }
            public bool enabled { get => owner.state.emissionEnabled; set => owner.state.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => owner.state.rateOverTime; set => owner.state.rateOverTime = value.constant; }
        }

        public struct MainModule
        {
            readonly ParticleSystem owner;
            internal MainModule(ParticleSystem owner) { this.owner = owner; }
            public MinMaxCurve startLifetime { get => owner.state.startLifetime; set => owner.state.startLifetime = value.constant; }
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public Color color { get; set; } = Color.white;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public int playCount { get; private set; }
        /// <summary>
        /// Plays even with no clip. isPlaying stays true until Stop, whereas in Unity it turns
        /// false when the clip ends.
        /// </summary>
        public void Play() { isPlaying = true; playCount++; }
        public void Stop() => isPlaying = false;
    }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public class Animator : Behaviour
    {
        Dictionary<int, object> parameters = new Dictionary<int, object>();
        static readonly Dictionary<string, int> hashes = new Dictionary<string, int>();

        public AnimatorCullingMode cullingMode { get; set; }

        public static int StringToHash(string name)
        {
            // The ids are not Unity's values. string.GetHashCode can differ between runs on .NET
            // Core, so they should not be stored.
            if (!hashes.TryGetValue(name, out int id)) hashes[name] = id = name.GetHashCode() & 0x7fffffff;
            return id;
        }

        public void SetFloat(int id, float value) => parameters[id] = value;
        public void SetInteger(int id, int value) => parameters[id] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        /// <summary>
        /// Stays true until ResetTrigger, with no transition to consume it. Any name is accepted,
        /// where Unity warns about a parameter the controller lacks.
        /// </summary>
        public void SetTrigger(int id) => parameters[id] = true;
        public void ResetTrigger(int id) => parameters[id] = false;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public float GetFloat(int id) => parameters.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public int GetInteger(int id) => parameters.TryGetValue(id, out var v) && v is int i ? i : 0;
        public bool GetBool(int id) => parameters.TryGetValue(id, out var v) && v is bool b && b;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public bool GetBool(string name) => GetBool(StringToHash(name));
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;

        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsOfType<Camera>())
                    if (c.CompareTag("MainCamera") && c.enabled) return c;
                return null;
            }
        }

        // Perspective projection: x and y in 0..1 across the view, z the distance along the view axis.
        public Vector3 WorldToViewportPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Mathf.Abs(local.z) < 1e-6f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (local.z * tan * aspect) * 0.5f, 0.5f + local.y / (local.z * tan) * 0.5f, local.z);
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public class GUI
    {
        /// <summary>The text of the last label drawn.</summary>
        public static string lastLabel { get; private set; }

        static GUI() { Engine.ResetState += () => lastLabel = null; }

        /// <summary>
        /// Works from anywhere; Unity throws when GUI functions are called outside OnGUI.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => lastLabel = text;
        public static void Label(Rect position, string text) => lastLabel = text;
    }
}
