namespace ZombieApocalypse
{
    // stored in a 16x16 array to keep track of whether they've been visited for areas of terrain the size of a city tile
    public struct AStarTile
    {
	    /// <summary>
	    /// Tracks visit state for one city-tile-sized area of terrain.
	    /// </summary>
	    public CompressedTerrainCoord CameFrom; // which tile in the grid we came from
	    /// <summary>
	    /// One bit per tile in a row of sixteen, so only the low 16 bits are used.
	    /// </summary>
	    public int SetMask; // 16 bits to record whether or not we've visited them
	    public int OpenSetIndex; // where in the ordered list of open tiles we can find this tile
        /// <summary>
        /// Same 16-bit row layout as SetMask, with a set bit marking an impassable tile.
        /// </summary>
        public int ImpassableMask; // 16 bits to record whether or not a tile is impassable
    }
}
