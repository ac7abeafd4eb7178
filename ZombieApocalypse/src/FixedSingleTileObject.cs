using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// A tile object that occupies exactly one tile and never moves: vegetation, crops, fences,
	/// markers and spawn points. Its box is the tile raised by GetHeight(); Init puts it on the
	/// terrain and Delete takes it off.
	/// </summary>
	public abstract class FixedSingleTileObject : TileObject
	{
		/// <summary>
		/// Height of the object above the tile, used for its bounding box.
		/// </summary>
		public virtual float GetHeight()
		{
			return 1.0f;
		}

		/// <summary>
		/// A placement preview (cheat menu, build cursor) only sets the tile; it is never put on
		/// the terrain.
		/// </summary>
		public void SetTileGhost(TerrainCoord tile)
		{
			_tile = tile;
		}

		public virtual bool IsBurningEnoughToDestroy()
		{
			return false;
		}

		public override BoundingBox GetBoundingBox()
		{
			BoundingBox box = Terrain.Instance.GetTileBoundingBox(_tile.X, _tile.Y);
			box.Max.Y = Math.Max(box.Max.Y, box.Min.Y + GetHeight());
			return box;
		}

		public override void Init()
		{
			base.Init();

			lock (Terrain.Instance)
			{
				Terrain.Instance.AddSingleTileObject(_tile.X, _tile.Y, this);
			}
			InTerrain = true;
		}

		public override void Delete()
		{
			if (InTerrain)
			{
				lock (Terrain.Instance)
				{
					Terrain.Instance.RemoveSingleTileObject(_tile.X, _tile.Y, this);
				}
				InTerrain = false;
			}

			base.Delete();
		}
	}
}
