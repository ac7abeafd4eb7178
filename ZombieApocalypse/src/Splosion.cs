/*
 * Explosion effect. Spawn deals explosion damage to objects within DamageRadius of a point, builds
 * smoke and flame particle bursts, plays a random explosion sound and, when there is a source,
 * posts an AI attack sound. The smoke burst is created before the flame burst. Gather treats the
 * first SmokeParticleCount particles as smoke, sent to the buffer keyed by -Id, and the rest as
 * flame, keyed by Id. The effect finishes once the longer of the smoke and flame lifetimes has
 * passed.
 */
using System;
using System.Collections.Generic;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class Splosion : ParticleEffect
    {
        private const float SmokeLifeTime = 2.0f;
        private const float SmokeMaxRadius = 1.5f;

        public Splosion()
        {
        }

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Splosion;
        }

        /// <summary>
        /// Damage is dealt once here at spawn time, not over the effect's life. With
        /// allIntentional, each hit object is passed itself as the target; otherwise every object
        /// is passed target.
        /// </summary>
        public static Splosion Spawn(Character source, TileObject target, Vector3 pos, float damage, bool allIntentional)
        {
            List<TileObject> objs = new List<TileObject>();
            Terrain.Instance.GetObjectsInSphere(new BoundingSphere(pos, DamageRadius), objs);
            TileObject best = null;
            float bestDamage = 0.0f;

            foreach (var obj in objs)
            {
                // The source gets no OnExplosionImpact call from its own explosion.
                if (obj == source)
                    continue;

                float thisDamage = obj.OnExplosionImpact(source, allIntentional ? obj : target, pos, damage,
                    DamageRadius, false);
                // Keeps the object that reported the most damage. If every object reports 0 or
                // less, best stays null.
                if (thisDamage > bestDamage)
                {
                    best = obj;
                    bestDamage = thisDamage;
                }
            }

            Splosion splosion = new Splosion();

            // Smoke is created first so it fills the first SmokeParticleCount particle slots,
            // which Gather reads as smoke.
            splosion.CreateParticleBurst(pos, Vector3.Zero, 1.0f, SmokeMaxVel, SmokeMaxRotVel, SmokeParticleCount);
            splosion.CreateParticleBurst(pos, Vector3.Zero, 1.0f, FlameMaxVel, FlameMaxRotVel, FlameParticleCount);
            splosion.Init();

            // Play a sound
            SoundEffect randomILPSound = SoundManager.ExplosionSound[MathUtil.Rand.Next(SoundManager.ExplosionSound.Length)];
            Session.Instance.SoundManager.PlaySound3D(randomILPSound, pos);

            // The strongest-hit object is used as the AI sound's target only when no target was
            // given. It may still be null if nothing took positive damage.
            TileObject target_ = target ?? best;
            if (source != null)
                Session.Instance.AISoundManager.AddSound(new AISound(AISoundType.Attack, pos, 24f, source, target_));

            return splosion;
        }

        public override void Update(TimeSpan dt)
        {
            // Uses the larger of the two radii, so one update covers both smoke and flame
            // particles.
            UpdateParticles(dt, Gravity, Damping, RotDamping, Math.Max(SmokeMaxRadius, FlameMaxRadius));
        }

        public override bool IsFinished()
        {
            // Time is the effect's age. Smoke lasts a fixed SmokeLifeTime in seconds, while
            // FlameLifeTime is 16 frames of GameImpl.FrameTime.
            return Time.TotalSeconds >= Math.Max(SmokeLifeTime, FlameLifeTime);
        }

        public override void Gather(SpecialEffectRenderer renderer, Camera camera)
        {
            float time = (float)Time.TotalSeconds;

            // Over 2 seconds, transition falls from 1 to 0; the radius grows as 1 minus transition
            // squared, and opacity is half of transition. Example at 1 second: transition 0.5,
            // radius 1.5 × 0.75 = 1.125, opacity 0.25.
            if (time <= 2.0f)
            {
                float transition = 1.0f - (time / 2.0f);
                float r = SmokeMaxRadius * (1.0f - (transition * transition));

                var buffer = renderer.BeginEffect(-Id);
                for (int i = 0; i < SmokeParticleCount; i++)
                {
                    renderer.AddParticle(buffer, Particles[i].Pos, r, transition * 0.5f, Particles[i].Rot, camera);
                }
            }

            if (time <= FlameLifeTime)
            {
                float transition = time / FlameLifeTime;
                float opacity = 1.0f - transition;
                float r = FlameMaxRadius * (1.0f - (opacity * opacity));
                // Steps through 16 animation cells, 4 per row, in order. The clamp to 15 keeps the
                // final instant, where transition is 1, on the last cell. Example: transition 0.5
                // gives cell 8, column 0, row 2, so cellStart is (0, 0.25).
                int cell = Math.Min(15, (int)(transition * 16f));

                int cellX = cell % 4;
                int cellY = cell / 4;

                var cellStart = new Vector2(cellX * 0.125f, cellY * 0.125f);
                var cellEnd = cellStart + new Vector2(0.125f, 0.125f);
                var buffer = renderer.BeginEffect(Id);
                for (int i = SmokeParticleCount; i < Particles.Count; i++)
                {
                    // Cells are 0.125 wide in texture space, so the 4 by 4 grid covers a 0.5
                    // square. This offset picks one of four such quadrants by particle index: 32
                    // gets (0, 0), 33 gets (0.5, 0), 34 gets (0, 0.5) and 35 gets (0.5, 0.5).
                    Vector2 cellOffset = new Vector2((i % 2) * 0.5f, ((i / 2) % 2) * 0.5f);
                    renderer.AddParticle(buffer, Particles[i].Pos, r, opacity, Particles[i].Rot, camera, cellStart + cellOffset, cellEnd + cellOffset);
                }
            }
        }

        public override SFXTex Tex()
        {
            return SFXTex.Splosion;
        }

        public override BlendState BlendState()
        {
            return MyStateObjects.AdditiveColState;
        }

        public override SpecialEffectPriority GetPriority()
        {
            return SpecialEffectPriority.High;
        }

        public override void DrawTransparentStuff(ref DrawParams drawParams)
        {
            float time = (float)Time.TotalSeconds;
            // The smoke buffer keyed by -Id is drawn with the smoke texture and its own blend
            // state; flame is drawn by the base class only while flame time remains.
            if (time < SmokeLifeTime)
            {
                drawParams.SfxRenderer.DrawEffect(ref drawParams, -Id, SFXTex.Smoke, MyStateObjects.NonPremultipliedNoAlpha, true);
            }

            if (time < FlameLifeTime)
            {
                base.DrawTransparentStuff(ref drawParams);
            }
        }

        #region Parameters

        private static int FlameParticleCount = 8;
        private static float FlameMaxVel = 3.0f;
        private static float FlameMaxRotVel = 3.1415927f;

        private static int SmokeParticleCount = 32;
        private static float SmokeMaxVel = 4.0f;
        private static float SmokeMaxRotVel = 3.1415927f;

        /// <summary>
        /// The radius of the sphere searched for damaged objects, also passed to each
        /// OnExplosionImpact call.
        /// </summary>
        private static float DamageRadius = 3.0f;

        private static float Gravity = 1.0f;
        private static float Damping = 0.96f;
        private static float RotDamping = 0.99f;
        private static float FlameLifeTime = 16f * GameImpl.FrameTime;
        private static float FlameMaxRadius = 1.5f;

        #endregion
    }
}
