namespace ZombieApocalypse
{
	/// <summary>
	/// A TerrainCoord packed into two shorts (half the size), for the path finder's per-tile
	/// arrays and open set. Terrains are at most a few thousand tiles across, so a short holds
	/// any tile.
	/// </summary>
	public struct CompressedTerrainCoord
	{
		public short X;
		public short Y;

		/// <summary>
		/// Marks "no tile", e.g. the tile a search started from has come from nowhere.
		/// </summary>
		public static CompressedTerrainCoord Invalid = new CompressedTerrainCoord(TerrainCoord.Invalid);

		public CompressedTerrainCoord(TerrainCoord tile)
		{
			this.X = (short)tile.X;
			this.Y = (short)tile.Y;
		}

		public TerrainCoord ToTerrainCoord()
		{
			return new TerrainCoord(this.X, this.Y);
		}
	}
}
