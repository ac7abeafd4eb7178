namespace ZombieApocalypse
{
	/// <summary>
	/// Steps from the entrance into the building that is the goal's target. Success when the
	/// building let the character in.
	/// </summary>
	public class EnterBuilding : Goal
	{
		public bool Success;

		public EnterBuilding()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.EnterBuilding;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref this.Success);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			this.Success = false;
		}

		public override void Update(Character character, Goal parent)
		{
			base.Update(character, parent);
			Building building = this.Target != null ? this.Target.Object as Building : null;
			if (building != null && !building.Deleted)
			{
				if (character.InsideBuilding == building)
					this.Success = true;
				else if (character.InsideBuilding == null)
					this.Success = building.OnCharacterEnter(character);
			}
			this.Finished = true;
		}
	}
}
