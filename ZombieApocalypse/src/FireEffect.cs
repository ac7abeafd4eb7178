using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Flames with rising smoke. Its owner (a burning character or crop, a lit Molotov, a puddle)
	/// adds a flame particle wherever something burns; each particle is drawn as a flame for its
	/// first FlameParticleLifetime seconds and as smoke until SmokeParticleLifetime. The effect
	/// finishes once no particle is left, so an owner that stops adding particles can simply let
	/// it go.
	/// </summary>
	public class FireEffect : ParticleEffect
	{
		public static float FlameParticleLifetime = 0.5f;
		public static float FlameParticleRadius = 0.2f;
		public static float FlameParticleAlpha = 1.0f;
		public static float SmokeParticleLifetime = 2.0f;
		public static float SmokeParticleRadius = 0.5f;
		public static float SmokeParticleAlpha = 0.25f;

		/// <summary>
		/// Flames and smoke drift upwards and spin slowly.
		/// </summary>
		private static float RiseSpeed = 1.0f;
		private static float Lift = 0.5f;
		private static float Damping = 0.98f;
		private static float RotDamping = 0.95f;
		private static float MaxRotVel = 1.0f;

		/// <summary>
		/// The flame texture is a strip of this many frames side by side.
		/// </summary>
		private static int FlameFrames = 8;

		public FireEffect()
		{
		}

		public static FireEffect Spawn(Vector3 pos)
		{
			FireEffect effect = new FireEffect();
			effect.SourcePos = pos;
			effect.SetBoundingBox(new BoundingBox(pos, pos));
			effect.Init();
			return effect;
		}

		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.FireEffect;
		}

		public void SetSourcePos(Vector3 pos)
		{
			SourcePos = pos;
		}

		public void AddFireParticle(TimeSpan time, Vector3 pos)
		{
			Vector3 vel = new Vector3(0, RiseSpeed, 0) + MathUtil.RandomVec3() * 0.25f;
			float rot = MathUtil.RandomFloat() * MathHelper.TwoPi;
			float rotVel = (MathUtil.RandomFloat() * 2.0f - 1.0f) * MaxRotVel;
			Particles.Add(Particle.Create(time, pos, vel, rot, rotVel));
		}

		/// <summary>
		/// Drops the particles that have outlived both their flame and their smoke, then moves the
		/// rest. Particles are added in time order, so the oldest are at the front.
		/// </summary>
		public override void Update(TimeSpan dt)
		{
			TimeSpan time = Session.Instance.Time;
			TimeSpan lifetime = TimeSpan.FromSeconds(Math.Max(FlameParticleLifetime, SmokeParticleLifetime));
			while (Particles.Count > 0 && time - Particles[0].CreationTime >= lifetime)
				Particles.RemoveAt(0);

			UpdateParticles(dt, Lift, Damping, RotDamping, Math.Max(FlameParticleRadius, SmokeParticleRadius));
		}

		public override bool IsFinished()
		{
			return Particles.Count == 0;
		}

		public override void Gather(SpecialEffectRenderer renderer, Camera camera)
		{
			GatherFire(renderer, camera, FlameParticleLifetime, FlameParticleRadius, FlameParticleAlpha);
			GatherSmoke(renderer, camera, SmokeParticleLifetime, SmokeParticleRadius, SmokeParticleAlpha);
		}

		/// <summary>
		/// Flames younger than lifetime, under this effect's id: each steps through the frames of
		/// the flame strip over its life and fades out.
		/// </summary>
		public void GatherFire(SpecialEffectRenderer renderer, Camera camera, float lifetime, float radius, float alpha)
		{
			if (lifetime <= 0)
				return;

			TimeSpan time = Session.Instance.Time;
			int buffer = renderer.BeginEffect(Id);
			float frameWidth = 1.0f / FlameFrames;
			for (int i = 0; i < Particles.Count; i++)
			{
				float age = (float)(time - Particles[i].CreationTime).TotalSeconds;
				if (age >= lifetime)
					continue;

				float t = age / lifetime;
				int frame = Math.Min(FlameFrames - 1, (int)(t * FlameFrames));
				Vector2 uv0 = new Vector2(frame * frameWidth, 0);
				Vector2 uv1 = new Vector2((frame + 1) * frameWidth, 1);
				renderer.AddParticle(buffer, Particles[i].Pos, radius, (1.0f - t) * alpha, Particles[i].Rot, camera, uv0, uv1);
			}
		}

		/// <summary>
		/// Smoke of the particles younger than lifetime, under the negated id so it is drawn with
		/// the smoke texture: it grows as it rises and thins out.
		/// </summary>
		public void GatherSmoke(SpecialEffectRenderer renderer, Camera camera, float lifetime, float radius, float alpha)
		{
			if (lifetime <= 0)
				return;

			TimeSpan time = Session.Instance.Time;
			int buffer = renderer.BeginEffect(-Id);
			for (int i = 0; i < Particles.Count; i++)
			{
				float age = (float)(time - Particles[i].CreationTime).TotalSeconds;
				if (age >= lifetime)
					continue;

				float t = age / lifetime;
				renderer.AddParticle(buffer, Particles[i].Pos, (float)Math.Sqrt(t) * radius, (1.0f - t) * alpha, Particles[i].Rot, camera);
			}
		}

		/// <summary>
		/// Smoke first, then the flames over it.
		/// </summary>
		public override void DrawTransparentStuff(ref DrawParams drawParams)
		{
			drawParams.SfxRenderer.DrawEffect(ref drawParams, -Id, SFXTex.Smoke, MyStateObjects.NonPremultipliedNoAlpha, true);
			base.DrawTransparentStuff(ref drawParams);
		}

		public override SFXTex Tex()
		{
			return SFXTex.Flame;
		}

		public override BlendState BlendState()
		{
			return MyStateObjects.AdditiveColState;
		}
	}
}
