// Stands in for the game's missing world editor output: the data files read outside the content
// managers, in their plainest working form, with little-endian primitives as the
// game's CustomBinaryReader reads them.
using System.IO;

namespace ContentBuilder
{
	public static class DataFiles
	{
		/// <summary>The terrain size the game's own code assumes (Terrain.DefaultSize, the 1024² minimap).</summary>
		public const int DefaultTerrainSize = 1024;

		/// <summary>Tiles per lookup square side (Terrain.LookupSquareSize).</summary>
		private const int LookupSquareSize = 8;

		/// <summary>TileFlags.Spawnable.</summary>
		private const byte Spawnable = 0x10;

		/// <summary>
		/// FixedTerrain.map, as Terrain.ReflectFixedTerrain reads it after its version: size; per
		/// vertex (x outer, y inner) height and texture; per tile flags; per lookup square the owner
		/// community id; per quad-tree level from 3 up, each node's min and max height.
		/// A flat sand plain: height 0, texture 0 (Sand1), no owners, spawnable away from the centre
		/// (a square of a quarter of the size around the centre is left for the player).
		/// </summary>
		public static void WriteFixedTerrain(string path, int size)
		{
			using (var w = new BinaryWriter(File.Create(path)))
			{
				w.Write(0);
				w.Write(size);
				for (int x = 0; x <= size; ++x)
				{
					for (int y = 0; y <= size; ++y)
					{
						w.Write(0f);
						w.Write(0u);
					}
				}
				int centre = size / 2;
				int clear = size / 8;
				for (int x = 0; x < size; ++x)
				{
					for (int y = 0; y < size; ++y)
					{
						bool nearCentre = System.Math.Abs(x - centre) < clear && System.Math.Abs(y - centre) < clear;
						w.Write(nearCentre ? (byte)0 : Spawnable);
					}
				}
				for (int i = 0; i < (size / LookupSquareSize) * (size / LookupSquareSize); ++i)
				{
					w.Write(0);
				}
				for (int level = 3; (size >> level) >= 2; ++level)
				{
					int s = size >> level;
					for (int i = 0; i < s * s; ++i)
					{
						w.Write(0f);
						w.Write(0f);
					}
				}
			}
		}

		/// <summary>CharacterDatabase.cdb: an empty list of portrait characters (Int32 count 0).</summary>
		public static void WriteCharacterDatabase(string path)
		{
			using (var w = new BinaryWriter(File.Create(path)))
			{
				w.Write(0);
			}
		}

		// Terrain.map (the new-game world) is a Session saved through Session.Reflect with the game's
		// CustomBinaryWriter. It needs the game's own classes, so it is written by a
		// step that links the game, after this builder has written FixedTerrain.map.
	}
}
