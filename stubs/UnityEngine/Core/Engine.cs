// Stand-in for the Unity player loop (headless): the host's part only. Runs frames in Unity's order,
// keeps the objects of the loaded scenes and builds registered scenes when SceneManager loads them.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn {
    public static class Engine {
        public static event Action FrameStarted;
        public static event Action<float> FixedStepped;
        public static event Action Updated;
        public static event Action LateUpdated;
        public static event Action Resetting;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Coroutine> endOfFrame = new List<Coroutine>();
        internal static readonly List<Coroutine> fixedStep = new List<Coroutine>();
        internal static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        internal static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        internal static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        internal static List<GameObject> building;
        internal static Scene activeScene = new Scene(-1, "", 0);
        internal static Scene loadingScene;
        static int nextSceneHandle = 1;
        static readonly List<KeyValuePair<string, LoadSceneMode>> pendingLoads = new List<KeyValuePair<string, LoadSceneMode>>();
        static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
        static float fixedAccumulator;

        // The game asked to quit (Application.Quit): the player would close.
        public static bool QuitRequested { get { return Application.quitRequested; } }

        public static void RegisterScene(string name, Action build) {
            scenes.RemoveAll(s => s.Key == name);
            scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        // Builds objects into the world from a description in the prefab format of Resources (the host's scene files).
        public static GameObject Build(string json, string name) {
            using (var doc = System.Text.Json.JsonDocument.Parse(json)) {
                GameObject template = AssetReader.BuildPrefab(doc.RootElement, name);
                GameObject built = Cloner.CloneHierarchy(template);
                built.name = template.name;
                template.DestroyNow();
                if (building == null) {
                    built.RefreshActive();
                }
                return built;
            }
        }

        public static void Run(int frames) {
            for (int i = 0; i < frames; i++) {
                Step();
            }
        }

        public static void Step() {
            LoadPendingScenes();
            FrameStarted?.Invoke();
            Time.BeginFrame();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && Time.timeScale > 0f) {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Broadcast("FixedUpdate");
                FixedStepped?.Invoke(Time.fixedDeltaTime);
                ResumeCoroutines(fixedStep, true);
                Time.inFixedStep = false;
            }
            RunStarts();
            Broadcast("Update");
            Updated?.Invoke();
            RunInvokes();
            ResumeCoroutines(coroutines, false);
            Broadcast("LateUpdate");
            LateUpdated?.Invoke();
            ResumeCoroutines(endOfFrame, true);
            RunDestroys();
        }

        // The world is emptied: every object destroyed, scenes forgotten, time back at zero (tests).
        public static void Reset() {
            Resetting?.Invoke();
            foreach (GameObject go in objects.ToArray()) {
                go.DestroyNow();
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            endOfFrame.Clear();
            fixedStep.Clear();
            invokes.Clear();
            destroys.Clear();
            scenes.Clear();
            pendingLoads.Clear();
            pendingOps.Clear();
            building = null;
            activeScene = new Scene(-1, "", 0);
            fixedAccumulator = 0f;
            Time.Reset();
            Application.quitRequested = false;
            SceneManager.ClearListeners();
        }

        internal static void Broadcast(string message) {
            foreach (MonoBehaviour mb in behaviours.ToArray()) {
                if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) {
                    Call(mb, message);
                }
            }
        }

        static void RunStarts() {
            for (int pass = 0; pass < 8; pass++) {
                bool any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray()) {
                    if (!mb.started && mb.awakened && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) {
                        mb.started = true;
                        any = true;
                        object result = Call(mb, "Start");
                        if (result is System.Collections.IEnumerator routine) {
                            mb.StartCoroutine(routine);
                        }
                    }
                }
                if (!any) {
                    return;
                }
            }
        }

        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methodCache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int argCount = -1) {
            var key = new KeyValuePair<Type, string>(type, name + "/" + argCount);
            if (methodCache.TryGetValue(key, out MethodInfo found)) {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType) {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (m.Name == name && !m.IsGenericMethod && (argCount < 0 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == argCount)) {
                        found = m;
                        break;
                    }
                }
                if (found != null) {
                    break;
                }
            }
            methodCache[key] = found;
            return found;
        }

        // Calls a Unity message on a script, as the player would: a missing method is skipped, an exception is logged.
        internal static object Call(object target, string message, object arg = null, bool hasArg = false) {
            MethodInfo m = FindMethod(target.GetType(), message);
            if (m == null) {
                return null;
            }
            return Invoke(target, m, arg, hasArg);
        }

        internal static object Invoke(object target, MethodInfo m, object arg, bool hasArg) {
            try {
                ParameterInfo[] ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new object[] { hasArg ? arg : (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) };
                return m.Invoke(m.IsStatic ? null : target, args);
            } catch (TargetInvocationException e) {
                // A script's exception goes out through Debug.LogError as type, message and the
                // first stack line only, not as a LogType.Exception entry with the full trace as
                // Unity logs it.
                LogException(e.InnerException ?? e);
            } catch (ArgumentException e) {
                LogException(e);
            }
            return null;
        }

        internal static void LogException(Exception e) {
            string where = e.StackTrace == null ? "" : e.StackTrace.Split('\n')[0].Trim();
            Debug.LogError(e.GetType().Name + ": " + e.Message + " " + where);
        }

        static void RunInvokes() {
            foreach (InvokeCall call in invokes.ToArray()) {
                if (call.owner.destroyed) {
                    invokes.Remove(call);
                    continue;
                }
                if (Time.time + 1e-5f < call.due || !invokes.Contains(call)) {
                    continue;
                }
                if (call.repeat > 0f) {
                    call.due += call.repeat;
                } else {
                    invokes.Remove(call);
                }
                MethodInfo m = FindMethod(call.owner.GetType(), call.method, 0);
                if (m == null) {
                    Debug.LogError("Trying to Invoke method: " + call.owner.GetType().Name + "." + call.method + " couldn't be called.");
                } else {
                    Invoke(call.owner, m, null, false);
                }
            }
        }

        static void ResumeCoroutines(List<Coroutine> list, bool endPhase) {
            Coroutine[] now = list.ToArray();
            list.Clear();
            foreach (Coroutine c in now) {
                if (c.done) {
                    continue;
                }
                if (!endPhase && !c.Ready()) {
                    (c.waitEndOfFrame ? endOfFrame : coroutines).Add(c);
                    continue;
                }
                c.Resume();
            }
        }

        static void RunDestroys() {
            foreach (var pair in destroys.ToArray()) {
                if (Time.time + 1e-5f >= pair.Value) {
                    destroys.Remove(pair);
                    pair.Key.DestroyNow();
                }
            }
        }

        internal static void QueueSceneLoad(string name, LoadSceneMode mode, AsyncOperation op) {
            pendingLoads.Add(new KeyValuePair<string, LoadSceneMode>(name, mode));
            if (op != null) {
                pendingOps.Add(op);
            }
        }

        static void LoadPendingScenes() {
            while (pendingLoads.Count > 0) {
                var load = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                LoadScene(load.Key, load.Value);
            }
            // Every queued asynchronous load finishes in one step with progress 1, and
            // allowSceneActivation is not checked; in Unity such a load can span frames and waits
            // at 0.9 while allowSceneActivation is false.
            foreach (AsyncOperation op in pendingOps) {
                op.isDone = true;
                op.progress = 1f;
            }
            pendingOps.Clear();
        }

        internal static int SceneIndex(string name) {
            return scenes.FindIndex(s => s.Key == name);
        }

        internal static void LoadScene(string name, LoadSceneMode mode) {
            int index = SceneIndex(name);
            if (index < 0) {
                // Unity's message goes on to mention an AssetBundle that has not been loaded; this
                // one stops at the build settings.
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single) {
                foreach (GameObject go in objects.ToArray()) {
                    if (go.scene.handle != Scene.DontDestroyOnLoadHandle && go.transform.parent == null) {
                        go.DestroyNow();
                    }
                }
                fixedAccumulator = 0f;
            }
            Scene scene = new Scene(index, name, nextSceneHandle++);
            if (mode == LoadSceneMode.Single) {
                activeScene = scene;
            }
            loadingScene = scene;
            building = new List<GameObject>();
            try {
                scenes[index].Value();
            } catch (Exception e) {
                LogException(e);
            }
            List<GameObject> built = building;
            building = null;
            loadingScene = default(Scene);
            foreach (GameObject go in built) {
                go.suspended = false;
                // as UNet saves a scene's network objects: inactive until the server spawns them (NetworkServer.SpawnObjects)
                if (go.GetComponent<Networking.NetworkIdentity>() != null) {
                    go.SetActive(false);
                }
            }
            foreach (GameObject go in built) {
                go.RefreshActive();
            }
            SceneManager.RaiseLoaded(scene, mode);
        }
    }

    internal class InvokeCall {
        public MonoBehaviour owner;
        public string method;
        public float due;
        public float repeat;
    }
}
