/*
 * A one-second burst of 16 smoke puffs thrown from a surface point around its normal. Spawn
 * creates the burst before Init, and Update moves the puffs with the shared particle update.
 * Gather draws every puff with the same radius and alpha, both taken from the effect's age.
 */
using System;
using Microsoft.Xna.Framework;

// Effect when smoke is emitted (e.g. bullet impact)
namespace ZombieApocalypse
{
    public class SmokeEffect : ParticleEffect
    {
        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.SmokeEffect;
        }

        private const float LifeTime = 1f;
        private const float MaxRadius = 0.2f;

        public SmokeEffect() { }

        public static SmokeEffect Spawn(Vector3 pos, Vector3 normal)
        {
            SmokeEffect se = new SmokeEffect();

            se.CreateParticleBurst(pos, normal, 1f, 1f, (float)Math.PI, 16);

            se.Init();

            return se;
        }

        public override void Update(TimeSpan dt)
        {
            UpdateParticles(dt, 1, 0.99f, 0.9f, MaxRadius);
        }

        public override bool IsFinished()
        {
            return Time.TotalSeconds >= LifeTime;
        }

        public override void Gather(SpecialEffectRenderer renderer, Camera camera)
        {
            // age here is the remaining fraction of LifeTime: 1 at spawn and 0 at the end. Halfway
            // through, it is 0.5, which gives radius 0.2 * 0.75 = 0.15 and alpha 0.25.
            float age = 1f - (float)Time.TotalSeconds / LifeTime;
            float radius = MaxRadius * (1 - age * age);

            int renderEffect = renderer.BeginEffect(Id);
            for (int i = 0; i < Particles.Count; i++)
            {
                renderer.AddParticle(renderEffect, Particles[i].Pos, radius, age * 0.5f, Particles[i].Rot, camera);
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
