/*
 * Smoke particles are pushed outward horizontally from a source point, removed after a fixed
 * lifetime, and drawn as lit sprites that grow and fade with age. Spawn sets SourcePos before
 * Init, and AddParticle aims each new particle's velocity away from that point. Update drops
 * expired particles before the base class moves the rest. The effect counts as finished once its
 * particle list is empty.
 */
using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Smoke effect used by demolition animations
	/// </summary>
    public class DemolitionSmokeEffect : ParticleEffect
	{
        //
        // Constants
        //
        private static float InitialVel = 0.5f;
        private static float Damping = 0.99f;
        private static float RotDamping = 0.9f;
        private static float Gravity = 0.25f;
        private static float ParticleLifeTime = 2;
        private static float ParticleRadius = 2;
        private static float ParticleAlpha = 0.5f;

        //
        // Constructor
        //

        public DemolitionSmokeEffect()
			: base()
		{
        }

		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.DemolitionSmokeEffect;
		}

        public static DemolitionSmokeEffect Spawn(Vector3 pos)
        {
            DemolitionSmokeEffect instance = new DemolitionSmokeEffect();
            instance.SourcePos = pos;
            instance.Init();
            return instance;
        }

        public void AddParticle(Vector3 pos)
        {
            float rot = MathUtil.RandomFloat() * MathHelper.TwoPi;
            Vector3 vel = pos - SourcePos;
            vel.Y = 0;
            // The vertical part is zeroed before normalizing, so the drift is horizontal only, and
            // a particle directly above or at the source gets zero velocity. Example: an offset of
            // (3,5,4) becomes (3,0,4), which normalizes to (0.6,0,0.8) and scales to (0.3,0,0.4).
            vel = MathUtil.SafeNormalize(vel, Vector3.Zero) * InitialVel;
            Particles.Add(Particle.Create(Session.Instance.Time, pos, vel, rot, 0f));
        }

        public override void Update(TimeSpan dt)
        {
            TimeSpan time = Session.Instance.Time;
            TimeSpan particleLifeTime = TimeSpan.FromSeconds(ParticleLifeTime);

            for (int i = 0; i < Particles.Count; i++)
            {
                if (time - Particles[i].CreationTime >= particleLifeTime)
                {
                    // Decrementing i makes the loop check the element that has just shifted into
                    // this slot.
                    Particles.RemoveAt(i);
                    i--;
                    continue;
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

            int sfxId = renderer.BeginEffect(Id);

            for (int i = 0; i < Particles.Count; i++)
            {
                float lifetime = (float)(time - Particles[i].CreationTime).TotalSeconds;
                // The radius grows with the square root of age and alpha falls linearly. At 0.5 s
                // of the 2 s life, the radius is sqrt(0.25)*2 = 1 and alpha is (1-0.25)*0.5 =
                // 0.375.
                float rad = (float)Math.Sqrt(lifetime / ParticleLifeTime) * ParticleRadius;
                float alpha = (1.0f - lifetime / ParticleLifeTime) * ParticleAlpha;

                renderer.AddParticle(sfxId, Particles[i].Pos, rad, alpha, Particles[i].Rot, camera);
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

        public override SpecialEffectPriority GetPriority()
        {
            return SpecialEffectPriority.High;
        }
    }
}
