// Stand-in for UnityEngine.Debug: one line each on standard output; drawing calls do nothing (headless).
using System;

namespace UnityEngine {
    public static class Debug {
        public static void Log(object message) {
            Write(LogType.Log, message);
        }

        public static void LogFormat(string format, params object[] args) {
            Write(LogType.Log, string.Format(format, args));
        }

        public static void LogWarning(object message) {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message) {
            Write(LogType.Error, message);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) {
        }

        static void Write(LogType type, object message) {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "" : type + ": ";
            Console.Out.WriteLine(prefix + text);
            Application.RaiseLog(text, "", type);
        }
    }
}
