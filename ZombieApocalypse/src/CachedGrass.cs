/*
 * Bundles one grass instance's draw data with the tile it belongs to: a transform matrix, a
 * texture-coordinate offset and an instance type, all set at once by the constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using EasyPak;

namespace ZombieApocalypse
{
    public struct CachedGrass
    {
        public TerrainCoord Tile;
        public Matrix GrassTransform;
        public Vector2 GrassTexCoordOffset;
        public uint GrassInstanceType;

        public CachedGrass(TerrainCoord tile, Matrix m, Vector2 offs, uint type)
        {
            Tile = tile;
            GrassTransform = m;
            GrassTexCoordOffset = offs;
            GrassInstanceType = type;
        }
    }
}
