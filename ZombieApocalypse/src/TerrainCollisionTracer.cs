using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Moves a walker along a ray for its length and stops it at the edge of the first impassable
	/// tile (tested as TerrainIsPassableTracer does, with Options, Requester and Ignore). What is
	/// left of the move then slides along that edge, so a walker pressing against a wall at an
	/// angle keeps moving along it. Result is where the walker ends up.
	/// </summary>
	public class TerrainCollisionTracer : TerrainIsPassableTracer
	{
		// how far from a blocked tile's edge the walker stops
		const float EdgeGap = 0.01f;

		public Vector3 Result;

		public TerrainCollisionTracer(Terrain terrain)
			: base(terrain)
		{
		}

		public override void TraceLine(Ray ray, float length)
		{
			base.TraceLine(ray, length);
			Vector3 end = this._ray.Position + this._ray.Direction * this._length;
			if (this.Passable)
			{
				this.Result = end;
				return;
			}

			Vector3 stop = GetStopPos();
			this.Result = stop;

			// slide: keep the part of the move along the edge we were stopped at, and trace that
			Vector3 slide = end - stop;
			if (this._steppedInX)
				slide.X = 0.0f;
			else
				slide.Z = 0.0f;
			slide.Y = 0.0f;
			float slideLength = slide.Length();
			if (slideLength < 1e-4f)
				return;

			base.TraceLine(new Ray(stop, slide / slideLength), slideLength);
			this.Result = this.Passable ? stop + slide : GetStopPos();
		}

		/// <summary>
		/// Where the last trace stopped: at the boundary it failed to cross, moved back off it by
		/// EdgeGap so the position stays in the last passable tile.
		/// </summary>
		Vector3 GetStopPos()
		{
			Vector3 stop = this._ray.Position + this._ray.Direction * this._endDist;
			if (this._endDist <= 0.0f)
				return stop;
			if (this._steppedInX)
				stop.X -= Math.Sign(this._ray.Direction.X) * EdgeGap;
			else
				stop.Z -= Math.Sign(this._ray.Direction.Z) * EdgeGap;
			return stop;
		}
	}
}
