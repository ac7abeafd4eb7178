using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// A thrown Molotov cocktail: the bottle flies in an arc from the hand to the target point,
	/// trailing flame from its rag, and bursts where it lands or where it strikes something on the
	/// way. The burst sets fire to everything within BurnRadius and leaves a burning puddle. The
	/// effect lasts until the trail has died away.
	/// </summary>
	public class MolotovCocktailProjectile : FireEffect
	{
		/// <summary>
		/// Horizontal speed of the bottle, units per second.
		/// </summary>
		private static float Speed = 10.0f;
		/// <summary>
		/// Height of the arc as a fraction of the throw's length.
		/// </summary>
		private static float ArcHeightPerDist = 0.25f;
		private static float SpinSpeed = 12.0f;

		private static float Damage = 1.5f;
		private static float BurnRadius = 1.5f;
		private static float PuddleRadius = 1.0f;
		private static TimeSpan PuddleBurnTime = TimeSpan.FromSeconds(10);
		private static float AISoundRadius = 12.0f;

		/// <summary>
		/// The flight is stopped by characters, buildings and fences (not by fence wire).
		/// </summary>
		private static int FlightRayCastFlags = (int)(RayCastFlags.CharacterMeshes | RayCastFlags.BuildingMeshes | RayCastFlags.FenceMeshes |
			RayCastFlags.IncludeCharactersInBuildings | RayCastFlags.IgnoreFriendlyCharacters | RayCastFlags.IsProjectile);

		private Character _thrower;
		private TileObject _target;
		private Vector3 _startPos;
		private Vector3 _endPos;
		private Vector3 _pos;
		private float _flightTime;
		private float _flightFraction;
		private bool _landed;

		public MolotovCocktailProjectile()
		{
		}

		/// <summary>
		/// A target point beyond range is brought in to range along the throw.
		/// </summary>
		public static MolotovCocktailProjectile Spawn(Character thrower, TileObject target, Vector3 muzzlePos, Vector3 targetPos, float range)
		{
			Vector2 flat = MathUtil.ToXZ(targetPos - muzzlePos);
			float dist = flat.Length();
			if (dist > range)
			{
				Vector2 end = MathUtil.ToXZ(muzzlePos) + flat * (range / dist);
				targetPos = new Vector3(end.X, Terrain.Instance.GetTileHeightAtPos(end.X, end.Y), end.Y);
				dist = range;
			}

			MolotovCocktailProjectile p = new MolotovCocktailProjectile();
			p._thrower = thrower;
			p._target = target;
			p._startPos = muzzlePos;
			p._endPos = targetPos;
			p._pos = muzzlePos;
			p._flightTime = Math.Max(dist / Speed, 0.1f);
			p.SourcePos = muzzlePos;
			p.SetBoundingBox(new BoundingBox(muzzlePos, muzzlePos));
			p.Init();
			return p;
		}

		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.MolotovCocktailProjectile;
		}

		private Vector3 GetFlightPos(float fraction)
		{
			Vector3 pos = Vector3.Lerp(_startPos, _endPos, fraction);
			float arcHeight = ArcHeightPerDist * MathUtil.ToXZ(_endPos - _startPos).Length();
			pos.Y += arcHeight * 4.0f * fraction * (1.0f - fraction);
			return pos;
		}

		public override void Update(TimeSpan dt)
		{
			if (!_landed)
			{
				_flightFraction = Math.Min(1.0f, _flightFraction + (float)dt.TotalSeconds / _flightTime);
				Vector3 nextPos = GetFlightPos(_flightFraction);

				Vector3 step = nextPos - _pos;
				float stepLength = step.Length();
				if (stepLength > 0.0001f)
				{
					Ray ray = new Ray(_pos, step / stepLength);
					RaycastResult result = Terrain.Instance.RayCast(ray, stepLength, FlightRayCastFlags, _thrower != null ? _thrower.InsideBuilding : null, _thrower, _target);
					if (result.HitObject != null)
					{
						nextPos = result.GetHitPosition();
						_flightFraction = 1.0f;
					}
				}

				_pos = nextPos;
				SourcePos = _pos;
				AddFireParticle(Session.Instance.Time, _pos);

				if (_flightFraction >= 1.0f)
					Burst();
			}

			base.Update(dt);
		}

		/// <summary>
		/// Sets fire to what is in reach, leaves a burning puddle on the ground below and lets the
		/// AI hear it.
		/// </summary>
		private void Burst()
		{
			_landed = true;

			Vector3 groundPos = _pos;
			groundPos.Y = Terrain.Instance.GetTileHeightAtPos(_pos.X, _pos.Z);

			List<TileObject> objs = new List<TileObject>();
			Terrain.Instance.GetObjectsInSphere(new BoundingSphere(groundPos, BurnRadius), objs);
			foreach (TileObject obj in objs)
			{
				if (obj == this)
					continue;
				obj.OnBurned(_thrower, _target, groundPos, Damage, BurnRadius);
			}

			FlammableLiquidPuddle.Spawn(groundPos, PuddleBurnTime, PuddleRadius);

			if (_thrower != null)
				Session.Instance.AISoundManager.AddSound(new AISound(AISoundType.Attack, groundPos, AISoundRadius, _thrower, _target));
		}

		public override bool IsFinished()
		{
			return _landed && Particles.Count == 0;
		}

		/// <summary>
		/// The bottle itself, spinning end over end, while it flies.
		/// </summary>
		public override void Draw(ref DrawParams drawParams)
		{
			if (_landed)
				return;

			Vector3 throwDir = _endPos - _startPos;
			throwDir.Y = 0;
			Vector3 dir = MathUtil.SafeNormalize(throwDir, Vector3.Forward);
			Matrix world = BasicModelObject.FBXToModelSpaceTransform
				* Matrix.CreateRotationX(_flightFraction * _flightTime * SpinSpeed)
				* Matrix.CreateWorld(_pos, dir, Vector3.Up);
			Equipment.MolotovCocktailModel.Draw(ref drawParams, ref world, null);
		}

		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);

			reflector.Add<Character>(ref _thrower);
			reflector.Add<TileObject>(ref _target);
			reflector.Add(ref _startPos);
			reflector.Add(ref _endPos);
			reflector.Add(ref _pos);
			reflector.Add(ref _flightTime);
			reflector.Add(ref _flightFraction);
			reflector.Add(ref _landed);
		}
	}
}
