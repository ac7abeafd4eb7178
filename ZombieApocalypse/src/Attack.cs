using System;

namespace ZombieApocalypse
{
	/// <summary>
	/// Fights the goal's target until it is dead or out of reach: with a loaded gun (or ammo to
	/// reload it) as a ranged attack, otherwise with fists: run up to it, turn to it and punch.
	/// </summary>
	public class Attack : StateMachineGoal
	{
		/// <summary>
		/// Alternate between the two punches.
		/// </summary>
		bool _secondPunch;
		bool _secret;

		public Attack()
		{
		}

		public Attack(Character attacker, Character target, bool secret)
		{
			_secret = secret;
			SetTarget(attacker, null, attacker.GetOrCreateTarget(target));
			this.HasUserTarget = true;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.Attack;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _secondPunch);
			reflector.Add(ref _secret);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			Character target = GetTargetCharacter();
			if (target == null || IsTargetDeleted() || !target.Alive)
				return false;
			return base.IsPossible(character, parent);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			character.InCombat = true;
			SetSubGoal(character, parent, CalcNextStep(character));
		}

		public override void OnDeactivate(Character character, Goal parent)
		{
			character.InCombat = false;
			base.OnDeactivate(character, parent);
		}

		bool WantsToShoot(Character character)
		{
			Gun gun = character.EquipedItem as Gun;
			if (gun == null)
				gun = character.Inventory.GetBestGunForIdle(character);
			return gun != null && (gun.CurrentAmmo > 0 || character.Inventory.GetAmmoCountOfType(gun.GetAmmoType(), false) > 0);
		}

		Goal CalcNextStep(Character character)
		{
			Character target = GetTargetCharacter();
			if (target == null || !target.Alive)
				return null;

			if (WantsToShoot(character))
				return new RangedAttack(MovementType.Run, false, _secret, false);

			// Fists: put away whatever is held first.
			if (character.EquipedItem != null && character.EquipedItem.AnimationVariation != AnimationVariation.Default)
				return new UnequipAnim();
			if (!character.CanMeleeAttack(target))
			{
				if (!MoveAdjacentToTarget.IsNextTo(character, target))
					return new MoveAdjacentToTarget(MovementType.Run);
				return new TurnToTarget(0.2f);
			}
			_secondPunch = !_secondPunch;
			return new AnimationGoal(_secondPunch ? Animation.Attack2 : Animation.Attack, Animation.None);
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			MoveTo move = this.SubGoal as MoveTo;
			if (move != null && !move.Success)
				return null;
			// A ranged attack that gave up (no ammo left) ends the fight with fists.
			if (this.SubGoal is RangedAttack && WantsToShoot(character))
				return null;
			return CalcNextStep(character);
		}
	}
}
