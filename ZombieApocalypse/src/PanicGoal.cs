/*
 * The goal is possible only while the character is burning, and it keeps the character flagged as
 * in combat while it is active. By default it plays a panic animation. Gaining a target switches
 * it to running away from the nearest enemy, unless the character limps. Losing the target
 * switches a flee back to the animation. Targets are scored by the seconds since the enemy was
 * last seen plus the walk time to its last-known position, and the lowest score wins.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	class PanicGoal : StateMachineGoal
	{
		//
		// Constructor
		//

		public PanicGoal()
		{
		}

		//
		// Goal interface
		//
		public override GoalType GetGoalType()
		{
			return GoalType.PanicGoal;
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);

			character.InCombat = true;

			// An existing sub-goal is kept on reactivation, so only a fresh activation starts the
			// animation.
			if (SubGoal == null)
			{
				SetSubGoal(character, parent, new AnimationGoal(Animation.Panic, Animation.CarryEquipment));
			}
		}

		public override void OnDeactivate(Character character, Goal parent)
		{
			character.InCombat = false;

			base.OnDeactivate(character, parent);
		}

		protected override void OnActivateTarget(Character character, Goal parent)
		{
			base.OnActivateTarget(character, parent);

			if (character.ShouldLimp())
			{
				SetSubGoal(character, parent, new AnimationGoal(Animation.Panic, Animation.CarryEquipment));
			}
			else
			{
				SetSubGoal(character, parent, new FleeFromTarget(MovementType.Run, 30));
			}
		}

		protected override void OnDeactivateTarget(Character character, Goal parent)
		{
			// Only a flee sub-goal is replaced, and an animation that is already running is left
			// alone.
			if (SubGoal is FleeFromTarget)
			{
				SetSubGoal(character, parent, new AnimationGoal(Animation.Panic, Animation.CarryEquipment));
			}

			base.OnDeactivateTarget(character, parent);
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			return new AnimationGoal(Animation.Panic, Animation.CarryEquipment);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			return character.IsBurning();
		}

		public override Target CalcBestTarget(Character character, Goal parent)
		{
			Target bestTarget = null;
			// The search starts near the float maximum, so any real score beats it. If there is no
			// living enemy, the result is null.
			float bestPriority = 1e+38f;

			foreach (KeyValuePair<TileObject, Target> kvp in character.Targets)
			{
				Target targetObject = kvp.Value;
				Character targetCharacter = targetObject.Object as Character;

				if (targetCharacter != null && targetCharacter.Alive && character.IsEnemy(targetObject.Object))
				{
					float distance = (MathUtil.ToXZ(targetObject.LastKnownPosition - character.Position)).Length();
					float timeToWaitUnsafe = (float)targetObject.TimeSinceLastVisible.TotalSeconds + distance / Character.WalkSpeed;

					if (targetObject == Target && Active)
					{
						// The current target gets a 25% discount while the goal is active, so a
						// rival must clearly beat it. Example: a current score of 4 becomes 3, and
						// a rival must score below 3 to take over.
						timeToWaitUnsafe *= 0.75f;
					}

					if (timeToWaitUnsafe < bestPriority)
					{
						bestTarget = targetObject;
						bestPriority = timeToWaitUnsafe;
					}
				}
			}

			return bestTarget;
		}
	}
}
