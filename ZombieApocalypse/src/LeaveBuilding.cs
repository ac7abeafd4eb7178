namespace ZombieApocalypse
{
	/// <summary>
	/// Leaves the building the character is in; the building puts the character at its entrance.
	/// </summary>
	public class LeaveBuilding : Goal
	{
		public LeaveBuilding()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.LeaveBuilding;
		}

		public override void Update(Character character, Goal parent)
		{
			base.Update(character, parent);
			if (character.InsideBuilding != null)
				character.InsideBuilding.OnCharacterLeave(character, false, false);
			this.Finished = true;
		}
	}
}
