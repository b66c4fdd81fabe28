// Stand-in for UnityEngine.SceneManagement: scenes are the ones the host registered with
// UnityEngine.StandIn.Engine.RegisterScene; a load happens at the start of the next frame, as in Unity.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode {
        Single = 0,
        Additive = 1
    }

    public struct Scene {
        internal const int DontDestroyOnLoadHandle = -1;
        readonly string sceneName;

        internal Scene(int buildIndex, string name, int handle) {
            this.buildIndex = buildIndex;
            sceneName = name;
            this.handle = handle;
        }

        public int buildIndex { get; }
        public string name { get { return sceneName ?? ""; } }
        internal int handle { get; }
    }

    public static class SceneManager {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() {
            return Engine.activeScene;
        }

        public static void LoadScene(string sceneName) {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode) {
            Engine.QueueSceneLoad(sceneName, mode, null);
        }

        public static void LoadScene(int sceneBuildIndex) {
            // A build index with no registered scene throws from the lookup here, whereas Unity
            // logs an error and loads nothing.
            LoadScene(Engine.scenes[sceneBuildIndex].Key);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            var op = new AsyncOperation();
            Engine.QueueSceneLoad(sceneName, mode, op);
            return op;
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) {
            foreach (UnityAction<Scene, LoadSceneMode> listener in sceneLoaded?.GetInvocationList() ?? new System.Delegate[0]) {
                try {
                    listener(scene, mode);
                } catch (System.Exception e) {
                    Engine.LogException(e);
                }
            }
        }

        internal static void ClearListeners() {
            sceneLoaded = null;
        }
    }
}
