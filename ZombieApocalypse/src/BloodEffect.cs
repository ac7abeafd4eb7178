/*
 * Short-lived blood spray: Spawn creates one burst of particles at a hit point, Update advances
 * them each frame, and Gather draws every particle as a lit, blood-textured streak until one
 * second of effect time has passed.
 */
using System;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Viewport = Microsoft.Xna.Framework.Graphics.Viewport;

namespace ZombieApocalypse
{
	public class BloodEffect : ParticleEffect
	{
		const float LifeTime = 1;

		public BloodEffect()
		{
		}

		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.BloodEffect;
		}

		public static BloodEffect Spawn(Vector3 pos, Vector3 normal)
		{
			BloodEffect blood = new BloodEffect();
			// The burst direction is the normal plus a hundredfold Up vector, so the spray leans
			// almost straight upward whatever way the surface faces.
			blood.CreateParticleBurst(pos, normal + Vector3.Up*100, 100, 2, 0, 16);
			blood.Init();
			return blood;
		}

		public override void Update(TimeSpan dt)
		{
			UpdateParticles(dt, -16, .95f, 0, .1f);
		}

		public override bool IsFinished()
		{
			return (Time.TotalSeconds >= LifeTime);
		}

		public override void Gather(SpecialEffectRenderer renderer, Camera camera)
		{
			int id = renderer.BeginEffect(Id);
			for (int i = 0; i < Particles.Count; ++i)
			{
				renderer.AddLine(id,
					Particles[i].Pos - Particles[i].Vel * .05f,
					Particles[i].Pos,
					0, 1, .05f, 1, camera);
			}
		}

		public override SFXTex Tex()
		{
			return SFXTex.Blood;
		}

		public override bool Lit()
		{
			return true;
		}
	}
}
