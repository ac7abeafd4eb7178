namespace ZombieApocalypse
{
	/// <summary>
	/// Character sizes, as option bits of Terrain.IsImpassable. Placement checks pass all three
	/// (Small | Medium | Large = 7), which also holds RouteOption's StationaryCharacters and
	/// MovingCharacters bits, so any character standing on a tile blocks it.
	/// </summary>
	public static class CharacterRadius
	{
		public const int Small = 1;
		public const int Medium = 2;
		public const int Large = 4;
	}
}
