using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace ZombieApocalypse
{
	/// <summary>
	/// A firearm: a magazine of CurrentAmmo rounds of one AmmoType, filled by a reload from the
	/// carrier's ammo and spent one round per shot. The plain shot (used by the pistol and the
	/// sniper rifle) traces one bullet; the other guns override OnFired and use the helpers here.
	/// </summary>
	public abstract class Gun : Weapon
	{
		/// <summary>
		/// The widest aim error, in radians, of a shot fired at zero accuracy.
		/// </summary>
		private static float MaxInaccuracyAngle = MathHelper.ToRadians(10.0f);

		/// <summary>
		/// Full firearms skill brings the aim time down to this fraction of the gun's maximum.
		/// </summary>
		private static float MinAimTimeFraction = 0.25f;

		private static float DefaultMaxAimTime = 2.0f;
		private static float DefaultAimPenaltyWhenMoving = 0.5f;
		private static float DefaultBulletHitForceAmount = 400.0f;

		/// <summary>
		/// How far a shot is heard by the AI.
		/// </summary>
		private static float ShotSoundRadius = 16.0f;

		/// <summary>
		/// Bullets hit character, building and fence meshes, also characters inside buildings;
		/// they pass the shooter's friends and fence wire.
		/// </summary>
		private static int BulletRayCastFlags = (int)(RayCastFlags.CharacterMeshes | RayCastFlags.BuildingMeshes | RayCastFlags.FenceMeshes |
			RayCastFlags.IncludeCharactersInBuildings | RayCastFlags.IgnoreFriendlyCharacters);

		/// <summary>
		/// Rounds in the magazine.
		/// </summary>
		public int CurrentAmmo;

		public abstract AmmoType GetAmmoType();
		public abstract int GetMaxAmmo();
		/// <summary>
		/// Muzzle position in the character's bind pose (model space), held in the right hand.
		/// </summary>
		public abstract Vector3 GetBasePoseMuzzlePos();
		public abstract SoundEffect GetFireSound();
		/// <summary>
		/// Damage of one bullet, before the shooter's firearms modifier.
		/// </summary>
		public abstract float GetDamage();
		/// <summary>
		/// Accuracy lost by the shooter on each shot.
		/// </summary>
		public abstract float GetRecoil();

		public virtual float GetBulletHitForceAmount()
		{
			return DefaultBulletHitForceAmount;
		}

		/// <summary>
		/// Seconds of steady aim an unskilled shooter needs for full accuracy.
		/// </summary>
		public virtual float GetMaxAimTime()
		{
			return DefaultMaxAimTime;
		}

		/// <summary>
		/// Seconds of steady aim a fully skilled shooter needs.
		/// </summary>
		public float GetMinAimTime()
		{
			return GetMaxAimTime() * MinAimTimeFraction;
		}

		/// <summary>
		/// Accuracy lost per second of moving with the gun raised.
		/// </summary>
		public virtual float GetAimPenaltyWhenMoving()
		{
			return DefaultAimPenaltyWhenMoving;
		}

		public float GetMaxInaccuracyAngle()
		{
			return MaxInaccuracyAngle;
		}

		public override bool CanBeReloaded(Character character)
		{
			return CurrentAmmo < GetMaxAmmo() && character.Inventory.GetAmmoOfType(GetAmmoType()) != null;
		}

		/// <summary>
		/// Loose rounds are counted by the ammo items; the rounds in the magazine only when asked.
		/// </summary>
		public override int GetAmmoCountOfType(AmmoType ammoType, bool includeAmmoInGuns)
		{
			if (includeAmmoInGuns && GetAmmoType() == ammoType)
				return CurrentAmmo;
			return 0;
		}

		/// <summary>
		/// Puts the rounds taken from the carrier into the magazine, never beyond its size.
		/// </summary>
		public void OnReload(int ammo)
		{
			CurrentAmmo = Math.Min(CurrentAmmo + ammo, GetMaxAmmo());
		}

		/// <summary>
		/// One shot at the target (or straight ahead without one). An empty magazine does nothing.
		/// The aim error grows as the shooter's accuracy falls; an assassination is always
		/// perfectly aimed.
		/// </summary>
		public virtual void OnFired(Character character, Target target, bool burst, bool assassinate, bool secret)
		{
			if (CurrentAmmo == 0)
				return;

			float accuracy = assassinate ? 1.0f : character.GetAccuracy();
			float range = this.GetRangeIncludingEffects(character);
			float damage = this.GetDamage() * character.GetFirearmsDamageModifier();

			CurrentAmmo--;

			InjuryLocation bodyLocation;
			Vector3 targetAimPos = character.GetTargetAimPos(target, false, out bodyLocation);

			Vector3 muzzlePos, rayStartPos;
			GetMuzzlePosAndRayStartPos(character, ref targetAimPos, out rayStartPos, out muzzlePos);

			Vector3 dir = MathUtil.SafeNormalize(targetAimPos - rayStartPos, character.Forward);
			dir = GetFireDir(character, dir, GetMaxInaccuracyAngle() * (1.0f - accuracy));

			MuzzleFlashEffect.Spawn(muzzlePos);
			FireBullet(character, rayStartPos, muzzlePos, dir, range, damage, this.GetBulletHitForceAmount(), Character.BulletHitRadius, target, assassinate, secret, bodyLocation);
			Session.Instance.SoundManager.PlaySound3D(GetFireSound(), rayStartPos);
			character.ApplyAimingPenalty(GetRecoil());
		}

		/// <summary>
		/// Where a point given in the character's bind pose is now: through the right-hand equip
		/// bone, the bone the held item is skinned to.
		/// </summary>
		public static Vector3 GetWorldMuzzlePos(Character character, Vector3 basePoseMuzzlePos)
		{
			Matrix inverseBindPose = AnimationManager.Instance.SkinningData.InverseAbsoluteBindPose[(int)Bone.equip_R];
			Matrix boneWorld = character.GetBoneTransform(Bone.equip_R);
			return Vector3.Transform(basePoseMuzzlePos, inverseBindPose * boneWorld);
		}

		/// <summary>
		/// The muzzle in the world, and where the bullet's ray starts: level with the muzzle but
		/// over the shooter's own centre, so a muzzle poking through a wall or past a close target
		/// does not start the ray on the far side. A target point closer than the muzzle is moved
		/// out along the aim so the shot still goes forward.
		/// </summary>
		public void GetMuzzlePosAndRayStartPos(Character character, ref Vector3 targetPos, out Vector3 rayStartPos, out Vector3 muzzlePos)
		{
			muzzlePos = GetWorldMuzzlePos(character, GetBasePoseMuzzlePos());

			Vector3 centre = character.GetBoundingBoxCentre();
			rayStartPos = new Vector3(centre.X, muzzlePos.Y, centre.Z);

			Vector3 toTarget = targetPos - rayStartPos;
			Vector3 toMuzzle = muzzlePos - rayStartPos;
			float muzzleDist = toMuzzle.Length();
			if (toTarget.LengthSquared() < muzzleDist * muzzleDist)
			{
				Vector3 aim = MathUtil.SafeNormalize(toTarget, character.Forward);
				targetPos = rayStartPos + aim * muzzleDist;
			}
		}

		/// <summary>
		/// Turns dir by a random angle of up to maxSpreadAngle, in a random direction around it.
		/// </summary>
		public Vector3 GetFireDir(Character character, Vector3 dir, float maxSpreadAngle)
		{
			float perpAngle = MathUtil.RandomFloat() * MathHelper.TwoPi;
			float spreadAngle = MathUtil.RandomFloat() * maxSpreadAngle;
			return GetFireDir(character, dir, perpAngle, spreadAngle);
		}

		/// <summary>
		/// Turns dir by spreadAngle away from itself; perpAngle says which way round dir the turn
		/// goes (0 is to the right, a quarter turn is up).
		/// </summary>
		public Vector3 GetFireDir(Character character, Vector3 dir, float perpAngle, float spreadAngle)
		{
			if (spreadAngle == 0.0f)
				return dir;

			Vector3 right = Vector3.Cross(dir, Vector3.Up);
			// Straight up or down there is no right; the character's facing gives one instead.
			if (right.LengthSquared() < 0.0001f)
				right = Vector3.Cross(dir, character.Forward);
			right = MathUtil.SafeNormalize(right, Vector3.UnitX);
			Vector3 up = Vector3.Cross(right, dir);

			Vector3 axis = right * (float)Math.Cos(perpAngle) + up * (float)Math.Sin(perpAngle);
			return Vector3.Normalize(Vector3.Transform(dir, Matrix.CreateFromAxisAngle(axis, spreadAngle)));
		}

		/// <summary>
		/// Traces one bullet from rayStartPos along dir up to range. A character hit takes the
		/// damage and is pushed by hitForce; the practice sign and the range targets are told of
		/// the hit; anything else just shows the impact. The tracer is drawn from the muzzle to the
		/// impact, and unless the shot is secret, the AI hears it.
		/// </summary>
		public void FireBullet(Character character, Vector3 rayStartPos, Vector3 muzzlePos, Vector3 dir, float range, float damage, float hitForce, float hitRadius, Target target, bool assassinate, bool secret, InjuryLocation targetBodyLocation)
		{
			TileObject targetObject = target != null ? target.Object : null;

			Ray ray = new Ray(rayStartPos, dir);
			RaycastResult result = Terrain.Instance.RayCast(ray, range, BulletRayCastFlags, character.InsideBuilding, character, targetObject);
			Vector3 hitPos = result.HitObject != null ? result.GetHitPosition() : rayStartPos + dir * range;

			Vector3 normal = -dir;
			Bone bone = Bone.spine2;
			Vector3 hitPosInBoneSpace = Vector3.Zero;
			TileObject hitObject = result.HitObject as TileObject;
			if (hitObject != null)
				hitObject.Raycast(ray, BulletRayCastFlags, ref normal, ref bone, ref hitPosInBoneSpace, character, targetObject);

			BulletHitEffect hitEffect = BulletHitEffect.None;
			Character hitCharacter = hitObject as Character;
			if (hitCharacter != null)
			{
				bool absorbedByVest;
				hitCharacter.OnBulletHit(character, targetObject, damage, hitRadius, hitPos, dir * hitForce, bone, hitPosInBoneSpace, assassinate, secret, targetBodyLocation, out absorbedByVest);
				hitEffect = absorbedByVest ? BulletHitEffect.Ricochet : BulletHitEffect.Blood;
			}
			else if (hitObject is RoadSignSpeedLimit)
			{
				((RoadSignSpeedLimit)hitObject).OnBulletHit(character, dir);
				hitEffect = BulletHitEffect.Ricochet;
			}
			else if (hitObject is ShootingTarget)
			{
				((ShootingTarget)hitObject).OnBulletHit(character);
				hitEffect = BulletHitEffect.Smoke;
			}
			else if (result.HitObject != null)
			{
				hitEffect = BulletHitEffect.Smoke;
			}

			BulletEffect.Spawn(muzzlePos, hitPos, normal, hitEffect);

			if (!secret)
				Session.Instance.AISoundManager.AddSound(new AISound(AISoundType.Attack, rayStartPos, ShotSoundRadius, character, targetObject));
		}

		/// <summary>
		/// The magazine count follows the item's base state in saves.
		/// </summary>
		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);
			reflector.Add(ref CurrentAmmo);
		}
	}
}
