/*
 * Stores a tile range by its min and max corners; Reflect passes both to the reflector, min first.
 */
namespace ZombieApocalypse
{
    public struct DestroyedPatch : IReflectable
    {
        public TerrainCoord MinTile;
        public TerrainCoord MaxTile;

        public void Reflect(Reflector reflector)
        {
            reflector.Add(ref MinTile);
            reflector.Add(ref MaxTile);
        }
    }
}
