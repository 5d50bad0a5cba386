// Stand-in for the game engine, not the engine itself: a particle system keeps its modules'
// settings; Play emits the bursts' particles at the system's position, they live
// main.startLifetime.constantMax seconds, and a trigger collider reports the ones inside it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A particle system is a component whose module structs read and write its fields in place.
    /// Play adds burst particles, and Engine calls Simulate to age and drop them. While
    /// OnParticleTrigger is being sent, the inside indices let GetTriggerParticles and
    /// SetTriggerParticles read and write the particles that were caught.
    /// </summary>
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public enum ParticleSystemTriggerEventType { Inside }

    public enum ParticleSystemSimulationSpace { Local, World }

    public enum ParticleSystemShapeType { Cone = 2, Circle = 10 }

    public enum ParticleSystemShapeMultiModeValue { Random }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        internal float duration = 5f, gravityModifier, shapeRadius = 1f, radiusThickness = 1f;
        internal bool loop = true, playOnAwake = true, colorOverLifetimeEnabled;
        internal MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startDelay = 0f, rateOverTime = 10f, rateOverDistance = 0f;
        internal MinMaxGradient startColor = Color.white, colorOverLifetimeColor = Color.white;
        internal ParticleSystemSimulationSpace simulationSpace;
        internal ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        internal ParticleSystemShapeMultiModeValue arcMode;
        internal Burst[] bursts = new Burst[0];
        internal Component triggerCollider;
        [NonSerialized] internal List<Particle> particles = new List<Particle>();
        [NonSerialized] internal bool woke;
        [NonSerialized] private List<int> inside;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public TriggerModule trigger => new TriggerModule(this);
        public int particleCount => particles.Count;

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                foreach (Burst burst in system.bursts)
                {
                    // Every burst fires at once on Play, whatever its time, with constantMax
                    // particles, and rateOverTime and rateOverDistance emit nothing. Unity fires
                    // bursts at their times and emits the rates continuously.
                    for (int i = 0; i < burst.count.constantMax; i++)
                    {
                        float life = system.startLifetime.constantMax;
                        system.particles.Add(new Particle { position = system.transform.position, startLifetime = life, remainingLifetime = life });
                    }
                }
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                    system.particles.Clear();
            }
        }

        private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        /// <summary>Fills the list with the particles inside the trigger collider (only during OnParticleTrigger).</summary>
        public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> list)
        {
            list.Clear();
            if (type == ParticleSystemTriggerEventType.Inside && inside != null)
            {
                foreach (int i in inside)
                    list.Add(particles[i]);
            }

            return list.Count;
        }

        /// <summary>Writes the particles back; those with no lifetime left are removed.</summary>
        public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> list)
        {
            if (type != ParticleSystemTriggerEventType.Inside || inside == null)
                return;
            for (int k = 0; k < list.Count && k < inside.Count; k++)
                particles[inside[k]] = list[k];
            particles.RemoveAll(p => p.remainingLifetime <= 0f);
            inside = null;
        }

        /// <summary>Runs lifetimes down, then tells the system's behaviours about particles inside the trigger collider.</summary>
        internal void Simulate(float dt)
        {
            for (int i = 0; i < particles.Count; i++)
            {
                // Particles only age here: startSpeed, gravityModifier and the shape settings
                // never move them, so each stays where Play put it, whereas Unity moves them.
                Particle p = particles[i];
                p.remainingLifetime -= dt;
                particles[i] = p;
            }

            particles.RemoveAll(p => p.remainingLifetime <= 0f);
            if (!(triggerCollider is Collider2D field) || !field.Live)
                return;
            List<int> found = new List<int>();
            for (int i = 0; i < particles.Count; i++)
            {
                if (field.OverlapPoint(particles[i].position))
                    found.Add(i);
            }

            if (found.Count == 0)
                return;
            inside = found;
            Engine.SendToObject(gameObject, "OnParticleTrigger", null);
            inside = null;
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
        }

        public struct Burst
        {
            public Burst(float time, short count)
            {
                this.time = time;
                this.count = count;
            }

            public float time { get; set; }
            public MinMaxCurve count { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this(constant, constant)
            {
            }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }

            public float constantMin { get; set; }
            public float constantMax { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this(color, color)
            {
            }

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                colorMin = colorMax = Color.white;
                this.gradient = gradient;
            }

            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct MainModule
        {
            private readonly ParticleSystem s;

            internal MainModule(ParticleSystem system)
            {
                s = system;
            }

            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxCurve startDelay { get => s.startDelay; set => s.startDelay = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            /// <summary>
            /// Only constantMax survives the setter, so a curve set with min 1 and max 3 reads back
            /// as 3 to 3, while Unity keeps the range.
            /// </summary>
            public MinMaxCurve gravityModifier { get => s.gravityModifier; set => s.gravityModifier = value.constantMax; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem s;

            internal EmissionModule(ParticleSystem system)
            {
                s = system;
            }

            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => s.rateOverDistance; set => s.rateOverDistance = value; }

            public void SetBursts(Burst[] bursts) => s.bursts = (Burst[])bursts.Clone();
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem s;

            internal ShapeModule(ParticleSystem system)
            {
                s = system;
            }

            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public float radius { get => s.shapeRadius; set => s.shapeRadius = value; }
            public float radiusThickness { get => s.radiusThickness; set => s.radiusThickness = value; }
            public ParticleSystemShapeMultiModeValue arcMode { get => s.arcMode; set => s.arcMode = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem s;

            internal ColorOverLifetimeModule(ParticleSystem system)
            {
                s = system;
            }

            public bool enabled { get => s.colorOverLifetimeEnabled; set => s.colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => s.colorOverLifetimeColor; set => s.colorOverLifetimeColor = value; }
        }

        public struct TriggerModule
        {
            private readonly ParticleSystem s;

            internal TriggerModule(ParticleSystem system)
            {
                s = system;
            }

            /// <summary>The stand-in keeps one trigger collider (slot 0).</summary>
            public void SetCollider(int index, Component collider) => s.triggerCollider = collider;
        }
    }
}
