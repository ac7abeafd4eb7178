namespace ZombieApocalypse
{
	/// <summary>
	/// Puts an item in the character's hand: first puts away whatever else is held (Unequip
	/// animation), then plays the item's Equip animation, which hands it over at its Equip event.
	/// Items without an animation variation are swapped at once.
	/// </summary>
	public class Equip : AnimationGoal
	{
		public Equipment Item;
		bool _unequipping;

		public Equip()
		{
		}

		public Equip(Equipment item)
			: base(Animation.Equip, Animation.None)
		{
			this.Item = item;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.Equip;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref this.Item);
			reflector.Add(ref _unequipping);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			// The item must still be ours (it may have been dropped or used up).
			if (this.Item == null)
				return false;
			if (character.EquipedItem == this.Item)
				return true;
			for (int i = 0; i < character.Inventory.Count; i++)
			{
				if (character.Inventory.GetItem(i) == this.Item)
					return true;
			}
			return false;
		}

		public override void OnActivate(Character character, Goal parent)
		{
			_unequipping = false;
			_anim = Animation.Equip;
			if (character.EquipedItem == this.Item)
			{
				base.OnActivate(character, parent);
				this.Finished = true;
				return;
			}

			Equipment held = character.EquipedItem;
			if (held != null && held.AnimationVariation != AnimationVariation.Default)
			{
				_unequipping = true;
				_anim = Animation.Unequip;
			}
			else
			{
				character.EquipedItem = null;
				if (this.Item.AnimationVariation == AnimationVariation.Default)
				{
					// Nothing to animate: just hold it.
					TakeInHand(character);
					base.OnActivate(character, parent);
					this.Finished = true;
					return;
				}
			}
			base.OnActivate(character, parent);
		}

		public override AnimationVariation GetVariationOverride()
		{
			// While putting away, the held item's own variation applies.
			return _unequipping ? AnimationVariation.Count : this.Item.AnimationVariation;
		}

		public override void OnAnimationFinished(Character character, Goal parent)
		{
			if (_unequipping)
			{
				// Put away: now take the new item out.
				_unequipping = false;
				character.EquipedItem = null;
				if (this.Item.AnimationVariation == AnimationVariation.Default)
				{
					TakeInHand(character);
					this.Finished = true;
					return;
				}
				_anim = Animation.Equip;
				_animStarted = false;
				return;
			}

			// The animation may end without its event having fired (blended out early).
			if (character.EquipedItem != this.Item)
				TakeInHand(character);
			base.OnAnimationFinished(character, parent);
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			switch (animEvent.EventType)
			{
				case AnimationEventType.Unequip:
					if (_unequipping)
					{
						if (character.EquipedItem as Gun != null)
							Session.Instance.SoundManager.PlaySound3D(SoundManager.GunUnequipSound, character.Position);
						character.EquipedItem = null;
						return true;
					}
					break;

				case AnimationEventType.Equip:
					if (!_unequipping)
					{
						TakeInHand(character);
						if (this.Item as Gun != null)
							Session.Instance.SoundManager.PlaySound3D(SoundManager.GunCockSound, character.Position);
						return true;
					}
					break;
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}

		void TakeInHand(Character character)
		{
			character.EquipedItem = this.Item;
			character.DesiredEquipedWeaponType = this.Item.GetGameObjectType();
		}
	}
}
