namespace ZombieApocalypse
{
	/// <summary>
	/// Puts away any held item, then drinks one unit of a drink item: the Drink animation takes
	/// the bottle out, the drink is used up at FinishDrink and the bottle put away again.
	/// </summary>
	public class DrinkGoal : StateMachineGoal
	{
		Equipment _drink;

		public DrinkGoal()
		{
		}

		public DrinkGoal(Equipment drink)
		{
			_drink = drink;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.DrinkGoal;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _drink);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			// Only an item other than the drink is put away first. With the drink already in hand,
			// or nothing held, the Drink animation starts at once.
			if (character.EquipedItem != null && character.EquipedItem != _drink)
				SetSubGoal(character, parent, new UnequipAnim());
			else
				SetSubGoal(character, parent, new AnimationGoal(Animation.Drink, Animation.None));
		}

		public override void OnDeactivate(Character character, Goal parent)
		{
			// If the goal ends between the Equip and Unequip events, for example when interrupted,
			// the bottle is taken out of the hand here.
			if (character.EquipedItem == _drink)
				character.EquipedItem = null;
			base.OnDeactivate(character, parent);
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			if (SubGoal is UnequipAnim)
				return new AnimationGoal(Animation.Drink, Animation.None);
			return base.GetNextSubGoal(character, parent);
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			// Events raised during UnequipAnim are left to the base goal, so putting the old item
			// away never equips the drink.
			if (SubGoal is AnimationGoal && !(SubGoal is UnequipAnim))
			{
				switch (animEvent.EventType)
				{
					case AnimationEventType.Equip:
						character.EquipedItem = _drink;
						return true;
					case AnimationEventType.StartDrink:
						return true;
					case AnimationEventType.FinishDrink:
						ConsumeOne(character);
						return true;
					case AnimationEventType.Unequip:
						character.EquipedItem = null;
						return true;
				}
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}

		void ConsumeOne(Character character)
		{
			if (_drink == null)
				return;
			// Takes a single unit. When none is left the result is null and nothing is drunk.
			Equipment sip = character.Inventory.Take(character, _drink, 1);
			if (sip != null)
			{
				character.Drink(sip.GetWater(), true);
				sip.Delete();
			}
		}
	}
}
