// Plain stand-in for the engine's clock: fixed 0.02 s frames advanced by Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal const float Step = 0.02f;
        // Kept in double so waits of whole frames land exactly.
        internal static double timeD, unscaledD;

        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static bool inFixedTimeStep { get; internal set; }
        public static float time => (float)timeD;
        public static float fixedTime => (float)timeD;
        public static float deltaTime => inFixedTimeStep ? Step : Step * timeScale;
        public static float fixedDeltaTime => Step;
        public static float unscaledDeltaTime => Step;
        public static float unscaledTime => (float)unscaledD;
        public static float realtimeSinceStartup => (float)unscaledD;

        internal static void Reset()
        {
            timeD = unscaledD = 0; frameCount = 0; inFixedTimeStep = false; timeScale = 1f;
        }
    }
}
