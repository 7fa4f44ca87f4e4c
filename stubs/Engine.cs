// Stand-in for the Unity engine's object model and player loop (UnityEngine.Object, GameObject,
// Component, Behaviour, MonoBehaviour, Transform, ScriptableObject, coroutines, Time, Debug) and for
// UnityEngine.SceneManagement. Engine is not Unity API: it is the loop that the start and the tests
// drive, one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null, as Unity's do.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool destroyed;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Takes effect at the end of the frame, or t seconds from now.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            // Only a GameObject is destroyed here and a component passed in is ignored, whereas
            // Unity removes that component from its object.
            if (obj is GameObject go)
                Engine.destroys.Add((go, Time.time + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? ((Component)target).gameObject;
            // Any object keeps its whole root here; Unity applies this only to root objects and
            // warns otherwise.
            go.transform.root.gameObject.kept = true;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Engine.Clone(original, null, copy => copy.transform.SetPositionAndRotation(position, rotation));
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            return Engine.Clone(original, parent, null);
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectsByType<T>().FirstOrDefault();

        /// <summary>
        /// Live components on active objects only, so prefabs are never found.
        /// </summary>
        public static T[] FindObjectsByType<T>() where T : Object
        {
            return Engine.objects.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        public int layer;
        public string tag = "Untagged";

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy)
                Engine.Awaken(component);
            return component;
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy)
                Engine.ActiveChanged(this, value);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool CompareTag(string value) => tag == value;

        /// <summary>
        /// This object first, then its children depth first.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            // Inactive children are searched too here; Unity's overload without includeInactive
            // skips components on inactive objects.
            var found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            return found;
        }

        /// <summary>
        /// Calls the named method on every MonoBehaviour of this object that has it.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            // A message that no behaviour handles is silently dropped here; Unity's SendMessage
            // with its default options logs an error.
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
                Engine.Call(behaviour, methodName, value);
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public bool CompareTag(string value) => gameObject.CompareTag(value);

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        /// <summary>
        /// This object first, then its parents.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched here too, unlike Unity's overload without
            // includeInactive.
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        /// <summary>
        /// Runs before OnDisable and OnDestroy when the object goes (Netcode despawns here).
        /// </summary>
        internal virtual void OnBeforeDestroy()
        {
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (awoken && gameObject.activeInHierarchy)
                    Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the first step even when the object is inactive; Unity refuses to start a coroutine
        /// on an inactive object and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Engine.Step(coroutine);
            if (!coroutine.done)
                Engine.coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            coroutine.done = true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Names the instance after its type; Unity leaves the name of a new instance empty.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    /// <summary>
    /// Position and rotation only: scale is never read by the game.
    /// </summary>
    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get; private set; }
        public Transform root => parent == null ? this : parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetParent(Transform value, bool worldPositionStays)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parent?.children.Remove(this);
            parent = value;
            value?.children.Add(this);
            if (worldPositionStays)
                SetPositionAndRotation(p, r);
        }

        internal bool IsChildOf(Transform other) => this == other || (parent != null && parent.IsChildOf(other));
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal int steppedFrame = -1;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    /// <summary>
    /// The player loop. Frame runs Start, Update, coroutines, LateUpdate, then destroys and a
    /// pending scene load; Reset starts afresh as a new run of the program would.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(GameObject target, float due)> destroys = new List<(GameObject, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static string pendingScene;
        private static int frameCount;
        private static readonly MainThreadContext context = new MainThreadContext();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Reset()
        {
            foreach (var go in objects.Where(o => o.transform.parent == null).ToArray())
                DestroyNow(go);
            objects.Clear();
            destroys.Clear();
            coroutines.Clear();
            context.posts.Clear();
            pendingScene = null;
            SceneManager.Reset();
            Time.time = 0f;
            frameCount = 0;
            Random.state = new System.Random(0);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            GUIUtility.systemCopyBuffer = "";
            Unity.Services.Authentication.AuthenticationService.Instance = new Unity.Services.Authentication.AuthenticationService();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            context.Run();

            Behaviour[] waiting;
            while ((waiting = Running().Where(b => !b.started).ToArray()).Length > 0)
            {
                foreach (var behaviour in waiting)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }

            // No FixedUpdate or physics step runs in this loop, unlike Unity's player loop.
            RunPhase("Update");
            foreach (var coroutine in coroutines.ToArray())
            {
                if (coroutine.owner == null || !coroutine.owner.gameObject.activeInHierarchy)
                    coroutine.done = true;
                else if (Time.time >= coroutine.resumeAt && coroutine.steppedFrame != frameCount)
                    Step(coroutine);
            }
            coroutines.RemoveAll(c => c.done);
            RunPhase("LateUpdate");

            // The scene loads first, so a duplicate that destroys itself in Awake is gone too.
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                foreach (var go in objects.Where(o => o.transform.parent == null && !o.kept).ToArray())
                    DestroyNow(go);
                SceneManager.Loaded(scene);
            }

            foreach (var entry in destroys.Where(d => d.due <= Time.time).ToArray())
            {
                destroys.Remove(entry);
                DestroyNow(entry.target);
            }
        }

        private static IEnumerable<Behaviour> Running()
        {
            return objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components)
                .OfType<MonoBehaviour>().Where(b => b.enabled && b.awoken && !b.destroyed);
        }

        private static void RunPhase(string method)
        {
            foreach (var behaviour in Running().Where(b => b.started).ToArray())
            {
                if (behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                    Call(behaviour, method);
            }
        }

        internal static void Step(Coroutine coroutine)
        {
            coroutine.steppedFrame = frameCount;
            if (coroutine.done || !coroutine.routine.MoveNext())
            {
                coroutine.done = true;
                return;
            }
            // Only WaitForSeconds delays; any other yielded value, a Coroutine or nested
            // IEnumerator included, resumes next frame, whereas Unity waits for a yielded
            // coroutine to finish.
            coroutine.resumeAt = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }

        /// <summary>
        /// Calls a lifecycle or message method by name, private ones too; an exception is logged and
        /// the loop goes on, as in Unity.
        /// </summary>
        internal static void Call(Component target, string method, object argument = null)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, method), out var info))
            {
                for (var t = type; info == null && t != null; t = t.BaseType)
                {
                    info = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == (argument == null ? 0 : 1));
                }
                methods[(type, method)] = info;
            }

            try
            {
                info?.Invoke(target, argument == null ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void Awaken(Component component)
        {
            component.awoken = true;
            Call(component, "Awake");
            if (component is Behaviour behaviour && behaviour.enabled && !component.destroyed)
                Call(component, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (var component in go.components.ToArray())
            {
                if (active && !component.awoken)
                    Awaken(component);
                else if (component is Behaviour behaviour && behaviour.enabled && component.awoken)
                    Call(component, active ? "OnEnable" : "OnDisable");
            }

            for (int i = 0; i < go.transform.childCount; i++)
            {
                var child = go.transform.GetChild(i).gameObject;
                if (child.activeSelf)
                    ActiveChanged(child, active);
            }
        }

        /// <summary>
        /// Netcode despawns first, then OnDisable and OnDestroy run; the children go with the object.
        /// </summary>
        internal static void DestroyNow(GameObject root)
        {
            if (root.destroyed)
                return;

            var all = new List<GameObject>();
            void Collect(Transform t)
            {
                all.Add(t.gameObject);
                for (int i = 0; i < t.childCount; i++)
                    Collect(t.GetChild(i));
            }
            Collect(root.transform);

            var wasActive = all.Select(go => go.activeInHierarchy).ToArray();
            foreach (var component in all.SelectMany(go => go.components).ToArray())
                component.OnBeforeDestroy();
            for (int i = 0; i < all.Count; i++)
            {
                foreach (var component in all[i].components.Where(c => c.awoken).ToArray())
                {
                    if (wasActive[i] && component is Behaviour behaviour && behaviour.enabled)
                        Call(component, "OnDisable");
                    Call(component, "OnDestroy");
                }
            }

            root.transform.SetParent(null, false);
            foreach (var go in all)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
                objects.Remove(go);
            }
        }

        /// <summary>
        /// Copies a hierarchy with fresh components (their field initialisers run); public and
        /// [SerializeField] fields are copied, references into the source pointing at the copies.
        /// Awake and OnEnable run once the whole copy exists.
        /// </summary>
        internal static GameObject Clone(GameObject original, Transform parent, Action<GameObject> place)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();

            GameObject Copy(GameObject source, Transform copyParent)
            {
                var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
                copy.SetActive(copyParent != null && source.activeSelf);
                copy.transform.SetParent(copyParent, false);
                copy.transform.localPosition = source.transform.localPosition;
                copy.transform.localRotation = source.transform.localRotation;
                map[source] = copy;
                map[source.transform] = copy.transform;
                foreach (var component in source.components.Where(c => !(c is Transform)))
                {
                    var made = copy.AddComponent(component.GetType());
                    map[component] = made;
                    pairs.Add((component, made));
                }
                for (int i = 0; i < source.transform.childCount; i++)
                    Copy(source.transform.GetChild(i).gameObject, copy.transform);
                return copy;
            }

            var root = Copy(original, null);
            root.name = original.name + "(Clone)";
            root.transform.SetParent(parent, false);
            place?.Invoke(root);

            foreach (var (from, to) in pairs)
            {
                for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                            continue;
                        var value = field.GetValue(from);
                        if (value is Object o)
                            field.SetValue(to, map.TryGetValue(o, out var mapped) ? mapped : o);
                        else if (value is Array array && typeof(Object).IsAssignableFrom(field.FieldType.GetElementType()))
                        {
                            var copy = Array.CreateInstance(field.FieldType.GetElementType(), array.Length);
                            for (int i = 0; i < array.Length; i++)
                            {
                                var element = (Object)array.GetValue(i);
                                copy.SetValue(element != null && map.TryGetValue(element, out var m) ? m : element, i);
                            }
                            field.SetValue(to, copy);
                        }
                        else if (value == null || value is string || field.FieldType.IsValueType)
                            field.SetValue(to, value);
                    }
                }
            }

            // The copy is always activated here, even from an inactive original; Unity's
            // Instantiate keeps the original's active state.
            root.SetActive(true);
            return root;
        }

        /// <summary>
        /// Posts (the rest of async methods, and exceptions escaping async void) run at the next
        /// frame; an exception is logged and never ends the program.
        /// </summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            internal readonly List<(SendOrPostCallback callback, object state)> posts = new List<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => posts.Add((d, state));

            internal void Run()
            {
                var now = posts.ToArray();
                posts.Clear();
                foreach (var (callback, state) in now)
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single
    }

    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        private static string active = "";

        /// <summary>
        /// Raised after the old scene's objects are gone; the start builds the new scene here.
        /// </summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { name = active };

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Engine.pendingScene = sceneName;
        }

        internal static void Loaded(string sceneName)
        {
            active = sceneName;
            sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            active = "";
            sceneLoaded = null;
        }
    }
}
