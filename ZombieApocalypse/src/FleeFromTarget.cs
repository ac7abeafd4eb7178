namespace ZombieApocalypse
{
	/// <summary>
	/// Runs away from the goal's target until it is at least the flee distance (tiles) from where
	/// the target was last seen.
	/// </summary>
	public class FleeFromTarget : StateMachineGoal
	{
		MovementType _movementType = MovementType.Run;
		int _dist;

		public FleeFromTarget()
		{
		}

		public FleeFromTarget(MovementType movementType, int dist)
		{
			_movementType = movementType;
			_dist = dist;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.FleeFromTarget;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _movementType);
			reflector.Add(ref _dist);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			return this.Target != null && base.IsPossible(character, parent);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			if (IsFarEnough(character, this.Target, _dist))
				this.Finished = true;
			else
				SetSubGoal(character, parent, new FleeMove(_movementType, _dist));
		}

		/// <summary>
		/// The end of the flight (also of each run): dist tiles or more from where target was last seen.
		/// </summary>
		static bool IsFarEnough(Character character, Target target, int dist)
		{
			TerrainCoord from = Terrain.Instance.GetTileCoordForPos(target.LastKnownPosition);
			return character.Tile.GetDistSquared(from) >= dist * dist;
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			FleeMove move = this.SubGoal as FleeMove;
			// Nowhere to run: give up.
			if (move != null && !move.Success && !IsFarEnough(character, this.Target, _dist))
				return null;
			if (this.Target == null || IsFarEnough(character, this.Target, _dist))
				return null;
			// The target came after us: run on.
			return new FleeMove(_movementType, _dist);
		}

		public override MovementType GetMovementType()
		{
			return _movementType;
		}

		/// <summary>
		/// The run itself: a route to any tile the flee distance away from the target.
		/// </summary>
		public class FleeMove : MoveTo
		{
			int _dist;

			public FleeMove()
			{
			}

			public FleeMove(MovementType movementType, int dist)
			{
				_movementType = movementType;
				_dist = dist;
			}

			public override GoalType GetGoalType()
			{
				return GoalType.FleeGoal;
			}

			public override void Reflect(Reflector reflector, Character character)
			{
				base.Reflect(reflector, character);
				reflector.Add(ref _dist);
			}

			public override void StartAStarRequest(Character character, Goal parent)
			{
				TerrainCoord from = Terrain.Instance.GetTileCoordForPos(this.Target.LastKnownPosition);
				this.DestTile = from;
				character.AStarRequester.StartRequest(character.Tile, from, from, AStarReachedGoalCondition.Flee, _dist,
					character, this.Target.Object, this.AStarPriority, _dontOpenOurGates);
			}

			public override MoveToResult HasReachedDestination(Character character, Goal parent)
			{
				if (this.Target == null)
					return MoveToResult.Success;
				return IsFarEnough(character, this.Target, _dist) ? MoveToResult.Success : MoveToResult.Fail;
			}
		}
	}
}
