/*
 * Bundles a compressed terrain coordinate with two float scores into a value type, whose
 * constructor sets all three fields.
 */
namespace ZombieApocalypse
{
    public struct AStarOpenSetItem
    {
        public float FScore;
        public float GScore;
        public CompressedTerrainCoord Tile;

        public AStarOpenSetItem(float fScore, float gScore, CompressedTerrainCoord tile)
        {
            FScore = fScore;
            GScore = gScore;
            Tile = tile;
        }
    }
}
