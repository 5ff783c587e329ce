// Stand-in for UnityEngine.ParticleSystem: whether it plays; no particle is simulated or drawn.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        internal bool m_Playing;
        internal float m_Time;

        public void Play() { m_Playing = true; }

        // Removes the particles already emitted: the system starts over
        public void Clear() { m_Time = 0f; }
    }
}
