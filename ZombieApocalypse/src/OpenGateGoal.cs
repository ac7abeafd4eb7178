namespace ZombieApocalypse
{
	/// <summary>
	/// Walks up to the gate that is the goal's target and opens it (see GateGoal).
	/// </summary>
	public class OpenGateGoal : GateGoal
	{
		public OpenGateGoal()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.OpenGateGoal;
		}

		protected override Animation GetGateAnimation()
		{
			return Animation.OpenGate;
		}

		protected override AnimationEventType GetGateEvent()
		{
			return AnimationEventType.OpenGate;
		}

		protected override bool WorkGate(Gate gate, Character character)
		{
			return gate.Open(character);
		}
	}
}
