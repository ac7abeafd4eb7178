using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// What a terrain ray cast found. HitObject is the terrain itself for a ground hit, the tile
	/// object for an object hit, and null when nothing was hit within the length; then HitDist
	/// is the whole length and the hit position is the end of the ray.
	/// </summary>
	public struct RaycastResult
	{
		/// <summary>
		/// The traced ray, with its direction normalised, so HitDist is a distance in world units.
		/// </summary>
		public Ray Ray;
		public GameObject HitObject;
		public float HitDist;
		/// <summary>
		/// The tile holding the hit position.
		/// </summary>
		public TerrainCoord Tile;

		public Vector3 GetHitPosition()
		{
			return this.Ray.Position + this.Ray.Direction * this.HitDist;
		}
	}
}
