namespace ZombieApocalypse
{
	/// <summary>
	/// Walks up to the gate that is the goal's target and closes it (see GateGoal).
	/// </summary>
	public class CloseGateGoal : GateGoal
	{
		public CloseGateGoal()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.CloseGateGoal;
		}

		protected override Animation GetGateAnimation()
		{
			return Animation.CloseGate;
		}

		protected override AnimationEventType GetGateEvent()
		{
			return AnimationEventType.CloseGate;
		}

		protected override bool WorkGate(Gate gate, Character character)
		{
			gate.Close(character);
			return true;
		}
	}
}
