// Stand-in for Unity's UnityEngine.ParticleSystem, its modules and ParticleSystemRenderer (nothing is simulated or
// drawn): a system keeps its settings, and its module structs write through to it as the engine's do. Play makes
// it (and its children) play until Stop, or until duration + start lifetime have passed when not looping.
namespace UnityEngine
{
    public class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        internal float m_duration = 5f, m_startSpeedMultiplier = 1f;
        internal bool m_loop = true;
        internal MinMaxCurve m_startLifetime = 5f, m_rateOverTime = 10f, m_rateOverDistance = 0f, m_frameOverTime = 0f;
        float m_start;
        bool m_playing;

        public struct MinMaxCurve
        {
            public float constantMax { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public AnimationCurve curve { get; set; }
            public MinMaxCurve(float constant) : this() { constantMax = constant; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { constantMax = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct EmitParams
        {
            public float startLifetime { get; set; }
        }

        public struct MainModule
        {
            readonly ParticleSystem m_ps;
            internal MainModule(ParticleSystem ps) { m_ps = ps; }
            public float duration { get => m_ps.m_duration; set => m_ps.m_duration = value; }
            public bool loop { get => m_ps.m_loop; set => m_ps.m_loop = value; }
            public MinMaxCurve startLifetime { get => m_ps.m_startLifetime; set => m_ps.m_startLifetime = value; }
            public float startSpeedMultiplier { get => m_ps.m_startSpeedMultiplier; set => m_ps.m_startSpeedMultiplier = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_ps;
            internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
            public MinMaxCurve rateOverTime { get => m_ps.m_rateOverTime; set => m_ps.m_rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => m_ps.m_rateOverDistance; set => m_ps.m_rateOverDistance = value; }
        }

        public struct CollisionModule
        {
            public void SetPlane(int index, Transform transform) { }
        }

        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem m_ps;
            internal TextureSheetAnimationModule(ParticleSystem ps) { m_ps = ps; }
            public MinMaxCurve frameOverTime { get => m_ps.m_frameOverTime; set => m_ps.m_frameOverTime = value; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public CollisionModule collision => default;
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);

        public bool isPlaying => m_playing && (m_loop || Time.time - m_start < m_duration + m_startLifetime.constantMax);

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
                if (!ps.isPlaying) { ps.m_start = Time.time; ps.m_playing = true; }
        }
        public void Stop() => Stop(true);
        // No particles are simulated: there are none to read or write.
        public struct Particle { public float remainingLifetime { get; set; } }
        public int particleCount => 0;
        public int GetParticles(Particle[] particles) => 0;
        public void SetParticles(Particle[] particles, int size) { }
        public void Stop(bool withChildren) { foreach (var ps in Systems(withChildren)) ps.m_playing = false; }
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }
    }
}
