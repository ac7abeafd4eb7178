using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// One wound on a character: where it is, how bad, whether it is infected, burning or
	/// bandaged. A value type kept in Character.Injuries; the Apply* methods return a changed copy
	/// which the caller stores back.
	/// </summary>
	public struct Injury : IReflectable
	{
		/// <summary>
		/// Size of the blood or bandage decal in world units.
		/// </summary>
		static float DecalSize = 0.2f;

		public InjuryType Type;
		public InjuryLocation Location;
		public Bone Bone;
		public Vector3 PosInBoneSpace;
		/// <summary>
		/// Maps character model space into the decal's unit box.
		/// </summary>
		public Matrix InvDecalTransform;
		public int DecalTexIndex;
		public float DamageAmount;
		public InfectionType InfectionType;
		public TimeSpan InjuryTime;
		/// <summary>
		/// When a bandaged injury has healed and is removed (if it carries no infection).
		/// </summary>
		public TimeSpan BandagedHealTime;
		public bool Bandaged;
		/// <summary>
		/// Medicine skill of whoever bandaged it, -1 while unbandaged.
		/// </summary>
		public int BandagedSkillLevel;
		public bool Burning;
		/// <summary>
		/// Already counted towards knocking the character over.
		/// </summary>
		public bool Ragdolled;

		public Injury(Character c, InjuryType type, Bone bone, Vector3 posInBoneSpace, float damage, InfectionType infection)
		{
			this.Type = type;
			this.Location = GetInjuryLocationFromBone(bone);
			this.Bone = bone;
			this.PosInBoneSpace = posInBoneSpace;
			this.DamageAmount = damage;
			this.InfectionType = infection;
			this.InjuryTime = Session.Instance.Time;
			this.BandagedHealTime = TimeSpan.Zero;
			this.Bandaged = false;
			this.BandagedSkillLevel = -1;
			this.Burning = type == InjuryType.Fire;
			this.Ragdolled = false;
			this.DecalTexIndex = MathUtil.Rand.Next(Character.ModelManager.BloodDecalTexture.Length);

			// The decal sits at the hit point, in the character's model space.
			Vector3 worldPos = Vector3.Transform(posInBoneSpace, c.GetBoneTransform(bone));
			Vector3 modelPos = Vector3.Transform(worldPos, Matrix.Invert(c.World));
			Matrix decal = Matrix.CreateScale(DecalSize) * Matrix.CreateTranslation(modelPos);
			this.InvDecalTransform = Matrix.Invert(decal);
		}

		public static InjuryLocation GetInjuryLocationFromBone(Bone bone)
		{
			switch (bone)
			{
				case Bone.neck:
				case Bone.head:
				case Bone.eye_L:
				case Bone.eye_R:
				case Bone.mouth:
					return InjuryLocation.Head;

				case Bone.shoulder_L:
				case Bone.elbow_L:
				case Bone.hand_L:
				case Bone.equip_L:
					return InjuryLocation.LeftArm;

				case Bone.shoulder_R:
				case Bone.elbow_R:
				case Bone.hand_R:
				case Bone.equip_R:
					return InjuryLocation.RightArm;

				case Bone.upperleg_L:
				case Bone.knee_L:
				case Bone.ankle_L:
				case Bone.foot_L:
					return InjuryLocation.LeftLeg;

				case Bone.upperleg_R:
				case Bone.knee_R:
				case Bone.ankle_R:
				case Bone.foot_R:
					return InjuryLocation.RightLeg;
			}

			// Fingers belong to their arm.
			if (bone >= Bone.finger_2_1_L && bone <= Bone.finger_5_3_L)
				return InjuryLocation.LeftArm;
			if (bone >= Bone.finger_2_1_R && bone <= Bone.finger_5_3_R)
				return InjuryLocation.RightArm;

			return InjuryLocation.Torso;
		}

		public void Reflect(Reflector reflector)
		{
			reflector.Add(ref this.Type);
			reflector.Add(ref this.Location);
			reflector.Add(ref this.Bone);
			reflector.Add(ref this.PosInBoneSpace);
			reflector.Add(ref this.InvDecalTransform);
			reflector.Add(ref this.DecalTexIndex);
			reflector.Add(ref this.DamageAmount);
			reflector.Add(ref this.InfectionType);
			reflector.Add(ref this.InjuryTime);
			reflector.Add(ref this.BandagedHealTime);
			reflector.Add(ref this.Bandaged);
			reflector.Add(ref this.BandagedSkillLevel);
			reflector.Add(ref this.Burning);
			reflector.Add(ref this.Ragdolled);
		}

		public bool IsLegs()
		{
			return this.Location == InjuryLocation.LeftLeg || this.Location == InjuryLocation.RightLeg;
		}

		/// <summary>
		/// Infection progression per second: an untreated infection kills in about five in-game days
		/// for Green down to one day for Black.
		/// </summary>
		public float GetInfectionProgressionRate()
		{
			float days;
			switch (this.InfectionType)
			{
				case InfectionType.Green: days = 5.0f; break;
				case InfectionType.Blue: days = 3.0f; break;
				case InfectionType.Red: days = 2.0f; break;
				case InfectionType.Black: days = 1.0f; break;
				case InfectionType.Invisible: days = 5.0f; break;
				default: return 0.0f;
			}
			return 1.0f / (days * Sun.DayLengthSecs);
		}

		/// <summary>
		/// The antigen for this strain clears the infection.
		/// </summary>
		public Injury ApplyAntigen(InfectionType type)
		{
			Injury injury = this;
			if (injury.InfectionType == type)
				injury.InfectionType = InfectionType.None;
			return injury;
		}

		/// <summary>
		/// Stops the bleeding. A better medic heals it sooner: one in-game day at skill 0, a quarter
		/// of a day at skill 5.
		/// </summary>
		public Injury ApplyBandage(int skillLevel)
		{
			Injury injury = this;
			injury.Bandaged = true;
			injury.BandagedSkillLevel = skillLevel;
			injury.Burning = false;
			// The decal index now picks from the bandage textures.
			injury.DecalTexIndex = MathUtil.Rand.Next(Character.ModelManager.BandageDecalTexture.Length);
			injury.BandagedHealTime = Session.Instance.Time + TimeSpan.FromSeconds(Sun.DayLengthSecs * (1.0f - 0.15f * skillLevel));
			return injury;
		}

		public Injury ApplyRagdoll()
		{
			Injury injury = this;
			injury.Ragdolled = true;
			return injury;
		}

		/// <summary>
		/// The fire on this wound has gone out.
		/// </summary>
		public Injury Burnout()
		{
			Injury injury = this;
			injury.Burning = false;
			return injury;
		}
	}
}
