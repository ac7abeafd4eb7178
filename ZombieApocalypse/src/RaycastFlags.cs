using System;

namespace ZombieApocalypse
{
	/// <summary>
	/// How single-tile scenery (cacti, crops, signs) answers a ray cast; the bits share the int
	/// flags of Terrain.RayCast with RayCastFlags: BoundingBox is its BuildingBoundingBoxes bit and
	/// Accurate its BuildingMeshes bit. IgoreAllScenery is a bit of its own that makes crops
	/// answer with their bounding box.
	/// </summary>
	[Flags]
	public enum RaycastFlags
	{
		BoundingBox = 1 << 2,
		Accurate = 1 << 3,
		IgoreAllScenery = 1 << 13,
	}
}
