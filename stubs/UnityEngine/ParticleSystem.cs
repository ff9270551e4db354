// Stands in for the engine (UnityEngine): ParticleSystem keeps its play state and module values;
// it emits nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool playing;
        MinMaxCurve startLifetimeValue = new MinMaxCurve(5f);
        MinMaxGradient startColorValue = new MinMaxGradient(Color.white);
        Vector3 shapePosition, shapeScale = Vector3.one;

        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public bool isEmitting => playing;
        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public void Play() => Play(true);
        public void Play(bool withChildren) { playing = true; if (withChildren) foreach (ParticleSystem p in ChildSystems()) p.playing = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { playing = false; if (withChildren) foreach (ParticleSystem p in ChildSystems()) p.playing = false; }
        /// <summary>
        /// Does nothing, since no particles ever exist here; Unity's Clear removes the live
        /// particles of this system and, by default, of its child systems.
        /// </summary>
        public void Clear() { }
        ParticleSystem[] ChildSystems() => GetComponentsInChildren<ParticleSystem>(true);

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve startLifetime { get => system.startLifetimeValue; set => system.startLifetimeValue = value; }
            public MinMaxGradient startColor { get => system.startColorValue; set => system.startColorValue = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }
            public Vector3 position { get => system.shapePosition; set => system.shapePosition = value; }
            public Vector3 scale { get => system.shapeScale; set => system.shapeScale = value; }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
