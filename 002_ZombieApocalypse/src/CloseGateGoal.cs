namespace ZombieApocalypse
{
	/// <summary>
	/// Walks up to the gate that is the goal's target and closes it: the CloseGate animation
	/// works the gate at its CloseGate event.
	/// </summary>
	public class CloseGateGoal : StateMachineGoal
	{
		public bool Success;

		public CloseGateGoal()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.CloseGateGoal;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref this.Success);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			Gate gate = this.Target != null ? this.Target.Object as Gate : null;
			if (gate == null || gate.Deleted || !gate.CanOpenMe(character, false))
				return false;
			return base.IsPossible(character, parent);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			this.Success = false;
			SetSubGoal(character, parent, new MoveAdjacentToTarget(MovementType.Walk));
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			MoveAdjacentToTarget move = this.SubGoal as MoveAdjacentToTarget;
			if (move != null)
				return move.Success ? new TurnToTarget(0.1f) : null;
			if (this.SubGoal is TurnToTarget)
				return new AnimationGoal(Animation.CloseGate, Animation.None);
			return null;
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			if (animEvent.EventType == AnimationEventType.CloseGate && this.SubGoal is AnimationGoal)
			{
				Gate gate = this.Target != null ? this.Target.Object as Gate : null;
				if (gate != null)
				{
					gate.Close(character);
					this.Success = true;
				}
				return true;
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}
	}
}
