namespace ZombieApocalypse
{
	/// <summary>
	/// Walks up to the gate that is the goal's target and works it: the subclass's animation
	/// works the gate at the animation's event of the same name.
	/// </summary>
	public abstract class GateGoal : StateMachineGoal
	{
		public bool Success;

		/// <summary>
		/// The animation that works the gate.
		/// </summary>
		protected abstract Animation GetGateAnimation();

		/// <summary>
		/// The animation event at which the gate is worked.
		/// </summary>
		protected abstract AnimationEventType GetGateEvent();

		/// <summary>
		/// Works the gate; true when it did what the goal wants.
		/// </summary>
		protected abstract bool WorkGate(Gate gate, Character character);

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
				return new AnimationGoal(GetGateAnimation(), Animation.None);
			return null;
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			if (animEvent.EventType == GetGateEvent() && this.SubGoal is AnimationGoal)
			{
				Gate gate = this.Target != null ? this.Target.Object as Gate : null;
				if (gate != null)
				{
					this.Success = WorkGate(gate, character);
				}
				return true;
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}
	}
}
