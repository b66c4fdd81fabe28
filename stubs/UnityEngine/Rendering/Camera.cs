// Stand-in for UnityEngine.Camera and UnityEngine.Screen (headless): an orthographic camera that keeps its
// settings; Camera.main is the first enabled camera tagged "MainCamera". The screen is a fixed-size window.
namespace UnityEngine {
    public class Camera : Behaviour {
        public static Camera main {
            get {
                foreach (Camera c in FindObjectsOfType<Camera>()) {
                    if (c.enabled && c.CompareTag("MainCamera")) {
                        return c;
                    }
                }
                return null;
            }
        }

        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }

        public float aspect {
            get {
                return targetTexture != null ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height;
            }
        }

        // (0,0) is the bottom left of the view, (1,1) the top right; z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 d = position - transform.position;
            return new Vector3(d.x / (2f * orthographicSize * aspect) + 0.5f, d.y / (2f * orthographicSize) + 0.5f, d.z);
        }
    }

    public struct Resolution {
        public int width;
        public int height;
    }

    public static class Screen {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080 }; } }

        public static void SetResolution(int width, int height, bool fullscreen) {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
