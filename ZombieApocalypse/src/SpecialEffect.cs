/*
 * Base classes for map effects, such as particle effects, that a manager updates and draws.
 * SpecialEffect registers each effect with the terrain and with the session's SpecialEffectManager
 * on Init, and removes it from both on Delete. SpriteEffect draws an effect as one transparent
 * textured pass. ParticleEffect adds a list of particles that it moves each update at the
 * session's play speed, with a bounding box grown to enclose them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public abstract class SpecialEffect : MultiTileObject
    {
        //
        // Abstract Methods
        //
        public abstract bool IsFinished();

        public abstract void Update(TimeSpan dt);

        public abstract void Gather(SpecialEffectRenderer renderer, Camera camera);

        /// <summary>
        /// Registers the effect in both places after base initialization, so the manager only sees
        /// effects that are already on the terrain.
        /// </summary>
        public override void Init()
        {
            base.Init();

            AddToTerrain();

            Session.Instance.SpecialEffectManager.SpecialEffects.Add(this);
        }

        /// <summary>
        /// Undoes Init in the reverse order: the manager entry first, then the terrain, then base
        /// cleanup.
        /// </summary>
        public override void Delete()
        {
            Session.Instance.SpecialEffectManager.SpecialEffects.Remove(this);

            RemoveFromTerrain();

            base.Delete();
        }

        public virtual void StopSound()
        {
        }

        public virtual SpecialEffectPriority GetPriority()
        {
            return SpecialEffectPriority.Normal;
        }
    }

    public abstract class SpriteEffect : SpecialEffect
    {
        //
        // MultiTileObject Methods
        //
        public override bool HasTransparentStuff()
        {
            return true;
        }

        //
        // SpecialEffect Methods
        //
        public override void DrawTransparentStuff(ref DrawParams drawParams)
        {
            // Hands the drawing to the frame's effect renderer, using the subclass's texture,
            // blend state and lighting choice.
            drawParams.SfxRenderer.DrawEffect(ref drawParams, Id, Tex(), BlendState(), Lit());
        }

        public virtual BlendState BlendState()
        {
            return MyStateObjects.NonPremultipliedNoAlpha;
        }

        public virtual bool Lit()
        {
            return false;
        }

        public abstract SFXTex Tex();
    }

    /// <summary>
    /// Particles are reflected along with the source position and age, so a saved effect resumes
    /// with the same particles.
    /// </summary>
    public abstract class ParticleEffect : SpriteEffect
    {
        //
        // Fields
        //
        protected Vector3 SourcePos;

        protected List<Particle> Particles = new List<Particle>();

        protected TimeSpan Time = new TimeSpan(0L);

        //
        // Static Fields
        //
        public static Profiler _updateParticlesTimer = new Profiler("Update.SpecialEffectManager.UpdateParticles");

        public static Profiler _updateBoundingBoxTimer = new Profiler("Update.SpecialEffectManager.UpdateBoundingBox");

        //
        // MultiTileObject Methods
        //
        public override void Reflect(Reflector reflector)
        {
            base.Reflect(reflector);

            reflector.Add(ref SourcePos);
            reflector.Add(ref Time);

            reflector.Add<Particle>(ref Particles);
        }

        //
        // Methods
        //
        protected void CreateParticleBurst(Vector3 pos, Vector3 dir, float spread, float maxVel, float maxRotVel, int count)
        {
            TimeSpan currTime = Session.Instance.Time;

            SourcePos = pos;

            // Grows the capacity once for the whole burst, so the list does not reallocate while
            // the particles are added.
            Particles.Capacity += count;
            for (int i = 0; i < count; i++)
            {
                // Speed is maxVel times a random factor along dir plus a random offset scaled by
                // spread. The spin starts at -maxRotVel plus twice maxRotVel times a random
                // factor, so a factor of 0.5 gives no spin.
                Particles.Add(Particle.Create(currTime,
                                              pos,
                                              MathUtil.RandomFloat() * Vector3.Normalize(dir + MathUtil.RandomVec3() * spread) * maxVel,
                                              MathUtil.RandomFloat() * MathHelper.Pi,
                                              -maxRotVel + MathUtil.RandomFloat() * maxRotVel * 2));
            }

            // The box is a point at the origin of the burst until UpdateParticles spreads it over
            // the particles.
            SetBoundingBox(new BoundingBox(pos, pos));
        }

        /// <summary>
        /// Moves all particles, then pads their enclosing box by maxRadius on every axis. Particles
        /// with x from 0 to 2 and a radius of 0.5 give a box x from -0.5 to 2.5. The box always
        /// contains SourcePos.
        /// </summary>
        protected void UpdateParticles(TimeSpan dt, float gravity, float damping, float rotDamping, float maxRadius)
        {
            Vector3 radius;
            BoundingBox boundingBox;
            using (ProfileMarker _ = new ProfileMarker(_updateParticlesTimer))
            {
                radius = new Vector3(maxRadius, maxRadius, maxRadius);
                boundingBox = new BoundingBox(SourcePos, SourcePos);
                UpdateParticlesLoop(0, Particles.Count, gravity, damping, rotDamping, ref boundingBox);

                Time += dt;
            }

            using (new ProfileMarker(_updateBoundingBoxTimer))
            {
                SetBoundingBox(new BoundingBox(boundingBox.Min - radius, boundingBox.Max + radius));
            }
        }

        /// <summary>
        /// Gravity is multiplied by the frame time once, before the loop. Each particle's Update
        /// returns a new value that is stored back into the list, then the box grows to its
        /// position. Play speeds other than the three handled leave the particles and the box
        /// unchanged.
        /// </summary>
        protected void UpdateParticlesLoop(int start, int end, float gravity, float damping, float rotDamping, ref BoundingBox boundingBox)
        {
            float dt = GameImpl.FrameTime;
            gravity *= dt;

            switch (Session.Instance.PlaySpeed)
            {
            case PlaySpeed.Normal:
                for (int i = start; i < end; i++)
                {
                    Particles[i] = Particles[i].Update(dt, gravity, damping, rotDamping);
                    boundingBox.Min = Vector3.Min(boundingBox.Min, Particles[i].Pos);
                    boundingBox.Max = Vector3.Max(boundingBox.Max, Particles[i].Pos);
                }
                break;

            case PlaySpeed.FastForwardx2:
                for (int j = start; j < end; j++)
                {
                    Particles[j] = Particles[j].Update2x(dt, gravity, damping, rotDamping);
                    boundingBox.Min = Vector3.Min(boundingBox.Min, Particles[j].Pos);
                    boundingBox.Max = Vector3.Max(boundingBox.Max, Particles[j].Pos);
                }
                break;

            case PlaySpeed.FastForwardx4:
                for (int k = start; k < end; k++)
                {
                    Particles[k] = Particles[k].Update4x(dt, gravity, damping, rotDamping);
                    boundingBox.Min = Vector3.Min(boundingBox.Min, Particles[k].Pos);
                    boundingBox.Max = Vector3.Max(boundingBox.Max, Particles[k].Pos);
                }
                break;
            }
        }
    }
}
