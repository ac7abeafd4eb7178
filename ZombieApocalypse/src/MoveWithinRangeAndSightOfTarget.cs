namespace ZombieApocalypse
{
	/// <summary>
	/// Moves until the goal's target is within Range (world units) and in line of sight, for
	/// example to shoot at it.
	/// </summary>
	public class MoveWithinRangeAndSightOfTarget : MoveTo
	{
		public float Range;

		public MoveWithinRangeAndSightOfTarget()
		{
		}

		public MoveWithinRangeAndSightOfTarget(MovementType movementType, float range)
		{
			_movementType = movementType;
			this.Range = range;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.MoveWithinRangeAndSightOfTarget;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref this.Range);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			// A deleted target makes the move impossible, so it is never dereferenced below.
			return !IsTargetDeleted() && base.IsPossible(character, parent);
		}

		/// <summary>
		/// The check below runs every frame while moving. The walk therefore stops on the first
		/// spot that meets range and sight, not at the end of the path.
		/// </summary>
		public override void Update(Character character, Goal parent)
		{
			// Stop as soon as the target can be seen from within range.
			if (IsMoving() && HasReachedDestination(character, parent) == MoveToResult.Success)
			{
				character.HaltMovement();
				this.Success = true;
				this.Finished = true;
				return;
			}
			base.Update(character, parent);
		}

		public override void StartAStarRequest(Character character, Goal parent)
		{
			TileObject obj = this.Target.Object;
			this.DestTile = obj.Tile;
			// The pathfinder is asked for a tile within Range and in sight of the target's tile
			// span, rather than a path onto DestTile.
			character.AStarRequester.StartRequest(character.Tile, obj.GetMinTile(), obj.GetMaxTile(), AStarReachedGoalCondition.VisibleAndWithinRange, this.Range,
				character, obj, this.AStarPriority, _dontOpenOurGates);
		}

		public override MoveToResult HasReachedDestination(Character character, Goal parent)
		{
			if (IsTargetDeleted())
				return MoveToResult.Fail;
			TileObject obj = this.Target.Object;
			// The flat XZ distance is compared squared to avoid a square root. A Range of 10
			// compares against 100, and height is ignored.
			if ((obj.PosXZ - character.PosXZ).LengthSquared() > this.Range * this.Range)
				return MoveToResult.Fail;
			// The sight test reaches one unit past Range. The range itself was already checked in
			// XZ above.
			return obj.IsVisible(character.EyePosition, character.Forward, this.Range + 1.0f) ? MoveToResult.Success : MoveToResult.Fail;
		}
	}
}
