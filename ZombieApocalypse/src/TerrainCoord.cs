using System;

namespace ZombieApocalypse
{
	/// <summary>
	/// Integer coordinate of one terrain tile (or, where the caller says so, of a vertex or a block
	/// of tiles). X runs along world X and Y along world Z; tile (0, 0) is the corner at
	/// (-HalfSize, -HalfSize).
	/// </summary>
	public struct TerrainCoord
	{
		public int X;
		public int Y;

		/// <summary>
		/// Marks "no tile"; lies outside every terrain.
		/// </summary>
		public static TerrainCoord Invalid = new TerrainCoord(-1, -1);

		public TerrainCoord(int x, int y)
		{
			this.X = x;
			this.Y = y;
		}

		/// <summary>
		/// Component-wise minimum.
		/// </summary>
		public static TerrainCoord Min(TerrainCoord a, TerrainCoord b)
		{
			return new TerrainCoord(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
		}

		/// <summary>
		/// Component-wise maximum.
		/// </summary>
		public static TerrainCoord Max(TerrainCoord a, TerrainCoord b)
		{
			return new TerrainCoord(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
		}

		/// <summary>
		/// Whether the two inclusive tile rects share at least one tile.
		/// </summary>
		public static bool Overlaps(TerrainCoord minA, TerrainCoord maxA, TerrainCoord minB, TerrainCoord maxB)
		{
			return minA.X <= maxB.X && maxA.X >= minB.X &&
				minA.Y <= maxB.Y && maxA.Y >= minB.Y;
		}

		/// <summary>
		/// Straight-line distance in tiles.
		/// </summary>
		public float GetDist(TerrainCoord other)
		{
			return (float)Math.Sqrt(this.GetDistSquared(other));
		}

		public float GetDistSquared(TerrainCoord other)
		{
			float dx = other.X - this.X;
			float dy = other.Y - this.Y;
			return dx * dx + dy * dy;
		}

		/// <summary>
		/// True for the eight tiles around this one (edge or corner neighbours), false for the tile
		/// itself.
		/// </summary>
		public bool IsAdjacent(TerrainCoord other)
		{
			int dx = Math.Abs(other.X - this.X);
			int dy = Math.Abs(other.Y - this.Y);
			return Math.Max(dx, dy) == 1;
		}

		/// <summary>
		/// Whether this tile lies in the inclusive rect min..max.
		/// </summary>
		public bool IsWithinBounds(TerrainCoord min, TerrainCoord max)
		{
			return this.X >= min.X && this.X <= max.X &&
				this.Y >= min.Y && this.Y <= max.Y;
		}

		public static TerrainCoord operator +(TerrainCoord a, TerrainCoord b)
		{
			return new TerrainCoord(a.X + b.X, a.Y + b.Y);
		}

		public static TerrainCoord operator -(TerrainCoord a, TerrainCoord b)
		{
			return new TerrainCoord(a.X - b.X, a.Y - b.Y);
		}

		public static TerrainCoord operator *(TerrainCoord a, int b)
		{
			return new TerrainCoord(a.X * b, a.Y * b);
		}

		/// <summary>
		/// Integer division of each component, e.g. a tile to the block of b tiles holding it.
		/// </summary>
		public static TerrainCoord operator /(TerrainCoord a, int b)
		{
			return new TerrainCoord(a.X / b, a.Y / b);
		}

		public static bool operator ==(TerrainCoord a, TerrainCoord b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(TerrainCoord a, TerrainCoord b)
		{
			return a.X != b.X || a.Y != b.Y;
		}

		public override bool Equals(object obj)
		{
			return obj is TerrainCoord && this == (TerrainCoord)obj;
		}

		/// <summary>
		/// Depends only on X and Y, so the same tile hashes the same in every run (vehicles seed
		/// their tilt with it).
		/// </summary>
		public override int GetHashCode()
		{
			return (this.X & 0xFFFF) | (this.Y << 16);
		}
	}
}
