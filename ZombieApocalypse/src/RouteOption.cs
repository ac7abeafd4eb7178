using System;

namespace ZombieApocalypse
{
	/// <summary>
	/// Bits of the options passed to Terrain.IsImpassable and TileObject.IsImpassable (the same
	/// bits travel as a plain int). Characters block for bit 1 while standing still and for bit 2
	/// while moving; crops block for bit 64 (Maize tests the bit, Safflower IgnoreFences), which
	/// placing and planting pass so nothing goes on top of a crop, while walking routes leave it
	/// clear.
	/// </summary>
	[Flags]
	public enum RouteOption
	{
		/// <summary>
		/// Passed by route searches asked to keep out of the requester's own community's gates.
		/// </summary>
		DontOpenOurGates = 16,
		IgnoreFences = 64,
	}
}
