/*
 * A burning pool of liquid: a fire effect that scatters flame particles over a disc on the terrain
 * and fades out over a fixed timeout. Gather records the render frame each time the effect is
 * drawn. Update uses that record to skip spawning particles while the puddle isn't being drawn,
 * and in that case only advances its age.
 */
using System;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZombieApocalypse.Properties;

namespace ZombieApocalypse
{
    public class FlammableLiquidPuddle : FireEffect
    {
        private static float FlamesPerUnitSq = 8.0f;
        private static float ExtraRadius = 0.0f;

        private TimeSpan _timeout;
        private float _radius;
        private int _lastVisibleFrame;

        public static FlammableLiquidPuddle Spawn(Vector3 pos, TimeSpan timeout, float radius)
        {
            FlammableLiquidPuddle puddle = new FlammableLiquidPuddle();
            puddle.SourcePos = pos;
            puddle._timeout = timeout;
            puddle._radius = radius;
            puddle.SetBoundingBox(new BoundingBox(pos, pos));
            puddle.Init();
            return puddle;
        }

        public override void Update(TimeSpan dt)
        {
            Session session = Session.Instance;
            // Gather sets _lastVisibleFrame. If Gather wasn't called in the previous render frame,
            // only Time moves on, and no particles are spawned and no base update runs.
            if (_lastVisibleFrame < session.RenderFrame - 1)
            {
                Time += dt;
            }
            else
            {
                // Particle count per update comes from the disc area. For example, radius 1 gives
                // (int)(8 * π) = 25 particles, and radius 2 gives 100.
                int count = (int)(FlamesPerUnitSq * _radius * _radius * MathHelper.Pi);
                for (int i = 0; i < count; ++i)
                {
                    // A random direction times a random fraction of the radius. Once Y is replaced
                    // by the terrain height, the point lies within the radius horizontally.
                    Vector3 pos = SourcePos + MathUtil.SafeNormalize(MathUtil.RandomVec3(), Vector3.Zero) * MathUtil.RandomFloat() * _radius;
                    pos.Y = Terrain.Instance.GetTileHeightAtPos(pos.X, pos.Z);
                    AddFireParticle(session.Time, pos);
                }
                base.Update(dt);
            }
        }

        public override void Gather(SpecialEffectRenderer renderer, Camera camera)
        {
            float fadeScale = (float)Time.TotalSeconds / (float)_timeout.TotalSeconds;
            // Quadratic fade: the scale is 1 at spawn, 0.75 halfway through the timeout and 0 at
            // the end, so the fire shrinks slowly at first and then quickly.
            fadeScale = 1.0f - fadeScale * fadeScale;
            GatherFire(renderer, camera, fadeScale * FlameParticleLifetime, fadeScale * FlameParticleRadius + ExtraRadius, fadeScale * FlameParticleAlpha);
            GatherSmoke(renderer, camera, fadeScale * SmokeParticleLifetime, fadeScale * SmokeParticleRadius + ExtraRadius, fadeScale * SmokeParticleAlpha);
            _lastVisibleFrame = Session.Instance.RenderFrame;
        }

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.FlammableLiquidPuddle;
        }

        public override bool IsFinished()
        {
            return Time >= _timeout;
        }

        public override SpecialEffectPriority GetPriority()
        {
            return SpecialEffectPriority.Low;
        }
    }
}
