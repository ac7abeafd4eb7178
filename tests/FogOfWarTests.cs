using System.IO;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// In the "Terrain.Instance" collection because making a terrain sets Terrain.Instance.
	/// </summary>
	[Collection("Terrain.Instance")]
	public class FogOfWarTests
	{
		/// <summary>
		/// A tile is visible while some cache sees it and stays explored afterwards; only the
		/// explored tiles go into a save.
		/// </summary>
		[Fact]
		public void SeenTilesStayExploredAndAreKeptInSaves()
		{
			Terrain terrain = new Terrain();
			terrain.InitSize(16);
			FogOfWar fog = terrain.FogOfWar;

			fog.AddVisibleTileRef(3, 4);
			fog.AddVisibleTileRef(3, 4);
			fog.RemoveVisibleTileRef(3, 4);
			Assert.True(fog.IsTileVisible(3, 4));
			fog.RemoveVisibleTileRef(3, 4);
			Assert.False(fog.IsTileVisible(3, 4));
			Assert.True(fog.IsTileExplored(3, 4));
			Assert.True(fog.IsAnyTileInRectCornersExplored(new TerrainCoord(3, 0), new TerrainCoord(9, 4)));
			Assert.False(fog.IsTileExplored(4, 4));

			byte[] bytes;
			using (MemoryStream stream = new MemoryStream())
			{
				using (CustomBinaryWriter writer = new CustomBinaryWriter(stream))
					fog.Reflect(writer);
				bytes = stream.ToArray();
			}
			Terrain loaded = new Terrain();
			loaded.InitSize(16);
			using (CustomBinaryReader reader = new CustomBinaryReader(new MemoryStream(bytes)))
				loaded.FogOfWar.Reflect(reader);

			Assert.True(loaded.FogOfWar.IsTileExplored(3, 4));
			Assert.False(loaded.FogOfWar.IsTileExplored(4, 4));
			Assert.False(loaded.FogOfWar.IsTileVisible(3, 4));
		}
	}
}
