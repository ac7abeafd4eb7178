namespace ZombieApocalypse
{
	/// <summary>
	/// Sends a survivor to a marker chosen by the story (Character.SetScriptedGoalMarker) and keeps
	/// it there. IsMoveFinished tells the story the walk is over and Success whether the marker
	/// was reached. With disableWhenReachedMarker the goal lets go once the marker is reached.
	/// </summary>
	public class ScriptedGoal : StateMachineGoal
	{
		TileObject _marker;
		MovementType _movementType = MovementType.Walk;
		bool _disableWhenReachedMarker;
		float _priorityOverride;
		bool _moveFinished;
		public bool Success;

		public ScriptedGoal()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.ScriptedGoal;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _marker);
			reflector.Add(ref _movementType);
			reflector.Add(ref _disableWhenReachedMarker);
			reflector.Add(ref _priorityOverride);
			reflector.Add(ref _moveFinished);
			reflector.Add(ref this.Success);
		}

		public void SetMarker(Character character, Goal parent, TileObject marker, MovementType movementType, bool disableWhenReachedMarker, float priorityOverride)
		{
			_marker = marker;
			_movementType = movementType;
			_disableWhenReachedMarker = disableWhenReachedMarker;
			_priorityOverride = priorityOverride;
			_moveFinished = false;
			this.Success = false;
			// A running walk heads for the new marker (or stops).
			if (this.Active)
				this.Finished = true;
		}

		public bool IsMoveFinished()
		{
			return _moveFinished;
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			if (_marker == null || _marker.Deleted)
				return false;
			if (_disableWhenReachedMarker && this.Success)
				return false;
			return base.IsPossible(character, parent);
		}

		public override float CalcPriority(Character character, Goal parent)
		{
			return _priorityOverride != 0.0f ? _priorityOverride : base.CalcPriority(character, parent);
		}

		/// <summary>
		/// The player can't steer a character the story is walking somewhere.
		/// </summary>
		public override bool AIOverridesControl(Character character)
		{
			return !_moveFinished || base.AIOverridesControl(character);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			SetSubGoal(character, parent, CalcNextStep(character));
		}

		bool IsAtMarker(Character character)
		{
			TerrainCoord tile = character.Tile;
			return tile == _marker.Tile || tile.IsAdjacent(_marker.Tile);
		}

		Goal CalcNextStep(Character character)
		{
			if (IsAtMarker(character))
				return new Wait(System.TimeSpan.FromSeconds(1));
			return new MoveAsCloseAsPossibleTo(_movementType, _marker.Tile);
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			if (this.SubGoal is MoveTo)
			{
				_moveFinished = true;
				this.Success = IsAtMarker(character);
				if (_disableWhenReachedMarker && this.Success)
					return null;
			}
			else if (this.SubGoal is Wait && !_moveFinished)
			{
				// Already standing at the marker when sent there.
				_moveFinished = true;
				this.Success = true;
				if (_disableWhenReachedMarker)
					return null;
			}
			// Stay at the marker; walk back if pushed away.
			return CalcNextStep(character);
		}

		public override MovementType GetMovementType()
		{
			return _movementType;
		}
	}
}
