namespace ZombieApocalypse
{
	/// <summary>
	/// Leaves the building the character is in (if another one), walks to the entrance of the
	/// target building and goes in. Success when the character ends up inside.
	/// </summary>
	public class MoveToAndEnterBuilding : StateMachineGoal
	{
		MovementType _movementType = MovementType.Walk;
		public bool Success;

		public MoveToAndEnterBuilding()
		{
		}

		public MoveToAndEnterBuilding(Character character, Building building)
		{
			SetTarget(character, null, character.GetOrCreateTarget(building));
			this.HasUserTarget = true;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.MoveToAndEnterBuilding;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _movementType);
			reflector.Add(ref this.Success);
		}

		Building GetBuilding()
		{
			return this.Target != null ? this.Target.Object as Building : null;
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			Building building = GetBuilding();
			if (building == null || building.Deleted)
				return false;
			// Someone else may have taken the last place meanwhile.
			if (character.InsideBuilding != building && !building.CanEnter(character))
				return false;
			return base.IsPossible(character, parent);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			this.Success = false;
			Building building = GetBuilding();
			if (character.InsideBuilding == building)
			{
				this.Success = true;
				this.Finished = true;
			}
			else if (character.InsideBuilding != null)
				SetSubGoal(character, parent, new LeaveBuilding());
			else
				SetSubGoal(character, parent, CreateMove(building));
		}

		MoveTo CreateMove(Building building)
		{
			TerrainCoord entrance = Terrain.Instance.GetTileCoordForPos(building.GetEntrancePos());
			return new MoveAsCloseAsPossibleTo(_movementType, entrance);
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			Building building = GetBuilding();
			if (SubGoal is LeaveBuilding)
				return CreateMove(building);

			MoveTo move = SubGoal as MoveTo;
			if (move != null)
			{
				// The entrance must be reached (or be right next to where we stand).
				TerrainCoord entrance = Terrain.Instance.GetTileCoordForPos(building.GetEntrancePos());
				if (move.Success && (character.Tile == entrance || character.Tile.IsAdjacent(entrance)))
					return new EnterBuilding();
				return null;
			}

			EnterBuilding enter = SubGoal as EnterBuilding;
			if (enter != null)
				this.Success = enter.Success;
			return null;
		}

		public override MovementType GetMovementType()
		{
			return _movementType;
		}
	}
}
