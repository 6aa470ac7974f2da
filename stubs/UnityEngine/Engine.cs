// Stand-in for the Unity engine (UnityEngine): the player loop. EngineHost is the host's handle on
// it: it builds scenes, runs frames (Start, Update, coroutines, LateUpdate, destruction) at a fixed
// rate of game time, and feeds Input. Coroutines, yield instructions, Time, Input and Screen live
// here too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Tuple<Object, float>> destroyQueue = new List<Tuple<Object, float>>();
        static readonly FrameScheduler scheduler = new FrameScheduler();
        static int buildingDepth;

        internal static Scene SceneForNewObjects;

        /// <summary>Host setting: the folder behind Application.persistentDataPath and PlayerPrefs.</summary>
        public static string DataFolder { get; set; } = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        /// <summary>Host setting: the folder Resources loads from.</summary>
        public static string ResourcesFolder { get; set; } = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

        /// <summary>Frames per second of game time.</summary>
        public static int FrameRate { get; set; } = 60;

        /// <summary>True while a scene or clone is being put together: no script runs yet.</summary>
        public static bool Building => buildingDepth > 0;

        public static event Action<string> MessageLogged;

        internal static void Log(string message)
        {
            MessageLogged?.Invoke(message);
        }

        /// <summary>While the returned scope is open, new objects wait for it to close before their Awake.</summary>
        public static IDisposable BuildingScope()
        {
            buildingDepth++;
            return new Scope(() => buildingDepth--);
        }

        /// <summary>Makes a prefab asset: it and its children never run, they are only cloned.</summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var go = new GameObject(name) { isPrefabAsset = true };
            foreach (var type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static int ObjectCount => objects.Count;

        internal static List<GameObject> ObjectsFrom(int first) => objects.Skip(first).ToList();

        internal static IEnumerable<GameObject> AllGameObjects() => objects.Where(g => !g.destroyed && !g.IsAsset).ToList();

        /// <summary>Every live object of type T in play, in creation order.</summary>
        public static List<T> FindAll<T>() => AllGameObjects().SelectMany(g => g.components).Where(c => !c.destroyed).OfType<T>().ToList();

        internal static void ComponentAdded(Component component)
        {
            if (component is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (!Building && !component.owner.IsAsset && component.owner.activeInHierarchy)
                {
                    Activate(mb);
                }
            }
        }

        /// <summary>Awake and OnEnable for every script under the object that is active and not yet awake.</summary>
        public static void Awaken(GameObject root)
        {
            if (Building || root.IsAsset || !root.activeInHierarchy)
            {
                return;
            }
            foreach (var go in Hierarchy(root).Where(g => g.activeInHierarchy).ToList())
            {
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!mb.destroyed && go.activeInHierarchy)
                    {
                        Activate(mb);
                    }
                }
            }
        }

        static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToList())
            {
                foreach (var go in Hierarchy(child.owner))
                {
                    yield return go;
                }
            }
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.isEnabled && !mb.onEnableCalled && !mb.destroyed && mb.owner.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void Enable(MonoBehaviour mb)
        {
            Activate(mb);
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void HierarchyActivationChanged(GameObject go, bool nowActive)
        {
            if (Building || go.IsAsset)
            {
                return;
            }
            if (nowActive)
            {
                Awaken(go);
                return;
            }
            foreach (var g in Hierarchy(go).ToList())
            {
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    mb.StopAllCoroutines();
                    Disable(mb);
                }
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            destroyQueue.Add(Tuple.Create(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList())
                {
                    DestroyNow(child.owner);
                }
                foreach (var c in go.components.ToList())
                {
                    DestroyComponent(c);
                }
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component component && !(obj is Transform))
            {
                DestroyComponent(component);
                component.owner.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                Disable(mb);
                if (mb.awoken)
                {
                    Call(mb, "OnDestroy");
                }
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        static readonly Dictionary<Tuple<Type, string>, MethodInfo> methodCache = new Dictionary<Tuple<Type, string>, MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            var key = Tuple.Create(type, name);
            if (!methodCache.TryGetValue(key, out var method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methodCache[key] = method;
            }
            return method;
        }

        static void Call(MonoBehaviour mb, string name)
        {
            var method = Find(mb.GetType(), name);
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(mb, null);
                if (result is IEnumerator routine)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Runs an action inside the engine, as a script callback would run.</summary>
        public static void Invoke(Action action)
        {
            var task = new Task(action);
            task.Start(scheduler);
            scheduler.RunPending();
            if (task.IsFaulted)
            {
                Debug.LogException(task.Exception.InnerException);
            }
        }

        /// <summary>Runs one frame of 1/FrameRate seconds of game time.</summary>
        public static void Step()
        {
            Invoke(Frame);
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds * FrameRate));
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        static void Frame()
        {
            // Each frame advances by exactly 1/FrameRate seconds (1/60 at the default rate). Unity
            // measures real elapsed time instead, so here game time moves only when the host steps
            // frames.
            Time.Advance(1f / FrameRate);
            SceneManagement.SceneManager.Progress();

            foreach (var mb in behaviours.ToList())
            {
                if (!mb.started && !mb.destroyed && mb.awoken && mb.isActiveAndEnabled && !mb.owner.IsAsset)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            // Unlike Unity, a frame here never sends FixedUpdate, OnGUI or any physics or
            // rendering messages. Scripts get only Start, Update, coroutine steps and LateUpdate,
            // followed by the destructions that have come due.
            foreach (var mb in behaviours.ToList())
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    Call(mb, "Update");
                }
            }
            foreach (var mb in behaviours.ToList())
            {
                foreach (var c in mb.coroutines.ToList())
                {
                    c.Step();
                }
            }
            foreach (var mb in behaviours.ToList())
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    Call(mb, "LateUpdate");
                }
            }
            foreach (var d in destroyQueue.Where(d => d.Item2 <= Time.time).ToList())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.Item1);
            }
            Input.EndFrame();
        }

        /// <summary>Sends OnApplicationPause(paused) to every script in play.</summary>
        public static void ApplicationPause(bool paused)
        {
            Invoke(() =>
            {
                foreach (var mb in behaviours.ToList())
                {
                    if (mb.awoken && !mb.destroyed)
                    {
                        var method = mb.GetType().GetMethod("OnApplicationPause", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        method?.Invoke(mb, new object[] { paused });
                    }
                }
            });
        }

        internal static void DestroyScene(Predicate<GameObject> which)
        {
            foreach (var go in objects.ToList())
            {
                if (!go.destroyed && go.transform.parent == null && which(go))
                {
                    DestroyNow(go);
                }
            }
        }

        sealed class Scope : IDisposable
        {
            readonly Action onDispose;

            public Scope(Action onDispose)
            {
                this.onDispose = onDispose;
            }

            public void Dispose() => onDispose();
        }

        /// <summary>Runs task continuations on the main thread, inside the frame that made them.</summary>
        sealed class FrameScheduler : TaskScheduler
        {
            readonly Queue<Task> queue = new Queue<Task>();

            protected override void QueueTask(Task task)
            {
                lock (queue)
                {
                    queue.Enqueue(task);
                }
            }

            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;

            protected override IEnumerable<Task> GetScheduledTasks()
            {
                lock (queue)
                {
                    return queue.ToList();
                }
            }

            public void RunPending()
            {
                while (true)
                {
                    Task next;
                    lock (queue)
                    {
                        if (queue.Count == 0)
                        {
                            return;
                        }
                        next = queue.Dequeue();
                    }
                    TryExecuteTask(next);
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool done;

        public bool isDone => done;
        public float progress { get; protected internal set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed;

        protected internal void Complete()
        {
            if (!done)
            {
                progress = 1f;
                done = true;
                completed?.Invoke(this);
            }
        }
    }

    /// <summary>A running coroutine: a stack of enumerators, resumed once per frame after Update.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator root;
        internal readonly string methodName;
        object waitingFor;
        int yieldFrame;
        float resumeAt;
        bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            root = routine;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal bool IsFinished => finished;

        internal void Stop()
        {
            finished = true;
            owner.coroutines.Remove(this);
        }

        bool Waiting()
        {
            if (Time.frameCount <= yieldFrame)
            {
                return true;
            }
            switch (waitingFor)
            {
                case WaitForSeconds _:
                    return Time.time < resumeAt;
                case Coroutine c:
                    return !c.finished;
                case AsyncOperation op:
                    return !op.isDone;
                case CustomYieldInstruction custom:
                    return custom.keepWaiting;
                default:
                    return false;
            }
        }

        internal void Step()
        {
            if (finished || Waiting())
            {
                return;
            }
            waitingFor = null;
            while (stack.Count > 0 && !finished)
            {
                var top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (finished)
                {
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = current;
                yieldFrame = Time.frameCount;
                if (current is WaitForSeconds wait)
                {
                    resumeAt = Time.time + wait.seconds;
                }
                if (current is Coroutine c && c.finished || current is AsyncOperation op && op.isDone || current is CustomYieldInstruction ci && !ci.keepWaiting)
                {
                    waitingFor = null;
                }
                return;
            }
            Stop();
        }
    }

    public static class Time
    {
        static float scale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unity smooths deltaTime over recent frames, but this stub returns the current frame's
        /// deltaTime unchanged.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// In Unity this is wall-clock time since startup. Here it is the sum of the simulated
        /// unscaled frame times, so it stands still between host steps.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get => scale;
            set => scale = Math.Max(0f, value);
        }

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
            deltaTime = seconds * scale;
            time += deltaTime;
        }

    }

    public static class Input
    {
        static bool pressedThisFrame;
        static bool pressedNextFrame;

        public static Vector3 mousePosition { get; set; }

        /// <summary>
        /// Only the left button, 0, ever reports a press here; Unity also reports presses of
        /// buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && pressedThisFrame;

        /// <summary>Host: a touch at the given screen point, seen by the next frame's Update.</summary>
        public static void SimulateTap(Vector2 screenPoint)
        {
            mousePosition = screenPoint;
            pressedNextFrame = true;
            pressedThisFrame = true;
        }

        internal static void EndFrame()
        {
            pressedThisFrame = pressedNextFrame && !pressedThisFrame;
            pressedNextFrame = false;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and height are read-only and come from the display. Here they are
        /// settable and start at 1080 by 1920.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        /// <summary>
        /// Unity reports the device's safe area, which can leave out notches and rounded corners.
        /// Here it is always the whole screen.
        /// </summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
    }

}
