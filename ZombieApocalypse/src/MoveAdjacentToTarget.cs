namespace ZombieApocalypse
{
	/// <summary>
	/// Moves next to the goal's target, touching any tile of the object's footprint. A target that
	/// moves away while the character walks is followed with a new route.
	/// </summary>
	public class MoveAdjacentToTarget : MoveTo
	{
		public MoveAdjacentToTarget()
		{
		}

		public MoveAdjacentToTarget(MovementType movementType)
		{
			_movementType = movementType;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.MoveAdjacentToTarget;
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			if (IsTargetDeleted())
				return false;
			return base.IsPossible(character, parent);
		}

		public override void Update(Character character, Goal parent)
		{
			// The target left the tile the route was made for: search again.
			if (IsMoving() && !IsTargetDeleted() && this.Target.Object.Tile != this.DestTile)
				Restart(character);
			base.Update(character, parent);
		}

		public override void StartAStarRequest(Character character, Goal parent)
		{
			TileObject obj = this.Target.Object;
			this.DestTile = obj.Tile;
			character.AStarRequester.StartRequest(character.Tile, obj.GetMinTile(), obj.GetMaxTile(), AStarReachedGoalCondition.AdjacentTo, 0,
				character, obj, this.AStarPriority, _dontOpenOurGates);
		}

		/// <summary>
		/// Adjacent means on one of the tiles bordering the footprint, diagonals included.
		/// </summary>
		public override MoveToResult HasReachedDestination(Character character, Goal parent)
		{
			if (IsTargetDeleted())
				return MoveToResult.Fail;
			TileObject obj = this.Target.Object;
			if (IsNextTo(character, obj) && !character.Tile.IsWithinBounds(obj.GetMinTile(), obj.GetMaxTile()))
				return MoveToResult.Success;
			return MoveToResult.Fail;
		}

		/// <summary>
		/// On or beside obj's footprint (a character's bounding box covers several tiles): there is
		/// no walk left to make.
		/// </summary>
		public static bool IsNextTo(Character character, TileObject obj)
		{
			TerrainCoord one = new TerrainCoord(1, 1);
			return character.Tile.IsWithinBounds(obj.GetMinTile() - one, obj.GetMaxTile() + one);
		}
	}
}
