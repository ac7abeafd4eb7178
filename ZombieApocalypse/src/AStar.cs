using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// The terrain's path finder. It runs A* searches over the tile grid (eight neighbours,
	/// diagonal steps cost sqrt 2 and may not cut a blocked corner) on a thread of its own,
	/// taking queued AStarRequesters highest priority first, and hands each its route or a
	/// failure. A tile is blocked when Terrain.IsImpassable says so for the requester; the tile
	/// a search starts on never is.
	/// </summary>
	public class AStar
	{
		// a search gives up (or, for AsCloseAsPossible, settles for the nearest tile found) after
		// expanding this many tiles, so one unreachable goal can't hold the thread for long
		const int MaxExpandedTiles = 60000;
		const float DiagonalCost = 1.41421356f;
		// OpenSetIndex values of a tile that is not in the open set
		const int NotOpened = -1;
		const int Closed = -2;

		/// <summary>
		/// Guards the request queues and the requesters' request fields.
		/// </summary>
		internal readonly object Lock = new object();

		Terrain _terrain;
		int _size;
		// per tile: CameFrom and OpenSetIndex. The two masks of the sixteen tiles x..x+15 of a
		// row (x a multiple of 16) are kept in the entry of tile x; bits are set as tiles are
		// first reached and cleared after each search through _touchedRuns.
		AStarTile[,] _tiles;
		List<TerrainCoord> _touchedRuns = new List<TerrainCoord>();
		// binary min-heap on FScore
		AStarOpenSetItem[] _openSet = new AStarOpenSetItem[1024];
		int _openSetCount;

		// one queue per priority: Low (and Unknown), Medium, High
		List<AStarRequester>[] _queues = new List<AStarRequester>[] { new List<AStarRequester>(), new List<AStarRequester>(), new List<AStarRequester>() };
		Thread _thread;
		bool _quit;

		// the search being run
		TerrainCoord _from;
		TerrainCoord _destMin;
		TerrainCoord _destMax;
		AStarReachedGoalCondition _condition;
		float _range;
		Character _requester;
		TileObject _ignore;
		int _options;

		public AStar(Terrain terrain)
		{
			this._terrain = terrain;
			this._size = terrain.Size;
			this._tiles = new AStarTile[this._size, this._size];

			this._thread = new Thread(ThreadFunc);
			this._thread.Name = "AStar";
			this._thread.IsBackground = true;
			this._thread.Start();
		}

		public void Dispose()
		{
			lock (this.Lock)
			{
				this._quit = true;
				Monitor.PulseAll(this.Lock);
			}
			this._thread.Join();
		}

		#region Queue
		/// <summary>
		/// Queues requester (taking it out of any queue it is in). Call under Lock.
		/// </summary>
		internal void Enqueue(AStarRequester requester, AStarPriority priority)
		{
			Dequeue(requester);
			requester.Priority = priority;
			this._queues[Math.Max(0, (int)priority)].Add(requester);
			Monitor.Pulse(this.Lock);
		}

		/// <summary>
		/// Takes requester out of the queues. Call under Lock.
		/// </summary>
		internal void Dequeue(AStarRequester requester)
		{
			for (int i = 0; i < this._queues.Length; ++i)
				this._queues[i].Remove(requester);
		}

		void ThreadFunc()
		{
			while (true)
			{
				AStarRequester requester = null;
				int serial;
				lock (this.Lock)
				{
					while (!this._quit && (requester = TakeNextRequester()) == null)
						Monitor.Wait(this.Lock);
					if (this._quit)
						return;

					serial = requester.Serial;
					this._from = requester.From;
					this._destMin = requester.DestMin;
					this._destMax = requester.DestMax;
					this._condition = requester.Condition;
					this._range = requester.Range;
					this._requester = requester.Requester;
					this._ignore = requester.Ignore;
					this._options = requester.Options;
				}

				List<TerrainCoord> route = new List<TerrainCoord>();
				bool success = false;
				try
				{
					success = Search(route);
				}
				catch (Exception e)
				{
					// hand it to the game as its worker threads do, and keep serving requests
					if (GameImpl.Instance != null)
						GameImpl.Instance.SetExceptionToHandle(e);
				}
				finally
				{
					ClearSearchState();
					this._requester = null;
					this._ignore = null;
				}

				lock (this.Lock)
				{
					requester.OnSearchFinished(serial, success, route);
				}
			}
		}

		AStarRequester TakeNextRequester()
		{
			for (int i = this._queues.Length - 1; i >= 0; --i)
			{
				if (this._queues[i].Count > 0)
				{
					AStarRequester requester = this._queues[i][0];
					this._queues[i].RemoveAt(0);
					return requester;
				}
			}
			return null;
		}
		#endregion

		#region Search
		/// <summary>
		/// Runs the current search; on success fills route (see AStarRequester.Route).
		/// </summary>
		bool Search(List<TerrainCoord> route)
		{
			TerrainCoord from = this._from;
			if (this._terrain.IsTileOutsideBounds(from.X, from.Y))
				return false;

			Reach(from.X, from.Y, CompressedTerrainCoord.Invalid);
			Push(from, 0.0f, GetHeuristic(from));

			TerrainCoord nearest = from;
			float nearestDist = GetOctileDistToDest(from);
			int expanded = 0;

			while (this._openSetCount > 0)
			{
				AStarOpenSetItem item = Pop();
				TerrainCoord tile = item.Tile.ToTerrainCoord();
				this._tiles[tile.X, tile.Y].OpenSetIndex = Closed;

				if (HasReachedGoal(tile))
				{
					BuildRoute(tile, route);
					return true;
				}

				if (this._condition == AStarReachedGoalCondition.AsCloseAsPossible)
				{
					float dist = GetOctileDistToDest(tile);
					if (dist < nearestDist)
					{
						nearest = tile;
						nearestDist = dist;
					}
				}

				if (++expanded >= MaxExpandedTiles)
					break;

				CompressedTerrainCoord cameFrom = item.Tile;
				for (int dx = -1; dx <= 1; ++dx)
				{
					for (int dy = -1; dy <= 1; ++dy)
					{
						if (dx == 0 && dy == 0)
							continue;

						int nx = tile.X + dx;
						int ny = tile.Y + dy;
						if (nx < 0 || ny < 0 || nx >= this._size || ny >= this._size)
							continue;
						if (!IsPassable(nx, ny, cameFrom))
							continue;

						float cost = 1.0f;
						if (dx != 0 && dy != 0)
						{
							// no cutting corners past a blocked tile
							if (!IsPassable(tile.X + dx, tile.Y, cameFrom) || !IsPassable(tile.X, tile.Y + dy, cameFrom))
								continue;
							cost = DiagonalCost;
						}

						int openSetIndex = this._tiles[nx, ny].OpenSetIndex;
						if (openSetIndex == Closed)
							continue;

						float gScore = item.GScore + cost;
						TerrainCoord neighbour = new TerrainCoord(nx, ny);
						if (openSetIndex == NotOpened)
						{
							this._tiles[nx, ny].CameFrom = cameFrom;
							Push(neighbour, gScore, gScore + GetHeuristic(neighbour));
						}
						else if (gScore < this._openSet[openSetIndex].GScore)
						{
							this._tiles[nx, ny].CameFrom = cameFrom;
							this._openSet[openSetIndex].GScore = gScore;
							this._openSet[openSetIndex].FScore = gScore + GetHeuristic(neighbour);
							SiftUp(openSetIndex);
						}
					}
				}
			}

			if (this._condition == AStarReachedGoalCondition.AsCloseAsPossible)
			{
				BuildRoute(nearest, route);
				return true;
			}
			return false;
		}

		/// <summary>
		/// First time a search reaches a tile: resets the tile's entry, and finds out once whether
		/// it is impassable (asking from the tile it was first reached from).
		/// </summary>
		void Reach(int x, int y, CompressedTerrainCoord from)
		{
			int runX = x & ~15;
			int bit = 1 << (x & 15);
			if (this._tiles[runX, y].SetMask == 0)
				this._touchedRuns.Add(new TerrainCoord(runX, y));
			this._tiles[runX, y].SetMask |= bit;

			this._tiles[x, y].CameFrom = CompressedTerrainCoord.Invalid;
			this._tiles[x, y].OpenSetIndex = NotOpened;

			bool impassable = false;
			if (x != this._from.X || y != this._from.Y)
			{
				// the terrain lock keeps the main thread from changing routes we read meanwhile
				lock (this._terrain)
				{
					impassable = this._terrain.IsImpassable(x, y, this._options, this._requester, this._ignore, from);
				}
			}
			if (impassable)
				this._tiles[runX, y].ImpassableMask |= bit;
		}

		bool IsPassable(int x, int y, CompressedTerrainCoord from)
		{
			int runX = x & ~15;
			int bit = 1 << (x & 15);
			if ((this._tiles[runX, y].SetMask & bit) == 0)
				Reach(x, y, from);
			return (this._tiles[runX, y].ImpassableMask & bit) == 0;
		}

		void ClearSearchState()
		{
			for (int i = 0; i < this._touchedRuns.Count; ++i)
			{
				TerrainCoord run = this._touchedRuns[i];
				this._tiles[run.X, run.Y].SetMask = 0;
				this._tiles[run.X, run.Y].ImpassableMask = 0;
			}
			this._touchedRuns.Clear();
			this._openSetCount = 0;
		}

		void BuildRoute(TerrainCoord goal, List<TerrainCoord> route)
		{
			route.Clear();
			if (goal == this._from)
			{
				route.Add(goal);
				return;
			}

			for (TerrainCoord tile = goal; tile != this._from; tile = this._tiles[tile.X, tile.Y].CameFrom.ToTerrainCoord())
				route.Add(tile);
			route.Reverse();
		}
		#endregion

		#region Goal tests and heuristics
		/// <summary>
		/// How far (in tiles, per axis) tile lies outside the destination rect.
		/// </summary>
		void GetOffsetFromDest(TerrainCoord tile, out int dx, out int dy)
		{
			dx = Math.Max(Math.Max(this._destMin.X - tile.X, tile.X - this._destMax.X), 0);
			dy = Math.Max(Math.Max(this._destMin.Y - tile.Y, tile.Y - this._destMax.Y), 0);
		}

		/// <summary>
		/// Cost of the cheapest unblocked walk to the nearest tile of the destination.
		/// </summary>
		float GetOctileDistToDest(TerrainCoord tile)
		{
			int dx, dy;
			GetOffsetFromDest(tile, out dx, out dy);
			return Math.Max(dx, dy) + (DiagonalCost - 1.0f) * Math.Min(dx, dy);
		}

		float GetDistToDest(TerrainCoord tile)
		{
			int dx, dy;
			GetOffsetFromDest(tile, out dx, out dy);
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// Never more than the cost still to pay to reach a goal tile, so routes are shortest.
		/// </summary>
		float GetHeuristic(TerrainCoord tile)
		{
			switch (this._condition)
			{
				case AStarReachedGoalCondition.AdjacentTo:
					return Math.Max(GetOctileDistToDest(tile) - DiagonalCost, 0.0f);
				case AStarReachedGoalCondition.WithinRange:
				case AStarReachedGoalCondition.VisibleAndWithinRange:
				case AStarReachedGoalCondition.TakeCover:
					return Math.Max(GetDistToDest(tile) - this._range, 0.0f);
				case AStarReachedGoalCondition.Flee:
					return Math.Max(this._range - GetDistToDest(tile), 0.0f);
				default:
					return GetOctileDistToDest(tile);
			}
		}

		bool HasReachedGoal(TerrainCoord tile)
		{
			int dx, dy;
			GetOffsetFromDest(tile, out dx, out dy);
			float rangeSq = this._range * this._range;
			switch (this._condition)
			{
				case AStarReachedGoalCondition.AdjacentTo:
					return Math.Max(dx, dy) == 1;
				case AStarReachedGoalCondition.WithinRange:
					return dx * dx + dy * dy <= rangeSq;
				case AStarReachedGoalCondition.VisibleAndWithinRange:
					return dx * dx + dy * dy <= rangeSq && CanSeeDest(tile);
				case AStarReachedGoalCondition.TakeCover:
					return dx * dx + dy * dy <= rangeSq && !CanSeeDest(tile);
				case AStarReachedGoalCondition.Flee:
					return dx * dx + dy * dy > rangeSq;
				default:
					// Exact, WithinBounds and AsCloseAsPossible: on the destination
					return dx == 0 && dy == 0;
			}
		}

		/// <summary>
		/// Whether the ground lets someone standing on tile see the nearest destination tile, eye
		/// to eye (the terrain-only test Character.IsVisible makes).
		/// </summary>
		bool CanSeeDest(TerrainCoord tile)
		{
			TerrainCoord dest = TerrainCoord.Min(TerrainCoord.Max(tile, this._destMin), this._destMax);
			Vector3 eyeHeight = new Vector3(0.0f, Character.StandardMaleEyeHeight, 0.0f);
			Vector3 eye = this._terrain.GetTileCentrePos(tile) + eyeHeight;
			Vector3 target = this._terrain.GetTileCentrePos(dest) + eyeHeight;
			Vector3 dir = target - eye;
			float dist = dir.Length();
			if (dist < 0.001f)
				return true;
			RaycastResult result = this._terrain.RayCastFromAStarThread(new Ray(eye, dir / dist), dist, 0, this._ignore, this._requester);
			return result.HitObject == null;
		}
		#endregion

		#region Open set
		void Push(TerrainCoord tile, float gScore, float fScore)
		{
			if (this._openSetCount == this._openSet.Length)
				Array.Resize(ref this._openSet, this._openSet.Length * 2);

			int index = this._openSetCount++;
			this._openSet[index] = new AStarOpenSetItem(fScore, gScore, new CompressedTerrainCoord(tile));
			this._tiles[tile.X, tile.Y].OpenSetIndex = index;
			SiftUp(index);
		}

		AStarOpenSetItem Pop()
		{
			AStarOpenSetItem top = this._openSet[0];
			--this._openSetCount;
			if (this._openSetCount > 0)
			{
				Place(this._openSet[this._openSetCount], 0);
				SiftDown(0);
			}
			return top;
		}

		void Place(AStarOpenSetItem item, int index)
		{
			this._openSet[index] = item;
			this._tiles[item.Tile.X, item.Tile.Y].OpenSetIndex = index;
		}

		void SiftUp(int index)
		{
			AStarOpenSetItem item = this._openSet[index];
			while (index > 0)
			{
				int parent = (index - 1) / 2;
				if (this._openSet[parent].FScore <= item.FScore)
					break;
				Place(this._openSet[parent], index);
				index = parent;
			}
			Place(item, index);
		}

		void SiftDown(int index)
		{
			AStarOpenSetItem item = this._openSet[index];
			while (true)
			{
				int child = index * 2 + 1;
				if (child >= this._openSetCount)
					break;
				if (child + 1 < this._openSetCount && this._openSet[child + 1].FScore < this._openSet[child].FScore)
					++child;
				if (this._openSet[child].FScore >= item.FScore)
					break;
				Place(this._openSet[child], index);
				index = child;
			}
			Place(item, index);
		}
		#endregion
	}
}
