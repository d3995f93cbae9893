// Stand-in for the Unity player: the frame loop (Awake, Start, Update, coroutines, OnDestroy),
// scene loading and a text dump of the open scene that stands in for the screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine {
    public static class Engine {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static List<Component> pendingAwake;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double frameDue;

        // Objects made inside build get their Awake once the whole tree stands, as in a loaded
        // scene; a prefab asset gets none.
        public static T Build<T>(Func<T> build, bool awaken = true) {
            var outer = pendingAwake;
            pendingAwake = new List<Component>();
            var awake = pendingAwake;
            T result;
            try {
                result = build();
            } finally {
                pendingAwake = outer;
            }
            if (awaken) {
                awake.ForEach(Awaken);
            }
            return result;
        }

        internal static void Awaken(Component c) {
            if (pendingAwake != null) {
                pendingAwake.Add(c);
            } else {
                Send(c, "Awake");
            }
        }

        static void Send(Component c, string message) {
            var method = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null) {
                try {
                    method.Invoke(c, null);
                } catch (TargetInvocationException e) {
                    Debug.LogError(c.GetType().Name + "." + message + ": " + e.InnerException);
                }
            }
        }

        // The active objects of the open scene, depth first.
        internal static IEnumerable<GameObject> SceneObjects() {
            return roots.Where(r => !r.dontDestroy).ToList().SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject);
        }

        static IEnumerable<GameObject> AllObjects() {
            return roots.ToList().SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject);
        }

        // One frame: a pending scene load, Start, Update, then the coroutines.
        public static void Frame() {
            SceneManagement.SceneManager.LoadPending();
            // Coroutines started in this frame take their next step in the next one.
            var running = coroutines.ToList();
            var behaviours = AllObjects().SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
            foreach (var b in behaviours.Where(b => !b.started && b.gameObject.activeInHierarchy)) {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in behaviours.Where(b => !b.destroyed && b.gameObject.activeInHierarchy)) {
                Send(b, "Update");
            }
            foreach (var c in running) {
                if (c.done || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) {
                    c.done = true;
                } else if (Ready(c.waitingFor, c)) {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
            Time.time += Time.deltaTime;
        }

        // Frames for the given time, kept in step with the clock so that background work goes on.
        public static void Run(float seconds) {
            for (float t = 0; t < seconds - 0.0001f; t += Time.deltaTime) {
                PacedFrame();
            }
        }

        // Frames until a scene change is done and no coroutine runs but for timed waits, at most
        // for the given time.
        public static void Settle(float maxSeconds) {
            for (float t = 0; t < maxSeconds && (t == 0 || coroutines.Any(c => !(c.waitingFor is WaitForSeconds)) || SceneManagement.SceneManager.pending != null); t += Time.deltaTime) {
                PacedFrame();
            }
        }

        static void PacedFrame() {
            frameDue = Math.Max(frameDue, clock.Elapsed.TotalSeconds) + Time.deltaTime;
            Frame();
            var rest = frameDue - clock.Elapsed.TotalSeconds;
            if (rest > 0) {
                Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
            var c = new Coroutine() { owner = owner, methodName = methodName };
            c.routines.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(Predicate<Coroutine> which) {
            coroutines.FindAll(which).ForEach(c => c.done = true);
        }

        static bool Ready(object waitingFor, Coroutine c) {
            if (waitingFor is WaitForSeconds) {
                return Time.time >= c.resumeAt;
            } else if (waitingFor is WWW) {
                return ((WWW)waitingFor).isDone;
            } else if (waitingFor is Coroutine) {
                return ((Coroutine)waitingFor).done;
            }
            return true;
        }

        // Runs the routine to its next yield; a yielded IEnumerator runs nested inside it.
        static void Step(Coroutine c) {
            while (!c.done) {
                var routine = c.routines.Peek();
                if (!routine.MoveNext()) {
                    c.routines.Pop();
                    c.done = c.routines.Count == 0;
                    continue;
                }
                c.waitingFor = routine.Current;
                if (c.waitingFor is IEnumerator) {
                    c.routines.Push((IEnumerator)c.waitingFor);
                    continue;
                }
                if (c.waitingFor is WaitForSeconds) {
                    c.resumeAt = Time.time + ((WaitForSeconds)c.waitingFor).seconds;
                }
                return;
            }
        }

        internal static void Destroy(GameObject go) {
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) {
                foreach (var c in t.gameObject.components) {
                    c.destroyed = true;
                    if (c is MonoBehaviour) {
                        Send(c, "OnDestroy");
                    }
                }
                t.gameObject.destroyed = true;
            }
            roots.Remove(go);
        }

        // The open scene as text: each active object, indented, with what its components show.
        public static string Dump() {
            var sb = new StringBuilder();
            foreach (var r in roots.Where(r => !r.dontDestroy && r.activeSelf).ToList()) {
                DumpObject(sb, r, 0);
            }
            return sb.ToString();
        }

        static void DumpObject(StringBuilder sb, GameObject go, int depth) {
            sb.Append(' ', depth * 2).Append(go.name);
            foreach (var text in go.components.Select(c => c.Describe()).Where(d => d != null)) {
                sb.Append(" [").Append(text).Append(']');
            }
            sb.AppendLine();
            foreach (var child in go.transform.children.Where(c => c.gameObject.activeSelf)) {
                DumpObject(sb, child.gameObject, depth + 1);
            }
        }
    }

    public static class Time {
        public static float deltaTime { get; set; } = 1f / 30;
        internal static float time;
    }

    public static class Screen {
        public static float dpi { get; set; }
    }

    public static class Application {
        public static string dataPath { get; set; }
        public static string persistentDataPath { get; set; }
    }

    public static class Debug {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        public string name { get; internal set; }
    }

    public static class SceneManager {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string active;
        internal static string pending;

        // The host says how each scene is built, as the scene files do in Unity.
        public static void AddScene(string name, Action build) {
            builders[name] = build;
        }

        // As in Unity, the scene is changed at the start of the next frame.
        public static void LoadScene(string sceneName) {
            if (!builders.ContainsKey(sceneName)) {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            pending = sceneName;
        }

        public static Scene GetActiveScene() {
            return new Scene() { name = active };
        }

        internal static void LoadPending() {
            if (pending == null) {
                return;
            }
            active = pending;
            pending = null;
            foreach (var root in Engine.roots.Where(r => !r.dontDestroy).ToList()) {
                Engine.Destroy(root);
            }
            Engine.Build(() => { builders[active](); return active; });
        }
    }
}
