namespace ZombieApocalypse
{
	/// <summary>
	/// Walks up to the gate that is the goal's target and locks it (see GateGoal).
	/// </summary>
	public class LockGateGoal : GateGoal
	{
		public LockGateGoal()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.LockGateGoal;
		}

		protected override Animation GetGateAnimation()
		{
			return Animation.LockGate;
		}

		protected override AnimationEventType GetGateEvent()
		{
			return AnimationEventType.LockGate;
		}

		protected override bool WorkGate(Gate gate, Character character)
		{
			return gate.Lock(character);
		}
	}
}
