// Stand-in for the Unity engine's player loop (UnityEngine): the host's one public step that runs a
// frame, the lifecycle messages found by name, coroutines, await continuations on the main thread,
// Instantiate and Destroy, plus Time, Debug, Input, Cursor, Application and Screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float FrameTime = 1f / 60f;
        public static Action<string> Output = Console.WriteLine;
        public static bool QuitRequested { get; internal set; }

        internal static readonly List<GameObject> live = new List<GameObject>();
        internal static readonly SceneData Templates = new SceneData("Prefabs", -1);
        internal static readonly SceneData DontDestroy = new SceneData("DontDestroyOnLoad", -1);
        internal static event Action NetworkTick;
        internal static int frame;
        internal static double time;

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<TaskCompletionSource<bool>> frameWaiters = new List<TaskCompletionSource<bool>>();
        static readonly FrameContext context = new FrameContext();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int loading;
        static SceneData creationScene;
        static List<GameObject> pending = new List<GameObject>();

        /// <summary>Runs one frame: Start, physics, Update, network ticks, coroutines, LateUpdate,
        /// navigation, await continuations, deferred scene loads, then the input of the frame ends.</summary>
        public static void Step() => OnMainThread(() =>
        {
            frame++;
            time += FrameTime;
            Time.time = (float)time;
            // Both values are always FrameTime here rather than measured time; Unity measures
            // deltaTime each frame and keeps fixedDeltaTime as its own setting, 0.02 s by default,
            // independent of the frame rate.
            Time.deltaTime = Time.fixedDeltaTime = FrameTime;
            foreach (Behaviour b in LiveBehaviours())
            {
                if (b.enableCalled && !b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            Flush();
            Physics.Step(FrameTime);
            Flush();
            Broadcast("Update");
            NetworkTick?.Invoke();
            Flush();
            RunCoroutines();
            Flush();
            Broadcast("LateUpdate");
            NavMeshAgent.StepAll(FrameTime);
            Pump();
            Flush();
            SceneManager.RunDeferred();
            Input.EndFrame();
        });

        /// <summary>Runs host-side work as the engine's main thread: await continuations come back to
        /// the frame loop.</summary>
        public static void OnMainThread(Action action)
        {
            SynchronizationContext outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outer);
            }
        }

        /// <summary>Destroys every object, ends every runner and voice session, and sets time back to zero.</summary>
        public static void Reset() => OnMainThread(() =>
        {
            foreach (GameObject go in live.ToArray())
                if (go.transform.parent is null) Destroy(go);
            Flush();
            live.Clear();
            coroutines.Clear();
            frameWaiters.Clear();
            context.Clear();
            NetworkTick = null;
            SceneManager.Clear();
            Fusion.NetworkRunner.ClearRooms();
            Unity.Services.Core.UnityServices.Clear();
            Input.EndFrame();
            Input.held.Clear();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            QuitRequested = false;
            frame = 0;
            time = 0;
            Time.time = 0;
            Random.InitState(0);
        });

        public static void RegisterScene(string name, int buildIndex, Action build) => SceneManager.Register(name, buildIndex, build);
        public static void LoadScene(string name) => OnMainThread(() => SceneManager.LoadNow(name, LoadSceneMode.Single));

        /// <summary>Builds a prefab: a template outside every scene that gets no calls; its copies are live.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            GameObject root = null;
            Load(Templates, () => build(root = new GameObject(name)));
            return root;
        }

        public static void Press(KeyCode key)
        {
            Input.down.Add(key);
            Input.held.Add(key);
            Input.once.Add(key);
        }

        public static void Hold(KeyCode key, bool held)
        {
            if (held && Input.held.Add(key)) Input.down.Add(key);
            if (!held) Input.held.Remove(key);
        }

        public static void MoveMouse(float dx, float dy) => Input.mouse += new Vector2(dx, dy);

        public static IEnumerable<T> FindAll<T>() =>
            live.Where(IsLive).SelectMany(g => g.components.OfType<T>()).ToArray();

        internal static Task NextFrame()
        {
            var waiter = new TaskCompletionSource<bool>();
            frameWaiters.Add(waiter);
            return waiter.Task;
        }

        internal static bool IsLive(GameObject go) => !go.destroyed && go.scene != Templates;

        internal static void Created(GameObject go)
        {
            go.rootScene = loading > 0 ? creationScene : SceneManager.ActiveData;
            if (go.rootScene != Templates) live.Add(go);
            if (loading > 0) pending.Add(go);
        }

        internal static void Load(SceneData scene, Action build)
        {
            List<GameObject> outer = pending;
            SceneData outerScene = creationScene;
            pending = new List<GameObject>();
            creationScene = scene;
            loading++;
            List<GameObject> made = pending;
            try
            {
                build();
            }
            finally
            {
                loading--;
                creationScene = outerScene;
                pending = outer;
            }
            foreach (GameObject go in made)
                if (go.transform.parent is null && IsLive(go) && go.activeInHierarchy)
                    Activate(go);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            go.Attach(c);
            if (loading == 0 && c is Behaviour b && IsLive(go) && go.activeInHierarchy) Wake(b);
            return c;
        }

        static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.enableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enableCalled = true;
                Send(b, "OnEnable");
            }
        }

        static void Disable(Behaviour b)
        {
            b.enableCalled = false;
            // Disabling a single behaviour also stops its coroutines here, while Unity stops them
            // only when the GameObject is deactivated or the behaviour is destroyed.
            StopCoroutines(b as MonoBehaviour);
            Send(b, "OnDisable");
        }

        static void Activate(GameObject go)
        {
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToArray())
            {
                if (!go.activeInHierarchy) return;
                Wake(b);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (Behaviour b in go.components.OfType<Behaviour>().Where(b => b.enableCalled).ToArray())
                Disable(b);
            foreach (Transform child in go.transform.children.ToArray())
                Deactivate(child.gameObject);
        }

        internal static void ActivityChanged(GameObject go, bool wasActive)
        {
            if (loading > 0 || !IsLive(go)) return;
            bool now = go.activeInHierarchy;
            if (!wasActive && now) Activate(go);
            else if (wasActive && !now) Deactivate(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (loading > 0 || b.owner is null || !IsLive(b.owner) || !b.owner.activeInHierarchy) return;
            if (b.enabled) Wake(b);
            else if (b.enableCalled) Disable(b);
        }

        internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = null;
            Load(SceneManager.ActiveData, () =>
            {
                copy = CloneTree(source, null, map);
                copy.name = source.name + "(Clone)";
                if (position.HasValue) copy.transform.position = position.Value;
                if (rotation.HasValue) copy.transform.rotation = rotation.Value;
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component from && !(from is Transform))
                        CopyFields(from, (Component)pair.Value, map);
            });
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.SetActive(source.activeSelf);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        /// <summary>Copies the serializable fields (values, strings, object references and arrays or
        /// lists of them) with references inside the copied tree pointed at the copies.</summary>
        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            // Private fields are copied too unless marked NonSerialized, whereas Unity copies
            // private fields only with SerializeField; fields of plain class types are left as the
            // new component's constructor set them, whereas Unity copies Serializable classes by
            // value.
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || !Copyable(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static bool Copyable(Type t) =>
            t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
            (t.IsArray && Copyable(t.GetElementType())) ||
            (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Copyable(t.GetGenericArguments()[0]));

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when !(value is string):
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
                default:
                    return value;
            }
        }

        internal static void Destroy(Object obj)
        {
            if (!(obj is null) && !obj.destroyed) destroyQueue.Add(obj);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            // A child object moves its whole root here, whereas Unity applies DontDestroyOnLoad
            // only to root objects and logs a warning for a child.
            go.transform.root.gameObject.rootScene = DontDestroy;
        }

        internal static void Flush()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object obj in batch)
                {
                    if (obj.destroyed) continue;
                    if (obj is GameObject go) DestroyNow(go);
                    else if (obj is Component c) DestroyComponent(c);
                }
            }
        }

        static void DestroyNow(GameObject go)
        {
            List<GameObject> all = go.SelfAndDescendants().ToList();
            if (IsLive(go))
            {
                foreach (Behaviour b in all.SelectMany(g => g.components.OfType<Behaviour>()).Where(b => b.enableCalled).ToArray())
                    Disable(b);
                foreach (Behaviour b in all.SelectMany(g => g.components.OfType<Behaviour>()).Where(b => b.awoken).ToArray())
                    Send(b, "OnDestroy");
            }
            foreach (GameObject g in all)
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
                live.Remove(g);
            }
            go.transform.parent?.children.Remove(go.transform);
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.enableCalled) Disable(b);
                if (b.awoken) Send(b, "OnDestroy");
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        internal static IEnumerable<Behaviour> LiveBehaviours() =>
            live.ToArray().Where(IsLive).SelectMany(g => g.components.OfType<Behaviour>().ToArray());

        static void Broadcast(string message)
        {
            foreach (Behaviour b in LiveBehaviours())
                if (b.started && b.isActiveAndEnabled) Send(b, message);
            Flush();
        }

        internal static void Send(Behaviour b, string message, params object[] args)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }

        internal static void LogException(Exception e) => Output?.Invoke(e.ToString());

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            Advance(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == (object)owner) c.stopped = true;
        }

        static void Advance(Coroutine c)
        {
            c.waitFor = null;
            c.waitUntil = 0;
            c.lastFrame = frame;
            while (!c.stopped && c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        c.stack.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    LogException(e);
                    break;
                }
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        c.waitUntil = time + wait.seconds;
                        return;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case Coroutine other when !other.done && !other.stopped:
                        c.waitFor = other;
                        return;
                    case Coroutine _:
                        continue;
                    // Any other yielded value, null included, waits one frame; Unity gives
                    // WaitForEndOfFrame and WaitForFixedUpdate their own timing.
                    default:
                        return;
                }
            }
            c.done = true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.stopped || c.done || c.lastFrame == frame) continue;
                if (c.waitFor != null && !c.waitFor.done && !c.waitFor.stopped) continue;
                if (time + 1e-6 < c.waitUntil) continue;
                Advance(c);
                Flush();
            }
            coroutines.RemoveAll(c => c.stopped || c.done);
        }

        static void Pump()
        {
            foreach (TaskCompletionSource<bool> waiter in frameWaiters.ToArray())
            {
                frameWaiters.Remove(waiter);
                waiter.SetResult(true);
            }
            context.Drain();
        }

        sealed class FrameContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue) queue.Enqueue((d, state));
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);

            internal void Clear()
            {
                lock (queue) queue.Clear();
            }

            internal void Drain()
            {
                while (true)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (queue)
                    {
                        if (queue.Count == 0) return;
                        item = queue.Dequeue();
                    }
                    try
                    {
                        item.d(item.state);
                    }
                    catch (Exception e)
                    {
                        LogException(e);
                    }
                    Flush();
                }
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float fixedDeltaTime { get; internal set; } = 1f / 60f;
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Output?.Invoke(message?.ToString());
        public static void LogError(object message) => EngineHost.Output?.Invoke("Error: " + message);
        /// <summary>
        /// Draws nothing in this stub; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }
    }

    /// <summary>
    /// Only a few keys exist, and their numbers differ from Unity's, where letter keys take their
    /// ASCII codes, so KeyCode.A is 97 there.
    /// </summary>
    public enum KeyCode
    {
        None, Return, Escape, Space, LeftShift,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), once = new HashSet<KeyCode>();
        internal static Vector2 mouse;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// Only "Mouse X" and "Mouse Y" give values here, the raw mouse movement of this frame; any
        /// other name returns 0, whereas Unity reads keys for axes such as "Horizontal" and throws
        /// for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse X" ? mouse.x : axisName == "Mouse Y" ? mouse.y : 0f;

        internal static void EndFrame()
        {
            down.Clear();
            held.ExceptWith(once);
            once.Clear();
            mouse = Vector2.zero;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    /// <summary>
    /// Both values are only stored in this stub; Unity hides and locks the system cursor with them.
    /// </summary>
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Application
    {
        /// <summary>
        /// Stored only; frame pacing here comes from whoever calls EngineHost.Step, while Unity
        /// paces frames by this value.
        /// </summary>
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Only sets a flag for the host to read; Unity closes the running player.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public struct RefreshRate
    {
        /// <summary>
        /// Always 60 here; Unity reports the display's actual refresh rate.
        /// </summary>
        public double value => 60;
    }

    public struct Resolution
    {
        public RefreshRate refreshRateRatio => default;
    }

    public static class Screen
    {
        public static Resolution currentResolution => default;
    }
}
