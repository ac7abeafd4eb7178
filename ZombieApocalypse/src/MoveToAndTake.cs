using System;

namespace ZombieApocalypse
{
	/// <summary>
	/// Walks up to a building or corpse, faces it and scavenges: at the Take event up to the
	/// wanted amount of the item's type moves from its inventory into the character's, as much as
	/// the character can carry (unless weight is ignored).
	/// </summary>
	public class MoveToAndTake : StateMachineGoal
	{
		GameObjectType _itemType;
		int _amount;
		bool _ignoreWeight;
		MovementType _movementType = MovementType.Walk;

		public int AmountRetrieved;
		public bool SuccessfullyReachedDestination;

		public MoveToAndTake()
		{
		}

		public MoveToAndTake(Character character, BasicModelObject from, Equipment item, int amount, bool ignoreWeight, MovementType movementType = MovementType.None)
		{
			_itemType = item.GetGameObjectType();
			// At least one: a repair asks for the capture cost, 0 for a well or a fence.
			_amount = Math.Max(1, amount);
			_ignoreWeight = ignoreWeight;
			if (movementType != MovementType.None)
				_movementType = movementType;
			SetTarget(character, null, character.GetOrCreateTarget(from));
			this.HasUserTarget = true;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.MoveToAndTake;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _itemType);
			reflector.Add(ref _amount);
			reflector.Add(ref _ignoreWeight);
			reflector.Add(ref _movementType);
			reflector.Add(ref this.AmountRetrieved);
			reflector.Add(ref this.SuccessfullyReachedDestination);
		}

		BasicModelObject GetSource()
		{
			return this.Target != null ? this.Target.Object as BasicModelObject : null;
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			if (IsTargetDeleted())
				return false;
			return base.IsPossible(character, parent);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			this.AmountRetrieved = 0;
			this.SuccessfullyReachedDestination = false;
			SetSubGoal(character, parent, new MoveAdjacentToTarget(_movementType));
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			MoveAdjacentToTarget move = SubGoal as MoveAdjacentToTarget;
			if (move != null)
			{
				if (!move.Success)
					return null;
				this.SuccessfullyReachedDestination = true;
				return new TurnToTarget(0.1f);
			}

			if (SubGoal is TurnToTarget)
			{
				// A corpse is searched crouching, a building or container standing.
				Character corpse = GetSource() as Character;
				return new AnimationGoal(corpse != null ? Animation.ScavengeCorpse : Animation.Scavenge, Animation.None);
			}

			return null;
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			if (animEvent.EventType == AnimationEventType.Take && SubGoal is AnimationGoal)
			{
				TakeItems(character);
				return true;
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}

		void TakeItems(Character character)
		{
			BasicModelObject source = GetSource();
			if (source == null)
				return;
			EquipmentContainer inventory = source.GetInventory();
			while (this.AmountRetrieved < _amount)
			{
				Equipment item = inventory.FindItemOfType(_itemType);
				if (item == null)
					break;

				int count = Math.Min(_amount - this.AmountRetrieved, item.Amount);
				if (!_ignoreWeight && item.GetWeight() > 0.0f)
					count = Math.Min(count, (int)(character.GetAvailableInventorySpace() / item.GetWeight()));
				if (count <= 0)
					break;

				Equipment taken = inventory.Take(source, item, count);
				if (taken == null)
					break;
				character.Inventory.Add(character, taken);
				this.AmountRetrieved += count;
			}
		}

		public override MovementType GetMovementType()
		{
			return _movementType;
		}
	}
}
