// Stand-in for the Unity engine: ParticleSystem (play state and main module data, no particles)
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float m_SimulationSpeed = 1f;

        public bool isPlaying { get; private set; }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        /// <summary>
        /// Play only sets the isPlaying flag; nothing is emitted or simulated here, unlike Unity.
        /// </summary>
        public void Play(bool withChildren)
        {
            foreach (var p in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
                p.isPlaying = true;
        }

        public void Stop()
        {
            foreach (var p in GetComponentsInChildren<ParticleSystem>())
                p.isPlaying = false;
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public float simulationSpeed
            {
                get { return m_System.m_SimulationSpeed; }
                set { m_System.m_SimulationSpeed = value; }
            }
        }
    }
}
