using System.Collections;
using MideRel.Utils;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    // Trail-like particle systems: started, then stopped emitting so the particles already out finish their lives.
    public static class ParticleSystemExtensions
    {
        public static void StartTrail(this ParticleSystem particleSystem)
        {
            if (particleSystem != null)
            {
                particleSystem.Play();
            }
        }

        // Stops emitting after the given seconds (at once for 0).
        public static void FadeTrail(this ParticleSystem particleSystem, float fadeTime)
        {
            if (particleSystem == null)
            {
                return;
            }

            if (fadeTime <= 0f)
            {
                particleSystem.Stop();
                return;
            }

            JBMonoHelper.HelperGameObject.StartCoroutine(StopAfter(particleSystem, fadeTime));
        }

        // Ends every live particle now.
        public static void NullifyAllParticleLifetimes(this ParticleSystem particleSystem)
        {
            if (particleSystem == null)
            {
                return;
            }

            var particles = new ParticleSystem.Particle[particleSystem.particleCount];
            int count = particleSystem.GetParticles(particles);
            for (int i = 0; i < count; i++)
            {
                particles[i].remainingLifetime = 0f;
            }

            particleSystem.SetParticles(particles, count);
        }

        private static IEnumerator StopAfter(ParticleSystem particleSystem, float seconds)
        {
            yield return new WaitForSeconds(seconds);

            if (particleSystem != null)
            {
                particleSystem.Stop();
            }
        }
    }
}
