namespace ZombieApocalypse
{
	/// <summary>
	/// Puts away any held item, then eats one unit of a food item at the Eat animation's event.
	/// </summary>
	public class EatGoal : StateMachineGoal
	{
		Equipment _food;

		public EatGoal()
		{
		}

		public EatGoal(Equipment food)
		{
			_food = food;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.EatGoal;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _food);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			// Any held item is put away before eating, since this goal never puts the food in the
			// hand.
			if (character.EquipedItem != null)
				SetSubGoal(character, parent, new UnequipAnim());
			else
				SetSubGoal(character, parent, new AnimationGoal(Animation.Eat, Animation.None));
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			if (SubGoal is UnequipAnim)
				return new AnimationGoal(Animation.Eat, Animation.None);
			return base.GetNextSubGoal(character, parent);
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			// The Eat event counts as handled even when the food is null or none could be taken,
			// so it never reaches the base goal.
			if (animEvent.EventType == AnimationEventType.Eat && !(SubGoal is UnequipAnim))
			{
				if (_food != null)
				{
					Equipment bite = character.Inventory.Take(character, _food, 1);
					if (bite != null)
					{
						character.Eat(bite, true);
						bite.Delete();
					}
				}
				return true;
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}
	}
}
