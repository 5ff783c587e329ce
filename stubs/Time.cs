// Stand-in for UnityEngine.Time: simulated time advanced by the player loop (PlayerLoopStandIn.frameTime a frame,
// scaled by timeScale), not the wall clock, so that runs repeat. Inside FixedUpdate, time and deltaTime are the fixed ones.
namespace UnityEngine
{
    public static class Time
    {
        internal static double m_Time, m_FixedTime, m_UnscaledTime;
        internal static float m_DeltaTime, m_UnscaledDeltaTime;
        internal static bool m_InFixedStep;
        private static float s_FixedDeltaTime = 0.02f;
        private static float s_TimeScale = 1f;

        public static float time { get { return (float)(m_InFixedStep ? m_FixedTime : m_Time); } }
        public static float deltaTime { get { return m_InFixedStep ? s_FixedDeltaTime : m_DeltaTime; } }
        public static float unscaledDeltaTime { get { return m_UnscaledDeltaTime; } }
        public static float realtimeSinceStartup { get { return (float)m_UnscaledTime; } }
        public static int frameCount { get; internal set; }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = Mathf.Max(value, 0.0001f); }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                if (value < 0f || value > 100f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; }
                s_TimeScale = value;
            }
        }
    }
}
