using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Finds the nearest thing a ray hits within its length: the ground of the tiles it crosses
	/// and, unless Flags is 0, the tile objects in the lookup squares it crosses. Each object
	/// decides from Flags whether and how it can be hit (TileObject.Raycast). Set the inputs,
	/// call TraceLine, then CleanUp, then read Result.
	/// </summary>
	public class TerrainRayCastTracer : TerrainTracer
	{
		public int Flags;
		public TileObject Ignore;
		public Character Source;
		public TileObject Target;
		public RaycastResult Result;

		// a threaded tracer copies each lookup square's object list under the terrain lock, as
		// the main thread may change the lists meanwhile
		bool _threaded;
		HashSet<TileObject> _testedObjects = new HashSet<TileObject>();
		List<TileObject> _objects = new List<TileObject>();
		int _lookupX;
		int _lookupY;

		public TerrainRayCastTracer(Terrain terrain, bool threaded)
			: base(terrain)
		{
			this._threaded = threaded;
		}

		public override void TraceLine(Ray ray, float length)
		{
			this._lookupX = -1;
			this._lookupY = -1;

			float dirLength = ray.Direction.Length();
			if (dirLength > 0.0f)
				ray.Direction /= dirLength;

			this.Result = new RaycastResult();
			this.Result.Ray = ray;
			this.Result.HitObject = null;
			this.Result.HitDist = length;

			base.TraceLine(ray, length);

			if (this.Result.HitObject != this._terrain)
				this.Result.Tile = this._terrain.GetTileCoordForPos(this.Result.GetHitPosition());
		}

		protected override bool VisitTile(int x, int y, float enterDist, float exitDist)
		{
			// everything beyond here is further than what we've already hit
			if (enterDist > this.Result.HitDist)
				return false;

			if (this.Flags != 0)
			{
				int lookupX = x / Terrain.LookupSquareSize;
				int lookupY = y / Terrain.LookupSquareSize;
				if (lookupX != this._lookupX || lookupY != this._lookupY)
				{
					this._lookupX = lookupX;
					this._lookupY = lookupY;
					TestObjectsInLookupSquare(lookupX, lookupY);
				}
			}

			Vector3 normal;
			TerrainCoord tile = new TerrainCoord(x, y);
			float? dist = this._terrain.RayCastAgainstTile(tile, this._ray, this.Result.HitDist, out normal);
			if (dist != null)
			{
				this.Result.HitDist = dist.Value;
				this.Result.HitObject = this._terrain;
				this.Result.Tile = tile;
			}

			return true;
		}

		void TestObjectsInLookupSquare(int lookupX, int lookupY)
		{
			this._objects.Clear();
			if (this._threaded)
			{
				lock (this._terrain)
				{
					CopyObjects(lookupX, lookupY);
				}
			}
			else
			{
				CopyObjects(lookupX, lookupY);
			}

			for (int i = 0; i < this._objects.Count; ++i)
			{
				TileObject o = this._objects[i];
				// an object spanning several lookup squares is tested once
				if (o == this.Ignore || o == this.Source || !this._testedObjects.Add(o))
					continue;

				Vector3 normal = Vector3.Zero;
				Bone bone = default(Bone);
				Vector3 hitPosInBoneSpace = Vector3.Zero;
				float? dist = o.Raycast(this._ray, this.Flags, ref normal, ref bone, ref hitPosInBoneSpace, this.Source, this.Target);
				if (dist != null && dist.Value < this.Result.HitDist)
				{
					this.Result.HitDist = dist.Value;
					this.Result.HitObject = o;
				}
			}
		}

		void CopyObjects(int lookupX, int lookupY)
		{
			List<TileObject> objects = this._terrain.GetObjectsInLookupSquareUsingLookupCoords(lookupX, lookupY);
			if (objects == null)
				return;
			for (int i = 0; i < objects.Count; ++i)
				this._objects.Add(objects[i]);
		}

		/// <summary>
		/// Forgets the objects tested and the inputs of the last trace, so the tracer holds no
		/// references to objects between traces. Result is kept.
		/// </summary>
		public void CleanUp()
		{
			this._testedObjects.Clear();
			this._objects.Clear();
			this.Ignore = null;
			this.Source = null;
			this.Target = null;
		}
	}
}
