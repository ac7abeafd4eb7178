using System.Collections.Generic;

namespace ZombieApocalypse
{
	/// <summary>
	/// One character's line to the path finder. A Start...Request call queues a search on the
	/// terrain's AStar thread (replacing any search this requester still has queued or running);
	/// Result then reads Processing until the search ends with Success, when Route holds the
	/// tiles to walk (for Character.MoveTo), or Fail.
	/// </summary>
	public class AStarRequester
	{
		// the request, written under the AStar lock and read by the search thread
		internal TerrainCoord From;
		internal TerrainCoord DestMin;
		internal TerrainCoord DestMax;
		internal AStarReachedGoalCondition Condition;
		internal float Range;
		internal Character Requester;
		internal TileObject Ignore;
		internal AStarPriority Priority = AStarPriority.Unknown;
		internal int Options;
		// bumped by every start and cancel, so a search finishing for an older request is dropped
		internal int Serial;

		volatile AStarResult _result = AStarResult.None;
		List<TerrainCoord> _route = new List<TerrainCoord>();

		/// <summary>
		/// None before any request or after Cancel, Processing while queued or searching, then
		/// Success or Fail.
		/// </summary>
		public AStarResult Result
		{
			get { return this._result; }
		}

		/// <summary>
		/// After Success: the tiles to walk through, in order, not counting the start tile and
		/// ending at the reached tile. When the start tile already satisfies the request, the
		/// route is just the start tile (walk to its centre).
		/// </summary>
		public List<TerrainCoord> Route
		{
			get { return this._route; }
		}

		/// <summary>
		/// A route onto the tile to.
		/// </summary>
		public void StartRequest(TerrainCoord from, TerrainCoord to, Character requester, TileObject ignore, AStarPriority priority, bool dontOpenOurGates)
		{
			StartRequest(from, to, to, AStarReachedGoalCondition.Exact, 0, requester, ignore, priority, dontOpenOurGates);
		}

		/// <summary>
		/// A route onto any of the eight tiles around to (to itself may be impassable).
		/// </summary>
		public void StartAdjacentToRequest(TerrainCoord from, TerrainCoord to, Character requester, TileObject ignore, AStarPriority priority, bool dontOpenOurGates)
		{
			StartRequest(from, to, to, AStarReachedGoalCondition.AdjacentTo, 0, requester, ignore, priority, dontOpenOurGates);
		}

		/// <summary>
		/// A route onto to, or if it can't be reached, onto the reachable tile nearest to it.
		/// </summary>
		public void StartAsCloseAsPossibleRequest(TerrainCoord from, TerrainCoord to, Character requester, TileObject ignore, AStarPriority priority, bool dontOpenOurGates)
		{
			StartRequest(from, to, to, AStarReachedGoalCondition.AsCloseAsPossible, 0, requester, ignore, priority, dontOpenOurGates);
		}

		/// <summary>
		/// The general request: the destination is the tile rect destMin..destMax (one tile when
		/// they are equal) and condition says when a tile counts as arrived; range (in tiles,
		/// measured to the nearest tile of the rect) is used by WithinRange,
		/// VisibleAndWithinRange, TakeCover and Flee.
		/// </summary>
		public void StartRequest(TerrainCoord from, TerrainCoord destMin, TerrainCoord destMax, AStarReachedGoalCondition condition, float range, Character requester, TileObject ignore, AStarPriority priority, bool dontOpenOurGates)
		{
			AStar aStar = Terrain.Instance.AStar;
			lock (aStar.Lock)
			{
				this.From = from;
				this.DestMin = destMin;
				this.DestMax = destMax;
				this.Condition = condition;
				this.Range = range;
				this.Requester = requester;
				this.Ignore = ignore;
				this.Options = dontOpenOurGates ? (int)RouteOption.DontOpenOurGates : 0;
				this.Serial++;
				this._result = AStarResult.Processing;
				aStar.Enqueue(this, priority);
			}
		}

		/// <summary>
		/// Drops any queued or running search; Result goes back to None.
		/// </summary>
		public void Cancel()
		{
			AStar aStar = Terrain.Instance != null ? Terrain.Instance.AStar : null;
			if (aStar == null)
			{
				this._result = AStarResult.None;
				return;
			}
			lock (aStar.Lock)
			{
				aStar.Dequeue(this);
				this.Serial++;
				this.Requester = null;
				this.Ignore = null;
				this._result = AStarResult.None;
			}
		}

		/// <summary>
		/// Called by AStar under its lock when the search for request serial ends.
		/// </summary>
		internal void OnSearchFinished(int serial, bool success, List<TerrainCoord> route)
		{
			if (serial != this.Serial)
				return;
			if (success)
				this._route = route;
			this.Requester = null;
			this.Ignore = null;
			this._result = success ? AStarResult.Success : AStarResult.Fail;
		}
	}
}
