// Stand-in for UnityEngine.Time: deterministic, every frame is 1/60 s of game time scaled by timeScale.
namespace UnityEngine {
    public static class Time {
        public const float FrameLength = 1f / 60f;
        static float scale = 1f;
        static float frameDelta;
        internal static bool inFixedStep;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float fixedDeltaTime { get; set; } = FrameLength;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Nothing here reads this value, so frames stay 1/60 s; in Unity a nonzero value makes
        /// each frame advance time by 1/captureFramerate.
        /// </summary>
        public static int captureFramerate { get; set; }

        public static float timeScale {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void BeginFrame() {
            frameCount++;
            unscaledDeltaTime = FrameLength;
            unscaledTime += FrameLength;
            frameDelta = FrameLength * scale;
            time += frameDelta;
        }

        internal static void Reset() {
            time = unscaledTime = unscaledDeltaTime = frameDelta = 0f;
            frameCount = 0;
            scale = 1f;
            fixedDeltaTime = FrameLength;
        }
    }
}
