/*
 * Makes a MoveTo goal that asks the pathfinder for a route to a tile beside the destination and
 * counts as reached once the character is adjacent to it.
 */
namespace ZombieApocalypse
{
	public class MoveAdjacentTo : MoveTo
	{
		public MoveAdjacentTo()
		{
		}

		public MoveAdjacentTo( MovementType movementType, TerrainCoord destTile ) : base( movementType, destTile )
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.MoveAdjacentTo;
		}

		public override void StartAStarRequest( Character character, Goal parent )
		{
			// Uses the adjacent-to request, so the route stops beside DestTile instead of on it.
			character.AStarRequester.StartAdjacentToRequest( character.Tile, DestTile, character, null, AStarPriority, _dontOpenOurGates );
		}

		public override MoveToResult HasReachedDestination( Character character, Goal parent )
		{
			// First see if we're adjacent to the destination!
			if ( character.Tile.IsAdjacent( DestTile ) )
			{
				return MoveToResult.Success;
			}

			// Any tile not adjacent to DestTile reports Fail.
			return MoveToResult.Fail;
		}
	}
}
