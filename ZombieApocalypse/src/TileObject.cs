using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A game object that stands on the terrain: it covers a rectangle of tiles (GetMinTile to
	/// GetMaxTile), is listed in the terrain's lookup squares while InTerrain, and can be drawn,
	/// ray cast, damaged, repaired and captured. The hooks below do nothing by default; characters,
	/// props, plants and effects override the ones that apply to them.
	/// </summary>
	public abstract class TileObject : GameObject
	{
		/// <summary>
		/// The object's anchor tile. Fixed objects keep it here; objects that move derive it from
		/// their position (see MultiTileObject.Tile).
		/// </summary>
		protected TerrainCoord _tile = TerrainCoord.Invalid;

		/// <summary>
		/// True while the object is listed in the terrain's lookup squares.
		/// </summary>
		public bool InTerrain;

		/// <summary>
		/// Set while a building is a construction site; null once it is built.
		/// </summary>
		public UnderConstructionInfo _underConstructionInfo;

		/// <summary>
		/// Damage taken, from 0 (intact) up to GetMaxDamage().
		/// </summary>
		protected float _damage;

		/// <summary>
		/// Capture progress of a community other than the owner, from 0 to 1.
		/// </summary>
		protected float _captureFraction;

		public virtual TerrainCoord Tile
		{
			get { return _tile; }
			set { _tile = value; }
		}

		#region Extents

		public virtual TerrainCoord GetMinTile()
		{
			return Tile;
		}

		public virtual TerrainCoord GetMaxTile()
		{
			return Tile;
		}

		public TerrainCoord GetCentreTile()
		{
			TerrainCoord min = GetMinTile();
			TerrainCoord max = GetMaxTile();
			return new TerrainCoord((min.X + max.X) / 2, (min.Y + max.Y) / 2);
		}

		public virtual BoundingBox GetBoundingBox()
		{
			TerrainCoord min = GetMinTile();
			TerrainCoord max = GetMaxTile();
			BoundingBox minBox = Terrain.Instance.GetTileBoundingBox(min.X, min.Y);
			BoundingBox maxBox = Terrain.Instance.GetTileBoundingBox(max.X, max.Y);
			return BoundingBox.CreateMerged(minBox, maxBox);
		}

		public Vector3 GetBoundingBoxCentre()
		{
			BoundingBox box = GetBoundingBox();
			return (box.Min + box.Max) * 0.5f;
		}

		/// <summary>
		/// The tile of this object that is closest to the given tile (the tile clamped into the
		/// object's rectangle).
		/// </summary>
		public TerrainCoord GetNearestTileTo(TerrainCoord tile)
		{
			TerrainCoord min = GetMinTile();
			TerrainCoord max = GetMaxTile();
			return new TerrainCoord(Math.Min(Math.Max(tile.X, min.X), max.X), Math.Min(Math.Max(tile.Y, min.Y), max.Y));
		}

		/// <summary>
		/// Searches rings of growing size around the given tile, out to radius, for the passable
		/// tile nearest to it. When none is passable the given tile is returned.
		/// </summary>
		public TerrainCoord GetNearestPassableTileTo(TerrainCoord tile, int radius, Character requester = null, TileObject ignore = null)
		{
			Terrain terrain = Terrain.Instance;
			if (!terrain.IsImpassable(tile.X, tile.Y, 0, requester, ignore))
				return tile;

			for (int r = 1; r <= radius; r++)
			{
				TerrainCoord best = TerrainCoord.Invalid;
				int bestDistSq = int.MaxValue;
				for (int dx = -r; dx <= r; dx++)
				{
					for (int dy = -r; dy <= r; dy++)
					{
						// Only the ring at distance r; the inner tiles were tried before.
						if (Math.Abs(dx) != r && Math.Abs(dy) != r)
							continue;

						int x = tile.X + dx;
						int y = tile.Y + dy;
						if (terrain.IsImpassable(x, y, 0, requester, ignore))
							continue;

						int distSq = dx * dx + dy * dy;
						if (distSq < bestDistSq)
						{
							bestDistSq = distSq;
							best = new TerrainCoord(x, y);
						}
					}
				}

				if (bestDistSq != int.MaxValue)
					return best;
			}

			return tile;
		}

		#endregion

		#region Construction, damage and capture

		public UnderConstructionInfo GetUnderConstructionInfo()
		{
			return _underConstructionInfo;
		}

		public void SetUnderConstructionInfo(UnderConstructionInfo info)
		{
			_underConstructionInfo = info;
		}

		/// <summary>
		/// 0 when intact, 1 when at maximum damage. Objects that can't be damaged report 0.
		/// </summary>
		public float GetDamageFraction()
		{
			float maxDamage = GetMaxDamage();
			if (maxDamage <= 0)
				return 0;
			return MathHelper.Clamp(_damage / maxDamage, 0, 1);
		}

		public float GetCaptureFraction()
		{
			return _captureFraction;
		}

		/// <summary>
		/// Adds capture progress (a fraction of the whole capture cost). Returns true once the
		/// capture is complete; the progress then starts again from 0 for the next capture.
		/// </summary>
		public bool CaptureBuilding(float amount, Community community)
		{
			_captureFraction += amount;
			if (_captureFraction >= 1.0f)
			{
				_captureFraction = 0;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes damage, given as a fraction of the maximum damage. pos is where the repair was
		/// made, for objects that track where they were hit.
		/// </summary>
		public virtual void RepairDamage(float amount, Vector3 pos)
		{
			_damage = Math.Max(0, _damage - amount * GetMaxDamage());
		}

		public virtual ResourceType GetRepairResourceType()
		{
			return ResourceType.Invalid;
		}

		public virtual float GetRepairResourceNeeded()
		{
			return 0;
		}

		public virtual float GetMaxDamage()
		{
			return 0;
		}

		public virtual ResourceType GetCaptureResourceType()
		{
			return ResourceType.Invalid;
		}

		public virtual float GetCaptureResourceNeeded()
		{
			return 0;
		}

		#endregion

		#region Ownership and state

		public virtual int GetCommunityId()
		{
			Community community = GetCommunity();
			return community != null ? community.Id : 0;
		}

		public virtual Community GetCommunity()
		{
			return null;
		}

		public virtual bool Deleted
		{
			get { return false; }
		}

		public virtual bool IsDestroyed()
		{
			return false;
		}

		public virtual bool IsFlammable()
		{
			return false;
		}

		public virtual bool IsExplosionProof()
		{
			return true;
		}

		public virtual bool IsTargetable()
		{
			return false;
		}

		public virtual bool IsBurning()
		{
			return false;
		}

		public virtual bool CanEncloseAnArea()
		{
			return false;
		}

		/// <summary>
		/// Called by the BuildingManager for objects on its update list. Setting stillNeedUpdating
		/// keeps the object on the list for the next frame.
		/// </summary>
		public virtual void PropUpdate(TimeSpan dt, ref bool stillNeedUpdating)
		{
		}

		/// <summary>
		/// Returns how much the explosion affected this object (0 when it was out of reach).
		/// </summary>
		public virtual float OnExplosionImpact(Character source, TileObject intendedTarget, Vector3 centre, float damage, float damageRadius, bool fromFoundations)
		{
			return 0;
		}

		public virtual float OnBurned(Character source, TileObject intendedTarget, Vector3 centre, float damage, float damageRadius)
		{
			return 0;
		}

		public virtual void OnTerrainHeightChanged()
		{
		}

		#endregion

		#region Path finding and ray casts

		/// <summary>
		/// The terrain asks this with raw option bits; it hands them on to the typed overload, so
		/// an object can override either one.
		/// </summary>
		public virtual bool IsImpassable(Character requester, int options, TerrainCoord tile, CompressedTerrainCoord from)
		{
			return IsImpassable(requester, (RouteOption)options, tile, from);
		}

		public virtual bool IsImpassable(Character requester, RouteOption options, TerrainCoord tile, CompressedTerrainCoord from)
		{
			return false;
		}

		/// <summary>
		/// Returns the distance along the ray to the hit, or null for a miss. The int overload is
		/// the one callers use; it hands the flags on to the typed overload.
		/// </summary>
		public virtual float? Raycast(Ray ray, int flags, ref Vector3 normal, ref Bone bone, ref Vector3 hitPosInBoneSpace, Character source, TileObject target)
		{
			return Raycast(ray, (RaycastFlags)flags, ref normal, ref bone, ref hitPosInBoneSpace, source, target);
		}

		public virtual float? Raycast(Ray ray, RaycastFlags flags, ref Vector3 normal, ref Bone bone, ref Vector3 hitPosInBoneSpace, Character source, TileObject target)
		{
			return null;
		}

		/// <summary>
		/// Whether an eye at eyePos looking along eyeDir can see this object: true when its centre
		/// is within sight range.
		/// </summary>
		public virtual bool IsVisible(Vector3 eyePos, Vector3 eyeDir, float sightRange)
		{
			return Vector3.DistanceSquared(GetBoundingBoxCentre(), eyePos) <= sightRange * sightRange;
		}

		#endregion

		#region Position

		public virtual Vector3 Position
		{
			get { return Terrain.Instance.GetTileCentrePos(Tile); }
		}

		public virtual Vector2 PosXZ
		{
			get
			{
				Vector3 pos = Position;
				return new Vector2(pos.X, pos.Z);
			}
		}

		/// <summary>
		/// Colour of the object on the minimap; fully transparent leaves the terrain colour.
		/// </summary>
		public virtual Color MapColor
		{
			get { return Color.Transparent; }
		}

		/// <summary>
		/// Where the quest marker disc is placed: the top centre of the object.
		/// </summary>
		public virtual Vector3 GetQuestDestinationMarkerPos()
		{
			BoundingBox box = GetBoundingBox();
			return new Vector3((box.Min.X + box.Max.X) * 0.5f, box.Max.Y, (box.Min.Z + box.Max.Z) * 0.5f);
		}

		public virtual float GetQuestDestinationMarkerArrowOffset()
		{
			return 0;
		}

		#endregion

		#region Drawing

		public virtual void Draw(ref DrawParams drawParams)
		{
		}

		public virtual void DrawAsTransparent(ref DrawParams drawParams, Vector4 col)
		{
		}

		public virtual void DrawForShadowMap(GraphicsDevice graphicsDevice, Camera camera)
		{
		}

		public virtual bool HasTransparentStuff()
		{
			return false;
		}

		public virtual void DrawTransparentStuff(ref DrawParams drawParams)
		{
		}

		#endregion

		/// <summary>
		/// Saves the state kept here: the anchor tile, damage, capture progress and the
		/// construction site.
		/// </summary>
		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);

			reflector.Add(ref _tile);
			reflector.Add(ref _damage);
			reflector.Add(ref _captureFraction);

			bool underConstruction = _underConstructionInfo != null;
			reflector.Add(ref underConstruction);
			if (underConstruction)
			{
				if (reflector.IsDeserialising)
					_underConstructionInfo = new UnderConstructionInfo();
				_underConstructionInfo.Reflect(reflector, this);
			}
		}
	}
}
