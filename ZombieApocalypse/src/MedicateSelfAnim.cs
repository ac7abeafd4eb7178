namespace ZombieApocalypse
{
	/// <summary>
	/// Injects a dose of insulin into oneself: the syringe is shown at the Equip events and one
	/// dose of the stack is used at the AdministerInjectionToSelf event.
	/// </summary>
	public class MedicateSelfAnim : AnimationGoal
	{
		Insulin _insulin;

		public MedicateSelfAnim()
		{
		}

		public MedicateSelfAnim(Insulin insulin)
			: base(Animation.AdministerInjectionToSelf, Animation.None)
		{
			_insulin = insulin;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.MedicateSelfAnim;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _insulin);
		}

		public override void OnDeactivate(Character character, Goal parent)
		{
			// The syringe never stays in the hand.
			if (character.EquipedItem == _insulin)
				character.EquipedItem = null;
			base.OnDeactivate(character, parent);
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			switch (animEvent.EventType)
			{
				case AnimationEventType.Equip:
					// First event takes the syringe out, the second puts it away.
					character.EquipedItem = character.EquipedItem == _insulin ? null : _insulin;
					return true;

				case AnimationEventType.AdministerInjectionToSelf:
					if (_insulin != null)
					{
						Equipment dose = character.Inventory.Take(character, _insulin, 1);
						if (dose != null)
						{
							character.InjectInsulin(Insulin.InjectionAmount);
							dose.Delete();
						}
					}
					return true;
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}
	}
}
