// Stand-in for UnityEngine.Cursor, QualitySettings and GUI (headless): settings are kept; there is no pointer,
// so no immediate-mode GUI button is ever clicked.
namespace UnityEngine {
    public static class Cursor {
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class GUI {
        public static bool Button(Rect position, string text) {
            return false;
        }
    }
}
