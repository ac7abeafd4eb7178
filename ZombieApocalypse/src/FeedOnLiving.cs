using System;
using System.Collections.Generic;

namespace ZombieApocalypse
{
	/// <summary>
	/// A zombie goes for the nearest living person it knows of: walks up to them and bites
	/// (BiteTarget). When the victim is already held by someone else it vents its frustration.
	/// </summary>
	public class FeedOnLiving : StateMachineGoal
	{
		/// <summary>
		/// People not seen for longer than this are forgotten as prey.
		/// </summary>
		static double ForgetSeconds = 10.0;

		public FeedOnLiving()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.FeedOnLiving;
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			if (!character.InTerrain || this.Target == null && CalcBestTarget(character, parent) == null)
				return false;
			return base.IsPossible(character, parent);
		}

		/// <summary>
		/// The prey that is quickest to reach: seconds since seen plus seconds to walk there. The
		/// current prey counts a quarter less, so the zombie does not dither.
		/// </summary>
		public override Target CalcBestTarget(Character character, Goal parent)
		{
			Target best = null;
			float bestScore = float.MaxValue;
			foreach (KeyValuePair<TileObject, Target> kvp in character.Targets)
			{
				Character prey = kvp.Key as Character;
				Target target = kvp.Value;
				if (prey == null || !prey.AliveAndNotZombie || prey.Disappeared || !prey.InTerrain || target.TimeSinceLastVisible.TotalSeconds > ForgetSeconds)
					continue;
				if (!character.IsEnemy(prey))
					continue;
				float score = (float)target.TimeSinceLastVisible.TotalSeconds + MathUtil.ToXZ(target.LastKnownPosition - character.Position).Length() / Character.WalkSpeed;
				if (target == this.Target && this.Active)
					score *= 0.75f;
				if (score < bestScore)
				{
					best = target;
					bestScore = score;
				}
			}
			return best;
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			character.InCombat = true;
			if (this.SubGoal == null)
				SetSubGoal(character, parent, CalcNextStep(character));
		}

		public override void OnDeactivate(Character character, Goal parent)
		{
			character.InCombat = false;
			base.OnDeactivate(character, parent);
		}

		/// <summary>
		/// New prey: go for it at once, unless in the middle of a bite.
		/// </summary>
		protected override void OnActivateTarget(Character character, Goal parent)
		{
			base.OnActivateTarget(character, parent);
			if (this.Active && !(this.SubGoal is BiteTarget))
				SetSubGoal(character, parent, CalcNextStep(character));
		}

		Goal CalcNextStep(Character character)
		{
			Character prey = GetTargetCharacter();
			if (prey == null || !prey.AliveAndNotZombie)
				return null;
			if (!MoveAdjacentToTarget.IsNextTo(character, prey))
				return new MoveAdjacentToTarget(MovementType.Walk);
			if (prey.InteractionCharacter != null && prey.InteractionCharacter != character)
				return new ZombieFrustrationGoal();
			return new BiteTarget();
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			MoveTo move = this.SubGoal as MoveTo;
			if (move != null && !move.Success)
				return new ZombieFrustrationGoal();
			return CalcNextStep(character);
		}
	}
}
