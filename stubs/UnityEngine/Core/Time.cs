// Stand-in for Unity's UnityEngine.Time (the engine is not rebuilt): frame time advanced by EngineLoop with a
// fixed step (EngineLoop.DeltaTime, scaled by timeScale); inside FixedUpdate time/deltaTime read the fixed clock;
// realtimeSinceStartup is the real clock.
using System.Diagnostics;

namespace UnityEngine
{
    public class Time
    {
        internal static float s_time, s_fixedTime, s_unscaledTime, s_delta, s_unscaledDelta;
        internal static bool s_inFixed;
        static int s_frame;
        static Stopwatch s_clock = Stopwatch.StartNew();

        public static float time => s_inFixed ? s_fixedTime : s_time;
        public static float deltaTime => s_inFixed ? fixedDeltaTime : s_delta;
        public static float smoothDeltaTime => s_delta;
        public static float fixedTime => s_fixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledTime => s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDelta;
        public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => s_frame;

        internal static void Advance(float dt)
        {
            s_frame++;
            s_unscaledDelta = dt;
            s_delta = dt * timeScale;
            s_time += s_delta;
            s_unscaledTime += dt;
        }

        internal static void ResetAll()
        {
            s_time = s_fixedTime = s_unscaledTime = s_delta = s_unscaledDelta = 0f;
            s_inFixed = false;
            s_frame = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            s_clock = Stopwatch.StartNew();
        }
    }
}
