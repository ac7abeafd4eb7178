namespace ZombieApocalypse
{
	/// <summary>
	/// Carries out a command given by the leader, the story or the player (Character.SetLeaderCommand):
	/// the command goal runs as this goal's sub goal, aimed at the given target, until it finishes.
	/// </summary>
	public class ObeyLeaderGoal : StateMachineGoal
	{
		Goal _command;
		bool _fromPlayer;

		public ObeyLeaderGoal()
		{
		}

		public Goal Command
		{
			get { return _command; }
		}

		public override GoalType GetGoalType()
		{
			return GoalType.ObeyLeaderGoal;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _fromPlayer);
			// The running command is the sub goal itself; only a waiting one is saved separately.
			bool commandIsSubGoal = _command != null && _command == this.SubGoal;
			reflector.Add(ref commandIsSubGoal);
			if (commandIsSubGoal)
			{
				if (reflector.IsDeserialising)
					_command = this.SubGoal;
			}
			else
				reflector.Add(ref _command, character);
		}

		/// <summary>
		/// Replaces the current command (null cancels it). The target becomes the command's own.
		/// </summary>
		public void SetCommand(Character c, Goal parent, Goal command, TileObject target, bool fromPlayer)
		{
			if (this.Active && this.SubGoal != null)
				SetSubGoal(c, parent, null);
			// The old command lets go of its target.
			if (_command != null && _command != command)
				_command.SetTarget(c, this, null);
			_command = command;
			_fromPlayer = fromPlayer;
			if (command != null)
			{
				if (target != null)
				{
					command.SetTarget(c, this, c.GetOrCreateTarget(target));
					command.HasUserTarget = true;
				}
				if (fromPlayer)
					c.MarkPlayerControlled();
				if (this.Active)
					SetSubGoal(c, parent, command);
			}
			else if (this.Active)
			{
				this.Finished = true;
			}
		}

		public bool IsCommandFinished(Character character)
		{
			return _command == null || _command.Finished;
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			if (_command == null || _command.Finished)
				return false;
			return base.IsPossible(character, parent);
		}

		/// <summary>
		/// Orders from the player win over everything but panic.
		/// </summary>
		public override float CalcPriority(Character character, Goal parent)
		{
			float priority = base.CalcPriority(character, parent);
			return _fromPlayer ? priority * 1.5f : priority;
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			if (_command != null && !_command.Finished)
				SetSubGoal(character, parent, _command);
			else
				this.Finished = true;
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			// The command is done: its target is no longer needed.
			if (_command != null && _command.Finished)
				_command.SetTarget(character, this, null);
			return null;
		}

		public override ObeyLeaderGoal GetObeyLeaderGoal()
		{
			return this;
		}
	}
}
