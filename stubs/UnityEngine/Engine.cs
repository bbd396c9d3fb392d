// Stand-in for the Unity player loop: the host (the example or a test) drives frames through
// Engine.Frame and clears the scene with Engine.Reset. Messages are found by name on each
// component, as Unity does, and coroutines are resumed in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> pendingStart = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal static event Action ResetState;

        /// <summary>Creates a prefab: an object outside the scene, registered as a resource by its name.</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            objects.Remove(go);
            go.asset = true;
            Resources.Register(name, go);
            return go;
        }

        /// <summary>Runs one frame of the given length in Unity's order.</summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            RunStarts();
            // Physics steps once a frame with the frame's deltaTime here, unlike Unity, which runs
            // fixed steps of Time.fixedDeltaTime, zero or several a frame.
            Physics.Step(Time.deltaTime);
            AI.NavMeshAgent.StepAll(Time.deltaTime);
            RunStarts();
            Broadcast("Update");
            ResumeCoroutines(false);
            Broadcast("LateUpdate");
            // OnGUI runs once a frame here, unlike Unity, which calls it for each GUI event,
            // layout and repaint included.
            Broadcast("OnGUI");
            ResumeCoroutines(true);
            Input.EndFrame();
            RunDestroys();
        }

        /// <summary>Runs frames of the given length for the given time.</summary>
        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += deltaTime) Frame(deltaTime);
        }

        /// <summary>Clears the scene and the engine's static state.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) DestroyNow(go);
            objects.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            Time.Reset();
            Input.Reset();
            Screen.width = 1920;
            Screen.height = 1080;
            Application.systemLanguage = SystemLanguage.English;
            Application.platform = RuntimePlatform.LinuxPlayer;
            PlayerPrefs.DeleteAll();
            Resources.Clear();
            Random.InitState(0);
            Physics.Reset();
            Photon.OfflineRoom.Reset();
            ResetState?.Invoke();
        }

        internal static IEnumerable<Component> ActiveComponents()
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                    if (!c.destroyed) yield return c;
            }
        }

        // ---- messages ----

        static MethodInfo FindMessage(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract) { found = m; break; }
                if (found != null) break;
            }
            messageCache[(type, name)] = found;
            return found;
        }

        internal static bool HasMessage(Component c, string name) => c is MonoBehaviour && FindMessage(c.GetType(), name) != null;

        /// <summary>Calls a message on one component; exceptions are logged, as Unity does.</summary>
        public static object Send(Component c, string name, object arg = null)
        {
            if (!(c is MonoBehaviour)) return null;
            var m = FindMessage(c.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void SendToObject(GameObject go, string name, object arg)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b && b.live) Send(c, name, arg);
        }

        static void Broadcast(string name)
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                    if (c.live && c.started && !c.destroyed && go.activeInHierarchy && ((Behaviour)c).enabled) Send(c, name);
            }
        }

        // ---- lifecycle ----

        internal static void Activate(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
                if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            }
            if (c is Behaviour b && b.enabled && !c.live)
            {
                c.live = true;
                Send(c, "OnEnable");
                if (!c.started && !pendingStart.Contains(c)) pendingStart.Add(c);
            }
        }

        internal static void Deactivate(Component c)
        {
            if (!c.live) return;
            c.live = false;
            Send(c, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool before)
        {
            bool after = go.activeInHierarchy;
            if (before == after) return;
            Propagate(go, after);
        }

        static void Propagate(GameObject go, bool activate)
        {
            foreach (var c in go.components.ToArray())
            {
                if (activate) Activate(c);
                else
                {
                    Deactivate(c);
                    if (c is MonoBehaviour mb) StopCoroutines(mb, null);
                }
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.active && !child.destroyed) Propagate(child.gameObject, activate);
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var c in batch)
                {
                    if (c.started || !c.live || c.destroyed) continue;
                    c.started = true;
                    if (Send(c, "Start") is IEnumerator routine) StartCoroutine((MonoBehaviour)c, routine);
                }
            }
        }

        // ---- destruction ----

        internal static void Destroy(Object obj, float delay)
        {
            if (obj == null) return;
            pendingDestroy.Add((obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            var due = pendingDestroy.FindAll(p => p.time <= Time.time + 1e-5f);
            pendingDestroy.RemoveAll(p => p.time <= Time.time + 1e-5f);
            foreach (var p in due) DestroyNow(p.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyTree(go);
                    go.transform.DetachQuietly();
                    break;
                // Destroying a Transform destroys its whole object here, whereas Unity refuses and
                // logs an error.
                case Transform t:
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray())
                if (!child.destroyed) DestroyTree(child.gameObject);
            foreach (var c in go.components.ToArray()) DestroyComponent(c);
            go.destroyed = true;
            objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            Deactivate(c);
            if (c is MonoBehaviour mb) StopCoroutines(mb, null);
            if (c.awoken) Send(c, "OnDestroy");
            c.destroyed = true;
        }

        /// <summary>Sends OnApplicationQuit to every active component, as Unity does when the player quits.</summary>
        public static void Quit()
        {
            foreach (var c in ActiveComponents()) Send(c, "OnApplicationQuit");
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines)
                if (co.owner == (object)owner && (routine == null || co.root == routine)) co.done = true;
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                co.resumeTime = -1f;
                co.resumeFrame = Time.frameCount + 1;
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        co.resumeTime = Time.time + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.endOfFrame = true;
                        return;
                    case Coroutine other:
                        co.waitFor = other;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.endOfFrame != endOfFrame) continue;
                if (endOfFrame) { co.endOfFrame = false; Step(co); continue; }
                if (co.waitFor != null)
                {
                    if (!co.waitFor.done) continue;
                    co.waitFor = null;
                }
                else if (Time.frameCount < co.resumeFrame || (co.resumeTime >= 0 && Time.time < co.resumeTime - 1e-5f)) continue;
                Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- instantiation ----

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            switch (original)
            {
                case null:
                    throw new ArgumentException("The Object you want to instantiate is null.");
                case GameObject go:
                    return CloneTree(go, position, rotation, parent);
                case Component c:
                {
                    var clone = CloneTree(c.gameObject, position, rotation, parent);
                    int index = c.gameObject.components.IndexOf(c);
                    return clone.components[index];
                }
                default:
                {
                    var copy = original.CloneShallow();
                    copy.name = original.name + "(Clone)";
                    return copy;
                }
            }
        }

        static GameObject CloneTree(GameObject source, Vector3? position, Quaternion? rotation, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component src, Component dst)>();
            var root = CloneObject(source, null, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var (src, dst) in pairs)
                if (!(src is Transform)) CopyFields(src, dst, src.GetType(), map, 0);
            if (parent != null) root.transform.AttachQuietly(parent);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            if (root.activeInHierarchy) Propagate(root, true);
            return root;
        }

        static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name, true, source.transform is RectTransform) { layer = source.layer, tag = source.tag, active = source.active };
            if (source.transform is RectTransform rect) ((RectTransform)go.transform).sizeDelta = rect.sizeDelta;
            objects.Add(go);
            map[source] = go;
            var t = go.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            if (parent != null) t.AttachQuietly(parent);
            map[source.transform] = t;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.components.Add(copy);
                if (c is Behaviour b) SetEnabledQuietly((Behaviour)copy, b.enabled);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in source.transform.children.ToArray())
                if (!child.destroyed) CloneObject(child.gameObject, t, map, pairs);
            return go;
        }

        static readonly FieldInfo enabledField = typeof(Behaviour).GetField("enabledFlag", BindingFlags.Instance | BindingFlags.NonPublic);
        static void SetEnabledQuietly(Behaviour b, bool value) => enabledField.SetValue(b, value);

        static readonly object Skip = new object();

        // Unity copies serialized fields: for the game's types the public and [SerializeField] ones,
        // for the engine's own components their whole state. The rest keeps its initial value.
        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (var t = type; t != null && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Public readonly fields are copied here too, unlike Unity, which never
                    // serializes readonly fields.
                    bool serialized = !f.IsDefined(typeof(NonSerializedAttribute), false) && (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), false));
                    if (!serialized) continue;
                    var value = CopyValue(f.GetValue(src), f.FieldType, map, depth, engineType);
                    if (value != Skip) f.SetValue(dst, value);
                }
            }
        }

        static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth, bool engineType)
        {
            // A null array, list or [Serializable] object stays null in the copy here; Unity's
            // serializer gives the copy an empty or new one.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) return value;
            if (depth > 8) return Skip;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    var v = CopyValue(array.GetValue(i), type.GetElementType(), map, depth + 1, engineType);
                    copy.SetValue(v == Skip ? null : v, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    var v = CopyValue(item, type.GetGenericArguments()[0], map, depth + 1, engineType);
                    list.Add(v == Skip ? null : v);
                }
                return list;
            }
            if (type.IsValueType)
            {
                if (type.Assembly == typeof(Object).Assembly || type.Assembly == typeof(object).Assembly) return value;
                object boxed = RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, boxed, type, map, depth + 1);
                return boxed;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type))
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, type, map, depth + 1);
                return copy;
            }
            return Skip;
        }
    }
}
