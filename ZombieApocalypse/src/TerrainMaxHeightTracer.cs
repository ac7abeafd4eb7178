using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Finds the highest ground under a ray: Result is the greatest corner height of the tiles it
	/// crosses within its length. InBounds is false when the ray crosses no tile of the terrain.
	/// </summary>
	public class TerrainMaxHeightTracer : TerrainTracer
	{
		public bool InBounds;
		public float Result;

		public TerrainMaxHeightTracer(Terrain terrain)
			: base(terrain)
		{
		}

		public override void TraceLine(Ray ray, float length)
		{
			this.InBounds = false;
			this.Result = float.MinValue;
			base.TraceLine(ray, length);
		}

		protected override bool VisitTile(int x, int y, float enterDist, float exitDist)
		{
			this.InBounds = true;
			this.Result = Math.Max(this.Result, this._terrain.GetTileMaxHeight(x, y));
			return true;
		}
	}
}
