using System;

namespace ZombieApocalypse
{
	/// <summary>
	/// Shoots the goal's target dead: takes out the best gun, gets within its range and sight,
	/// aims, fires, reloads when empty and repeats until the target is dead or gone. An
	/// assassination aims without waiting for accuracy; a secret one is not remembered by
	/// witnesses.
	/// </summary>
	public class RangedAttack : StateMachineGoal
	{
		MovementType _movementType = MovementType.Run;
		bool _assassinate;
		bool _secret;
		/// <summary>
		/// Stop after one shot instead of carrying on until the target is dead.
		/// </summary>
		bool _singleShot;

		public RangedAttack()
		{
		}

		public RangedAttack(MovementType movementType, bool assassinate, bool secret, bool singleShot)
		{
			_movementType = movementType;
			_assassinate = assassinate;
			_secret = secret;
			_singleShot = singleShot;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.RangedAttack;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _movementType);
			reflector.Add(ref _assassinate);
			reflector.Add(ref _secret);
			reflector.Add(ref _singleShot);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			Character target = GetTargetCharacter();
			if (target == null || IsTargetDeleted() || !target.Alive)
				return false;
			if (!(character.EquipedItem is Gun) && character.Inventory.GetBestGunForIdle(character) == null)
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

		Goal CalcNextStep(Character character)
		{
			Character target = GetTargetCharacter();
			if (target == null || !target.Alive)
				return null;

			Gun gun = character.EquipedItem as Gun;
			if (gun == null)
			{
				Gun best = character.Inventory.GetBestGunForIdle(character);
				return best != null ? new Equip(best) : null;
			}
			if (gun.CurrentAmmo <= 0)
			{
				if (character.IsControllableByPlayer() && character.Inventory.GetAmmoCountOfType(gun.GetAmmoType(), false) <= 0)
					return null;
				return new ReloadAnim();
			}

			float range = gun.GetRangeIncludingEffects(character);
			if ((target.PosXZ - character.PosXZ).LengthSquared() > range * range
				|| !target.IsVisible(character.EyePosition, character.Forward, range + 1.0f))
				return new MoveWithinRangeAndSightOfTarget(_movementType, range);
			return new AimAnim(_assassinate);
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			AimAnim aim = this.SubGoal as AimAnim;
			if (aim != null && aim.Success)
				return new AttackAnim(_assassinate, _secret);

			if (this.SubGoal is AttackAnim && _singleShot)
				return null;

			MoveTo move = this.SubGoal as MoveTo;
			if (move != null && !move.Success)
				return null;

			return CalcNextStep(character);
		}

		public override MovementType GetMovementType()
		{
			return _movementType;
		}
	}
}
