using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// Terrain.Instance is global (the path finder is reached through it), so tests that make a
	/// Terrain run one at a time in this collection.
	/// </summary>
	[Collection("Terrain.Instance")]
	public class TerrainTests
	{
		const int Size = 16;

		/// <summary>
		/// A flat terrain of Size x Size tiles at the given height, with its path finder, made the
		/// way Terrain.Spawn sizes one (Init needs the whole session, so the A* is put in place here).
		/// </summary>
		static Terrain MakeTerrain(float height)
		{
			Terrain terrain = new Terrain();
			terrain.InitSize(Size);
			for (int x = 0; x <= Size; ++x)
				for (int y = 0; y <= Size; ++y)
					terrain._vertices[x, y].Height = height;
			typeof(Terrain).GetField("_aStar", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(terrain, new AStar(terrain));
			return terrain;
		}

		static void Block(Terrain terrain, int x, int y)
		{
			terrain._tiles[x, y].SetFlag(TileFlags.Impassable, true);
		}

		static AStarResult WaitForResult(AStarRequester requester)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (requester.Result == AStarResult.Processing && watch.Elapsed < TimeSpan.FromSeconds(10))
				Thread.Sleep(1);
			return requester.Result;
		}

		[Fact]
		public void AStarFindsARouteAroundAnImpassableWall()
		{
			Terrain terrain = MakeTerrain(0);
			try
			{
				for (int y = 3; y <= 7; ++y)
					Block(terrain, 5, y);

				TerrainCoord from = new TerrainCoord(2, 5);
				TerrainCoord to = new TerrainCoord(8, 5);
				AStarRequester requester = new AStarRequester();
				requester.StartRequest(from, to, null, null, AStarPriority.High, false);

				Assert.Equal(AStarResult.Success, WaitForResult(requester));
				List<TerrainCoord> route = requester.Route;
				Assert.Equal(to, route[route.Count - 1]);
				TerrainCoord prev = from;
				foreach (TerrainCoord tile in route)
				{
					Assert.True(prev.IsAdjacent(tile));
					Assert.False(terrain.IsImpassable(tile.X, tile.Y, 0, null, null));
					// a diagonal step never cuts the corner of a blocked tile
					Assert.False(terrain.IsImpassable(tile.X, prev.Y, 0, null, null) || terrain.IsImpassable(prev.X, tile.Y, 0, null, null));
					prev = tile;
				}
				// round an end of the wall, e.g. (3,4) (4,3) (4,2) (5,2) (6,2) (7,3) (8,4) (8,5)
				Assert.Equal(8, route.Count);

				// next to the wall is reached without crossing it
				requester.StartAdjacentToRequest(from, new TerrainCoord(5, 5), null, null, AStarPriority.Low, false);
				Assert.Equal(AStarResult.Success, WaitForResult(requester));
				Assert.Equal(new TerrainCoord(4, 5), requester.Route[requester.Route.Count - 1]);
			}
			finally
			{
				terrain.Dispose();
			}
		}

		[Fact]
		public void AStarReportsNoRouteToAWalledInTile()
		{
			Terrain terrain = MakeTerrain(0);
			try
			{
				TerrainCoord to = new TerrainCoord(10, 10);
				for (int x = 9; x <= 11; ++x)
					for (int y = 9; y <= 11; ++y)
						if (x != to.X || y != to.Y)
							Block(terrain, x, y);

				AStarRequester requester = new AStarRequester();
				requester.StartRequest(new TerrainCoord(1, 1), to, null, null, AStarPriority.Medium, false);
				Assert.Equal(AStarResult.Fail, WaitForResult(requester));

				// as close as possible settles for a tile touching the wall
				requester.StartAsCloseAsPossibleRequest(new TerrainCoord(1, 1), to, null, null, AStarPriority.Medium, false);
				Assert.Equal(AStarResult.Success, WaitForResult(requester));
				TerrainCoord end = requester.Route[requester.Route.Count - 1];
				Assert.Equal(2.0f, Math.Max(Math.Abs(end.X - to.X), Math.Abs(end.Y - to.Y)));
			}
			finally
			{
				terrain.Dispose();
			}
		}

		[Fact]
		public void RayCastHitsTheGroundAtItsHeight()
		{
			Terrain terrain = MakeTerrain(2.0f);
			try
			{
				// a hill: the corners of tile (10, 4) raised to 6
				for (int x = 10; x <= 11; ++x)
					for (int y = 4; y <= 5; ++y)
						terrain._vertices[x, y].Height = 6.0f;

				TerrainRayCastTracer tracer = new TerrainRayCastTracer(terrain, false);

				// straight down onto tile (3, 4), whose centre is at world (-4.5, -3.5)
				tracer.Flags = 0;
				tracer.TraceLine(new Ray(new Vector3(-4.5f, 10.0f, -3.5f), Vector3.Down), 100.0f);
				tracer.CleanUp();
				Assert.Same(terrain, tracer.Result.HitObject);
				Assert.Equal(8.0f, tracer.Result.HitDist, 3);
				Assert.Equal(new TerrainCoord(3, 4), tracer.Result.Tile);
				Assert.Equal(2.0f, tracer.Result.GetHitPosition().Y, 3);

				// along X at height 4, through the middle of the hill's row: the rising slope of
				// tile (9, 4) reaches 4 halfway across it, at x = 9.5 in tile space
				Vector3 start = new Vector3(0.5f - 8.0f, 4.0f, 4.5f - 8.0f);
				tracer.TraceLine(new Ray(start, Vector3.UnitX * 3.0f), 30.0f);
				tracer.CleanUp();
				Assert.Same(terrain, tracer.Result.HitObject);
				Assert.Equal(9.0f, tracer.Result.HitDist, 3);
				Assert.Equal(new TerrainCoord(9, 4), tracer.Result.Tile);
				Assert.Equal(4.0f, tracer.Result.GetHitPosition().Y, 3);

				// too short to reach it: nothing hit, the result ends at the ray's end
				tracer.TraceLine(new Ray(start, Vector3.UnitX), 5.0f);
				tracer.CleanUp();
				Assert.Null(tracer.Result.HitObject);
				Assert.Equal(5.0f, tracer.Result.HitDist, 3);
			}
			finally
			{
				terrain.Dispose();
			}
		}
	}
}
