namespace ZombieApocalypse
{
	/// <summary>
	/// Moves onto DestTile, or when that can't be reached, onto the reachable tile nearest to it.
	/// Ending the route counts as success either way.
	/// </summary>
	public class MoveAsCloseAsPossibleTo : MoveTo
	{
		public MoveAsCloseAsPossibleTo()
		{
		}

		public MoveAsCloseAsPossibleTo(MovementType movementType, TerrainCoord tile)
			: base(movementType, tile)
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.MoveAsCloseAsPossibleTo;
		}

		public override void StartAStarRequest(Character character, Goal parent)
		{
			character.AStarRequester.StartAsCloseAsPossibleRequest(character.Tile, this.DestTile, character, null, this.AStarPriority, _dontOpenOurGates);
		}

		public override MoveToResult HasReachedDestination(Character character, Goal parent)
		{
			if (character.Tile == this.DestTile)
				return MoveToResult.Success;
			// Before walking we can't tell yet; after the route it is as close as it gets.
			return IsMoving() ? MoveToResult.Success : MoveToResult.Working;
		}
	}
}
