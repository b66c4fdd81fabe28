// Stand-in for UnityEngine.Application (headless): persistentDataPath from GAME_DATA_DIR (else data/ under the
// working folder), the log callback, and the scene table of the stand-in engine.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine {
    public static class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath {
            get {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) {
                    dir = Path.Combine(Directory.GetCurrentDirectory(), "data");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string productName { get { return "Invisigun Heroes"; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isConsolePlatform { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; }
        internal static bool quitRequested;

        public static bool CanStreamedLevelBeLoaded(string levelName) {
            return Engine.SceneIndex(levelName) >= 0;
        }

        /// <summary>
        /// Does nothing in this stub, whereas Unity writes a screenshot image file.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize = 0) {
        }

        /// <summary>
        /// Here Quit only calls OnApplicationQuit on the behaviours, and only on the first call;
        /// Unity's player also closes the application.
        /// </summary>
        public static void Quit() {
            if (quitRequested) {
                return;
            }
            quitRequested = true;
            foreach (MonoBehaviour mb in Engine.behaviours.ToArray()) {
                Engine.Call(mb, "OnApplicationQuit");
            }
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type) {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
