using System;
using System.Text;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// A tile object whose extent comes from a bounding box: characters, props and buildings,
	/// effects and quest markers. The box decides which tiles (MinTile to MaxTile) the object is
	/// listed on in the terrain, and moving the box while the object is in the terrain moves it to
	/// the new lookup squares.
	/// </summary>
	public abstract class MultiTileObject : TileObject
	{
		protected BoundingBox _boundingBox;

		public TerrainCoord MinTile;
		public TerrainCoord MaxTile;

		/// <summary>
		/// A tile set explicitly (a prop placed on a tile) is kept; otherwise the tile is the one
		/// under the object's position, so it follows a moving character.
		/// </summary>
		public override TerrainCoord Tile
		{
			get
			{
				if (_tile != TerrainCoord.Invalid)
					return _tile;
				return Terrain.Instance.GetTileCoordForPos(Position);
			}
			set { _tile = value; }
		}

		public override TerrainCoord GetMinTile()
		{
			return MinTile;
		}

		public override TerrainCoord GetMaxTile()
		{
			return MaxTile;
		}

		public override BoundingBox GetBoundingBox()
		{
			return _boundingBox;
		}

		public override Vector3 Position
		{
			get { return (_boundingBox.Min + _boundingBox.Max) * 0.5f; }
		}

		/// <summary>
		/// Sets the box and the tiles it covers (clamped to the terrain). While the object is in
		/// the terrain and its tiles change, it is taken out of the old lookup squares and put into
		/// the new ones.
		/// </summary>
		public void SetBoundingBox(BoundingBox box)
		{
			_boundingBox = box;

			Terrain terrain = Terrain.Instance;
			TerrainCoord minTile = terrain.GetTileCoordForPos(box.Min);
			TerrainCoord maxTile = terrain.GetTileCoordForPos(box.Max);
			terrain.ClampMinMaxTileWithinBounds(ref minTile, ref maxTile);

			if (minTile == MinTile && maxTile == MaxTile)
				return;

			if (InTerrain)
			{
				// The path finder and the threaded queries read the lookup squares under the
				// terrain's lock.
				lock (terrain)
				{
					terrain.RemoveMultiTileObject(MinTile, MaxTile, this);
					MinTile = minTile;
					MaxTile = maxTile;
					terrain.AddMultiTileObject(MinTile, MaxTile, this);
				}
			}
			else
			{
				MinTile = minTile;
				MaxTile = maxTile;
			}
		}

		public void AddToTerrain()
		{
			if (InTerrain)
				return;

			lock (Terrain.Instance)
			{
				Terrain.Instance.AddMultiTileObject(MinTile, MaxTile, this);
			}
			InTerrain = true;
		}

		public void RemoveFromTerrain()
		{
			if (!InTerrain)
				return;

			lock (Terrain.Instance)
			{
				Terrain.Instance.RemoveMultiTileObject(MinTile, MaxTile, this);
			}
			InTerrain = false;
		}

		/// <summary>
		/// Asked by the BuildingManager whether the object should be deleted this frame.
		/// </summary>
		public virtual bool PropWantDelete()
		{
			return false;
		}

		/// <summary>
		/// Second line under the display name (owner, infection...); empty by default.
		/// </summary>
		public virtual void BuildSubDisplayName(StringBuilder sb)
		{
		}

		public virtual Color GetSubDisplayCol()
		{
			return Color.White;
		}

		public virtual EquipmentContainer GetInventory()
		{
			return null;
		}

		public virtual bool IsVisibleInFogOfWar()
		{
			if (!FogOfWar.DebugFogOfWarEnabled)
				return true;

			return Terrain.Instance.FogOfWar.IsAnyTileInRectVisible(MinTile, MaxTile);
		}

		/// <summary>
		/// The box is kept so that an object which sets it only when spawned (a bullet trail)
		/// covers the same tiles again after loading.
		/// </summary>
		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);

			BoundingBox box = _boundingBox;
			reflector.Add(ref box);
			if (reflector.IsDeserialising)
				SetBoundingBox(box);
		}

		public virtual Vector3 GetCentreTop()
		{
			return new Vector3((_boundingBox.Min.X + _boundingBox.Max.X) * 0.5f, _boundingBox.Max.Y, (_boundingBox.Min.Z + _boundingBox.Max.Z) * 0.5f);
		}
	}
}
