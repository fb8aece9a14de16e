// Stand-in for Unity's ParticleSystem: no particles are simulated; the system keeps the colours src sets.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        // A colour or a gradient, as Unity's particle modules take either.
        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        // Modules are views onto their system, so assigning through a copy changes the system.
        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public MinMaxGradient startColor { get => _system.m_StartColor; set => _system.m_StartColor = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem _system;
            internal ColorOverLifetimeModule(ParticleSystem system) { _system = system; }
            public MinMaxGradient color { get => _system.m_LifetimeColor; set => _system.m_LifetimeColor = value; }
        }

        [SerializeField] private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        [SerializeField] private MinMaxGradient m_LifetimeColor = new MinMaxGradient(Color.white);

        public MainModule main => new MainModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        // The old shortcut to main.startColor.
        public Color startColor { get => m_StartColor.color; set => m_StartColor = value; }
    }
}
