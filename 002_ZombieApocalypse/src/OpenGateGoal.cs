namespace ZombieApocalypse
{
	/// <summary>
	/// Walks up to the gate that is the goal's target and opens it: the OpenGate animation
	/// works the gate at its OpenGate event.
	/// </summary>
	public class OpenGateGoal : StateMachineGoal
	{
		public bool Success;

		public OpenGateGoal()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.OpenGateGoal;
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
				return new AnimationGoal(Animation.OpenGate, Animation.None);
			return null;
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			if (animEvent.EventType == AnimationEventType.OpenGate && this.SubGoal is AnimationGoal)
			{
				Gate gate = this.Target != null ? this.Target.Object as Gate : null;
				if (gate != null)
				{
					this.Success = gate.Open(character);
				}
				return true;
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}
	}
}
