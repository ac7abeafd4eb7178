using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// The tiles one map-revealing character can see, held as references in the terrain's
	/// FogOfWar. The character marks the cache Dirty when what it sees may have changed (it moved
	/// tile, entered a building, changed equipment); it then starts a recalculation, which runs
	/// on the update thread pool: every tile within sight range whose centre the ground doesn't
	/// hide from the character's eye (eye to eye, as Character.IsVisible tests) is visible.
	/// </summary>
	public class VisibleTilesCache
	{
		/// <summary>
		/// Set when the visible tiles need working out again; a new cache starts dirty.
		/// </summary>
		public volatile bool Dirty = true;

		/// <summary>
		/// True while a recalculation is queued or running.
		/// </summary>
		public volatile bool Recalculating;

		// the tiles this cache holds a FogOfWar reference on
		List<TerrainCoord> _visibleTiles = new List<TerrainCoord>();

		TerrainCoord _tile;
		int _sightRange;
		Terrain _terrain;

		/// <summary>
		/// Works out again which tiles are visible from tile, out to sightRange tiles, on the
		/// update thread pool. The new tiles get their references before the old ones lose theirs,
		/// so tiles seen both before and after stay visible throughout.
		/// </summary>
		public void StartThreadedReCalculate(TerrainCoord tile, int sightRange)
		{
			this._tile = tile;
			this._sightRange = sightRange;
			this._terrain = Terrain.Instance;
			this.Dirty = false;
			this.Recalculating = true;
			GameImpl.Instance.UpdateThreadPool.AddTask(this.ReCalculate);
		}

		void ReCalculate()
		{
			try
			{
				Terrain terrain = this._terrain;
				List<TerrainCoord> visibleTiles = new List<TerrainCoord>();
				CalcVisibleTiles(terrain, this._tile, this._sightRange, visibleTiles);

				FogOfWar fogOfWar = terrain.FogOfWar;
				for (int i = 0; i < visibleTiles.Count; ++i)
					fogOfWar.AddVisibleTileRef(visibleTiles[i].X, visibleTiles[i].Y);
				for (int i = 0; i < this._visibleTiles.Count; ++i)
					fogOfWar.RemoveVisibleTileRef(this._visibleTiles[i].X, this._visibleTiles[i].Y);
				this._visibleTiles = visibleTiles;
			}
			finally
			{
				this._terrain = null;
				this.Recalculating = false;
			}
		}

		static void CalcVisibleTiles(Terrain terrain, TerrainCoord tile, int sightRange, List<TerrainCoord> visibleTiles)
		{
			if (terrain.IsTileOutsideBounds(tile.X, tile.Y))
				return;

			Vector3 eyeHeight = new Vector3(0.0f, Character.StandardMaleEyeHeight, 0.0f);
			Vector3 eye = terrain.GetTileCentrePos(tile) + eyeHeight;
			int rangeSq = sightRange * sightRange;
			for (int x = tile.X - sightRange; x <= tile.X + sightRange; ++x)
			{
				for (int y = tile.Y - sightRange; y <= tile.Y + sightRange; ++y)
				{
					int dx = x - tile.X;
					int dy = y - tile.Y;
					if (dx * dx + dy * dy > rangeSq || terrain.IsTileOutsideBounds(x, y))
						continue;

					TerrainCoord other = new TerrainCoord(x, y);
					Vector3 dir = terrain.GetTileCentrePos(other) + eyeHeight - eye;
					float dist = dir.Length();
					if (dist > 0.001f)
					{
						RaycastResult result = terrain.RayCastFromVisibleTilesThread(new Ray(eye, dir / dist), dist, 0, null, null);
						if (result.HitObject != null)
							continue;
					}
					visibleTiles.Add(other);
				}
			}
		}

		/// <summary>
		/// Gives up the FogOfWar references of the tiles last found visible; for a cache that is
		/// being dropped, so never while Recalculating.
		/// </summary>
		public void RemoveRefs()
		{
			FogOfWar fogOfWar = Terrain.Instance.FogOfWar;
			for (int i = 0; i < this._visibleTiles.Count; ++i)
				fogOfWar.RemoveVisibleTileRef(this._visibleTiles[i].X, this._visibleTiles[i].Y);
			this._visibleTiles.Clear();
		}
	}
}
