// Stand-in for UnityEngine.ParticleSystem (Unity engine): play state and the emission rate, start
// speed and start size settings, kept but not simulated.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool m_PlayOnAwake = true;
        [System.NonSerialized] bool playing;
        float m_StartSpeed = 5f;
        float m_StartSize = 1f;
        float m_RateOverTime = 10f;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public void Play() { playing = true; }
        public void Stop() { playing = false; }

        void Awake() { playing = m_PlayOnAwake; }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve startSpeed { get { return system.m_StartSpeed; } set { system.m_StartSpeed = value.constant; } }
            public MinMaxCurve startSize { get { return system.m_StartSize; } set { system.m_StartSize = value.constant; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve rateOverTime { get { return system.m_RateOverTime; } set { system.m_RateOverTime = value.constant; } }
        }
    }
}
