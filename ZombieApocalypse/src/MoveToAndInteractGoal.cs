using System;
using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// Walks up to the target character, faces it and does something to it: bandages it, injects
	/// an antigen, hands over all gold or all supplies, or hugs it (saying the hug speech), and
	/// for HugShoot shoots it during the hug. A price is paid by the target in gold.
	/// </summary>
	public class MoveToAndInteractGoal : StateMachineGoal
	{
		/// <summary>
		/// How long the hug lasts when no speech sets the pace.
		/// </summary>
		static TimeSpan HugTime = TimeSpan.FromSeconds(3);

		InteractionType _interaction;
		int _price;
		Speech _speech;
		TimeSpan _hugLoopStartTime;
		public bool Success;

		public MoveToAndInteractGoal()
		{
		}

		public MoveToAndInteractGoal(Character character, InteractionType interaction, int price, Speech speech = null)
		{
			_interaction = interaction;
			_price = price;
			_speech = speech;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.MoveToAndInteractGoal;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _interaction);
			reflector.Add(ref _price);
			reflector.Add(ref _speech);
			reflector.Add(ref _hugLoopStartTime);
			reflector.Add(ref this.Success);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			Character target = GetTargetCharacter();
			// A missing, deleted or dead target makes the goal impossible before any walking
			// starts.
			if (target == null || IsTargetDeleted() || !target.Alive)
				return false;
			return base.IsPossible(character, parent);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			// Reset on every activation, so a reactivated goal never reports an earlier result.
			this.Success = false;
			SetSubGoal(character, parent, new MoveAdjacentToTarget(MovementType.Walk));
		}

		public override void OnDeactivate(Character character, Goal parent)
		{
			Character target = GetTargetCharacter();
			// Runs however the goal stops, including before the hug began or after a refused hug.
			// After a completed hug, GetNextSubGoal has already called OnHugFinished, so the
			// target gets a second call.
			if (target != null && (_interaction == InteractionType.Hug || _interaction == InteractionType.HugShoot))
				target.OnHugFinished(character);
			base.OnDeactivate(character, parent);
		}

		bool IsHug()
		{
			return _interaction == InteractionType.Hug || _interaction == InteractionType.HugShoot;
		}

		Goal CreateInteraction(Character character)
		{
			switch (_interaction)
			{
				case InteractionType.ApplyBandage:
					return new AnimationGoal(Animation.ApplyBandage, Animation.None);
				case InteractionType.GiveGreenAntigen:
				case InteractionType.GiveBlueAntigen:
				case InteractionType.GiveRedAntigen:
					return new AnimationGoal(Animation.AdministerInjection, Animation.None);
				case InteractionType.GiveAllGold:
				case InteractionType.GiveAllSupplies:
					return new AnimationGoal(Animation.Scavenge, Animation.None);
				default:
					{
						Character target = GetTargetCharacter();
						// The target can refuse. The null then ends the goal with no animation,
						// and Success stays false.
						if (!target.OnHugStarted(character))
							return null;
						// The speech starts with the hug. While the character is still saying it,
						// Update keeps HugLoop running.
						if (_speech != null)
							character.Speak(_speech, target);
						return new AnimationGoal(Animation.HugStart, Animation.None);
					}
			}
		}

		public override void Update(Character character, Goal parent)
		{
			// The hug goes on while the hug speech lasts, or a few seconds without one.
			AnimationGoal anim = this.SubGoal as AnimationGoal;
			if (anim != null && anim.Anim == Animation.HugLoop && !anim.Finished)
			{
				bool speaking = _speech != null && character.Speaking == _speech;
				// _hugLoopStartTime is set when HugStart ends, so the 3 seconds count from the
				// loop. A speech still playing at 3 s holds the loop until it ends.
				if (!speaking && Session.Instance.Time - _hugLoopStartTime >= HugTime)
					anim.Finished = true;
			}
			base.Update(character, parent);
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			MoveAdjacentToTarget move = this.SubGoal as MoveAdjacentToTarget;
			// If the target could not be reached, the goal ends without interacting.
			if (move != null)
				return move.Success ? new TurnToTarget(0.1f) : null;
			if (this.SubGoal is TurnToTarget)
				return CreateInteraction(character);

			AnimationGoal anim = this.SubGoal as AnimationGoal;
			// Non-hug interactions end after their single animation. Their event handlers set
			// Success only if the item was there to give.
			if (anim != null && IsHug())
			{
				if (anim.Anim == Animation.HugStart)
				{
					_hugLoopStartTime = Session.Instance.Time;
					return new AnimationGoal(Animation.HugLoop, Animation.None);
				}
				// The loop leads to HugShoot or HugFinish. Whichever it is, its end finishes the
				// hug and counts as success.
				if (anim.Anim == Animation.HugLoop)
					return new AnimationGoal(_interaction == InteractionType.HugShoot ? Animation.HugShoot : Animation.HugFinish, Animation.None);
				GetTargetCharacter().OnHugFinished(character);
				this.Success = true;
			}
			return null;
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			Character target = GetTargetCharacter();
			// Only animation sub-goals act on events, so events raised while walking or turning
			// reach the base goal.
			if (target != null && this.SubGoal is AnimationGoal)
			{
				switch (animEvent.EventType)
				{
					case AnimationEventType.ApplyBandage:
						ApplyBandage(character, target);
						return true;
					case AnimationEventType.AdministerInjection:
						GiveAntigen(character, target);
						return true;
					case AnimationEventType.Take:
						GiveItems(character, target);
						return true;
					case AnimationEventType.Equip:
						// For HugShoot, the best idle gun goes in hand unless a gun is held
						// already. The Fire event below fires whatever Gun is held, and nothing if
						// none is.
						if (_interaction == InteractionType.HugShoot && !(character.EquipedItem is Gun))
							character.EquipedItem = character.Inventory.GetBestGunForIdle(character);
						return true;
					case AnimationEventType.Fire:
						{
							Gun gun = character.EquipedItem as Gun;
							if (gun != null)
								gun.OnFired(character, this.Target, false, true, false);
							return true;
						}
				}
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}

		void ApplyBandage(Character character, Character target)
		{
			// The highest level carried is used. A negative level skips the search, and the
			// bandage stays null.
			int level = character.Inventory.FindHighestBandageLevel();
			Equipment bandage = null;
			for (int i = 0; i < character.Inventory.Count && level >= 0; i++)
			{
				Equipment item = character.Inventory.GetItem(i);
				if (item.GetBandageLevel() == level)
				{
					bandage = item;
					break;
				}
			}
			if (bandage == null)
				return;
			Equipment used = character.Inventory.Take(character, bandage, 1);
			if (used == null)
				return;
			used.Delete();
			target.ApplyBandage(character, true, level);
			TakePayment(character, target);
			// A price of zero or less records the free memory.
			Memory.OnMemorableEvent(_price > 0 ? MemoryType.Bandaged : MemoryType.BandagedForFree, character, target, 1.0f, false);
			this.Success = true;
		}

		void GiveAntigen(Character character, Character target)
		{
			// Any interaction other than green or blue counts as red.
			InfectionType type = _interaction == InteractionType.GiveGreenAntigen ? InfectionType.Green :
				_interaction == InteractionType.GiveBlueAntigen ? InfectionType.Blue : InfectionType.Red;
			Antigen antigen = character.Inventory.GetAntigen(type);
			if (antigen == null)
				return;
			Equipment used = character.Inventory.Take(character, antigen, 1);
			if (used == null)
				return;
			used.Delete();
			target.InjectAntigen(character, type);
			TakePayment(character, target);
			this.Success = true;
		}

		/// <summary>
		/// The target pays the price in gold, as much of it as it has.
		/// </summary>
		void TakePayment(Character character, Character target)
		{
			// Zero or negative prices take nothing. A target without gold pays nothing and owes
			// nothing.
			if (_price <= 0)
				return;
			Equipment gold = target.Inventory.GetGold();
			if (gold == null)
				return;
			// The target pays what it can. For example, a price of 50 with 30 gold held takes 30.
			int amount = Math.Min(_price, gold.Amount);
			Session.Instance.Hud.NotificationManager.AddEquipmentNotification(target, character, gold, amount);
			character.Inventory.Add(character, target.Inventory.Take(target, gold, amount), null);
		}

		void GiveItems(Character character, Character target)
		{
			if (_interaction == InteractionType.GiveAllGold)
			{
				Equipment gold = character.Inventory.GetGold();
				if (gold != null)
				{
					Session.Instance.Hud.NotificationManager.AddEquipmentNotification(character, target, gold, gold.Amount);
					target.Inventory.Add(target, character.Inventory.Take(character, gold, gold.Amount), character);
					this.Success = true;
				}
				return;
			}

			// All supplies: everything but what is in the hand.
			for (int i = character.Inventory.Count - 1; i >= 0; i--)
			{
				// The loop counts down because taking a whole stack may remove it from the list,
				// and that would shift the indexes still to be visited.
				Equipment item = character.Inventory.GetItem(i);
				if (item == character.EquipedItem)
					continue;
				Session.Instance.Hud.NotificationManager.AddEquipmentNotification(character, target, item, item.Amount);
				target.Inventory.Add(target, character.Inventory.Take(character, item, item.Amount), character);
				// Set once any item is handed over. With nothing to give, Success stays false.
				this.Success = true;
			}
		}
	}
}
