/*
 * A short-lived muzzle flash. Spawn places it at a point with a cubic bounding box, each Update
 * counts a frame, and Gather draws it as one particle until IsFinished reports it done.
 */
namespace ZombieApocalypse
{
    using Microsoft.Xna.Framework;
    using System;

    public class MuzzleFlashEffect : SpriteEffect
    {
        private const float Radius = 0.2f;
        private int FrameCount;
        private Vector3 Pos;

        public MuzzleFlashEffect()
        {
        }

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.MuzzleFlashEffect;
        }

        public static MuzzleFlashEffect Spawn(Vector3 pos)
        {
            MuzzleFlashEffect effect = new MuzzleFlashEffect();
            effect.Pos = pos;
            // The box spans Radius on each axis around pos, matching the particle radius used in
            // Gather.
            effect.SetBoundingBox(new BoundingBox(pos - new Vector3(Radius), pos + new Vector3(Radius)));
            effect.Init();
            return effect;
        }

        public override void Reflect(Reflector reflector)
        {
            base.Reflect(reflector);
            // Pos and FrameCount are reflected so that a saved flash resumes with its position and
            // age.
            reflector.Add(ref this.Pos);
            reflector.Add(ref this.FrameCount);
        }

        public override bool IsFinished()
        {
            // FrameCount starts at zero, so this turns true after the second Update.
            return (this.FrameCount > 1);
        }

        public override void Update(TimeSpan dt)
        {
            this.FrameCount++;
        }

        public override void Gather(SpecialEffectRenderer renderer, Camera camera)
        {
            int particles = renderer.BeginEffect(base.Id);
            renderer.AddParticle(particles, this.Pos, Radius, 1f, 0f, camera);
        }

        public override SFXTex Tex()
        {
            return SFXTex.MuzzleFlash;
        }
    }
}
