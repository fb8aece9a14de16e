// Stand-in for Unity's Time: a fixed frame time (no wall clock), scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        // Kept in double so long runs don't drift; the engine loop advances them.
        internal static double s_time, s_unscaledTime;
        internal static float s_deltaTime, s_unscaledDeltaTime;
        private static float s_timeScale = 1f;

        public static float time { get { return (float)s_time; } }
        public static float unscaledTime { get { return (float)s_unscaledTime; } }
        /// <summary>
        /// Returns the frame-advanced unscaled time rather than a wall clock, unlike Unity, whose
        /// value also moves within a frame.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)s_unscaledTime; } }
        public static float deltaTime { get { return s_deltaTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        /// <summary>
        /// No smoothing: equals deltaTime, unlike Unity.
        /// </summary>
        public static float smoothDeltaTime { get { return s_deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0 ? 0 : value; }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            s_unscaledDeltaTime = dt;
            s_deltaTime = dt * s_timeScale;
            s_unscaledTime += dt;
            s_time += s_deltaTime;
        }

        internal static void Reset()
        {
            s_time = s_unscaledTime = 0;
            s_deltaTime = s_unscaledDeltaTime = 0;
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
