/*
 * Smoke puffs that drift, grow and fade over a fixed lifetime, fed by outside calls to
 * AddParticle. Spawn records the source position and calls Init. Each Update drops puffs older
 * than ParticleLifeTime, then moves the rest through the shared particle update with this class's
 * gravity, damping and radius constants. IsFinished reports true whenever the particle list is
 * empty. Gather scales each puff's radius up and its alpha down by its age.
 */
using System;
using Microsoft.Xna.Framework;

// Effect when smoke is emitted (e.g. cigarette)
namespace ZombieApocalypse
{
    public class CigaretteSmokeEffect : ParticleEffect
    {
        /// <summary>
        /// Scales the given direction into the starting velocity. AddParticle does not normalise
        /// dir, so its length also sets the speed.
        /// </summary>
        private static float InitialVel = 0.1f;
        private static float Damping = 0.99f;
        private static float RotDamping = 0.9f;
        private static float Gravity = 0.25f;
        private static float ParticleLifeTime = 2;
        private static float ParticleRadius = 0.2f;
        private static float ParticleAlpha = 0.5f;

        public CigaretteSmokeEffect() { }

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.CigaretteSmokeEffect;
        }

        public static CigaretteSmokeEffect Spawn(Vector3 pos)
        {
            CigaretteSmokeEffect cs = new CigaretteSmokeEffect();
            cs.SourcePos = pos;
            cs.Init();

            return cs;
        }

        public void AddParticle(Vector3 pos, Vector3 dir)
        {
            // A random rotation angle scaled to a full turn.
            float rot = MathUtil.RandomFloat() * (float)Math.PI * 2;

            Vector3 vel = dir * InitialVel;

            // Creation time is taken from the session clock, which Update and Gather compare
            // against to get each puff's age.
            Particles.Add(Particle.Create(Session.Instance.Time, pos, vel, rot, 0));
        }

        public override void Update(TimeSpan dt)
        {
            // Remove old particles
            TimeSpan time = Session.Instance.Time;
            TimeSpan particleLifeTime = TimeSpan.FromSeconds(ParticleLifeTime);
            // The index steps back after RemoveAt, so the element shifted into slot i is also
            // checked.
            for (int i = 0; i < Particles.Count; i++)
            {
                if (time - Particles[i].CreationTime >= particleLifeTime)
                {
                    Particles.RemoveAt(i);
                    i--;
                }
            }

            UpdateParticles(dt, Gravity, Damping, RotDamping, ParticleRadius);
        }

        public override bool IsFinished()
        {
            return Particles.Count == 0;
        }

        public override void Gather(SpecialEffectRenderer renderer, Camera camera)
        {
            TimeSpan time = Session.Instance.Time;

            int renderEffect = renderer.BeginEffect(Id);
            for (int i = 0; i < Particles.Count; i++)
            {
                float age = (float)(time - Particles[i].CreationTime).TotalSeconds;

                // At age 0.5 s of 2 s: radius = sqrt(0.25) * 0.2 = 0.1, and alpha = (1 - 0.25) *
                // 0.5 = 0.375.
                float radius = (float)Math.Sqrt(age / ParticleLifeTime) * ParticleRadius;
                float alpha = (1 - age / ParticleLifeTime) * ParticleAlpha;
                renderer.AddParticle(renderEffect, Particles[i].Pos, radius, alpha, Particles[i].Rot, camera);
            }
        }

        public override SFXTex Tex()
        {
            return SFXTex.Smoke;
        }

        public override bool Lit()
        {
            return true;
        }
    }
}
