using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Whether a walker can go straight along a ray for its length: Passable is false if any tile
	/// the ray crosses after the one it starts on is impassable to Requester (Terrain.IsImpassable
	/// with Options, Ignore and the tile stepped from), or if the ray runs off the terrain.
	/// </summary>
	public class TerrainIsPassableTracer : TerrainTracer
	{
		public int Options;
		public Character Requester;
		public TileObject Ignore;
		public bool Passable;

		public TerrainIsPassableTracer(Terrain terrain)
			: base(terrain)
		{
		}

		public override void TraceLine(Ray ray, float length)
		{
			this.Passable = true;
			base.TraceLine(ray, length);
			// a walk that did not cover the whole length ran on or off the map edge
			if (this._startDist > 0.0f || this._endDist < this._length)
				this.Passable = false;
		}

		protected override bool VisitTile(int x, int y, float enterDist, float exitDist)
		{
			// the tile we start on is where we already are
			if (this._prevTile == TerrainCoord.Invalid)
				return true;

			if (this._terrain.IsImpassable(x, y, this.Options, this.Requester, this.Ignore, new CompressedTerrainCoord(this._prevTile)))
			{
				this.Passable = false;
				return false;
			}
			return true;
		}
	}
}
