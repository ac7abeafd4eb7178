using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Walks the tiles under a ray, nearest first (a grid traversal in the XZ plane), and hands
	/// each one to VisitTile with the ray distances at which the ray enters and leaves it. Only
	/// tiles inside the terrain are visited; the part of the ray off the map is skipped. The
	/// ray direction is normalised first, so every distance is in world units.
	/// </summary>
	public abstract class TerrainTracer
	{
		protected Terrain _terrain;

		/// <summary>
		/// The ray being traced, with a normalised direction.
		/// </summary>
		protected Ray _ray;
		protected float _length;

		/// <summary>
		/// The tile visited before the current one (Invalid for the first), and whether the step
		/// into the current tile crossed an X boundary (false: a Y boundary).
		/// </summary>
		protected TerrainCoord _prevTile;
		protected bool _steppedInX;

		/// <summary>
		/// The ray distance at which the walk ended: the length, the point where the ray leaves the
		/// map, or the entry of the tile at which VisitTile stopped.
		/// </summary>
		protected float _endDist;

		/// <summary>
		/// The ray distance at which the walk began: 0, or where a ray starting off the map enters it.
		/// </summary>
		protected float _startDist;

		protected TerrainTracer(Terrain terrain)
		{
			this._terrain = terrain;
		}

		/// <summary>
		/// Called for each tile in order; return false to stop the walk there.
		/// </summary>
		protected abstract bool VisitTile(int x, int y, float enterDist, float exitDist);

		public virtual void TraceLine(Ray ray, float length)
		{
			float dirLength = ray.Direction.Length();
			if (dirLength > 0.0f)
				ray.Direction /= dirLength;
			this._ray = ray;
			this._length = length;
			this._prevTile = TerrainCoord.Invalid;
			this._steppedInX = false;
			this._startDist = 0.0f;
			this._endDist = length;

			int size = this._terrain.Size;
			float halfSize = this._terrain.HalfSize;

			// tile space: tile (x, y) covers [x, x+1) by [y, y+1)
			float px = ray.Position.X + halfSize;
			float py = ray.Position.Z + halfSize;
			float dx = ray.Direction.X;
			float dy = ray.Direction.Z;

			// clip the ray's [0, length] to the terrain square
			float tMin = 0.0f;
			float tMax = length;
			if (!ClipAxis(px, dx, size, ref tMin, ref tMax) || !ClipAxis(py, dy, size, ref tMin, ref tMax))
			{
				this._startDist = length;
				this._endDist = 0.0f;
				return;
			}
			this._startDist = tMin;

			float sx = px + dx * tMin;
			float sy = py + dy * tMin;
			int x = Math.Min(Math.Max((int)Math.Floor(sx), 0), size - 1);
			int y = Math.Min(Math.Max((int)Math.Floor(sy), 0), size - 1);

			int stepX = dx > 0 ? 1 : (dx < 0 ? -1 : 0);
			int stepY = dy > 0 ? 1 : (dy < 0 ? -1 : 0);
			float nextX = stepX > 0 ? (x + 1 - px) / dx : (stepX < 0 ? (x - px) / dx : float.MaxValue);
			float nextY = stepY > 0 ? (y + 1 - py) / dy : (stepY < 0 ? (y - py) / dy : float.MaxValue);
			float deltaX = stepX != 0 ? 1.0f / Math.Abs(dx) : float.MaxValue;
			float deltaY = stepY != 0 ? 1.0f / Math.Abs(dy) : float.MaxValue;

			float enter = tMin;
			while (true)
			{
				float exit = Math.Min(Math.Min(nextX, nextY), tMax);
				if (!VisitTile(x, y, enter, exit))
				{
					this._endDist = enter;
					return;
				}
				if (exit >= tMax)
				{
					this._endDist = tMax;
					return;
				}

				this._prevTile = new TerrainCoord(x, y);
				if (nextX < nextY)
				{
					x += stepX;
					enter = nextX;
					nextX += deltaX;
					this._steppedInX = true;
				}
				else
				{
					y += stepY;
					enter = nextY;
					nextY += deltaY;
					this._steppedInX = false;
				}

				if (x < 0 || x >= size || y < 0 || y >= size)
				{
					this._endDist = enter;
					return;
				}
			}
		}

		/// <summary>
		/// Narrows [tMin, tMax] to where p + d*t lies in [0, size]; false if that is empty.
		/// </summary>
		static bool ClipAxis(float p, float d, int size, ref float tMin, ref float tMax)
		{
			if (d == 0.0f)
				return p >= 0.0f && p < size;

			float t0 = (0.0f - p) / d;
			float t1 = (size - p) / d;
			if (t0 > t1)
			{
				float t = t0;
				t0 = t1;
				t1 = t;
			}
			tMin = Math.Max(tMin, t0);
			tMax = Math.Min(tMax, t1);
			return tMin <= tMax;
		}
	}
}
