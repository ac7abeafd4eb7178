using System;
using System.Collections.Generic;

namespace ZombieApocalypse
{
	/// <summary>
	/// A zombie with nobody alive to chase eats a body it knows of: walks onto it and eats
	/// (EatTargetCorpse) for a while, healing.
	/// </summary>
	public class FeedOnCorpse : StateMachineGoal
	{
		/// <summary>
		/// How long one meal lasts.
		/// </summary>
		static TimeSpan EatTime = TimeSpan.FromSeconds(15);

		/// <summary>
		/// Pause after a meal before the next.
		/// </summary>
		static TimeSpan TimeBetweenMeals = TimeSpan.FromSeconds(60);

		TimeSpan _eatStartTime;
		/// <summary>
		/// A year back, so the first meal is not held up.
		/// </summary>
		TimeSpan _lastMealTime = TimeSpan.FromDays(-365);

		public FeedOnCorpse()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.FeedOnCorpse;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _eatStartTime);
			reflector.Add(ref _lastMealTime);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			if (!this.Active && Session.Instance.Time - _lastMealTime < TimeBetweenMeals)
				return false;
			if (!character.InTerrain || this.Target == null && CalcBestTarget(character, parent) == null)
				return false;
			return base.IsPossible(character, parent);
		}

		/// <summary>
		/// The nearest dead body that is not turning (a dead zombie or a body without infection).
		/// </summary>
		public override Target CalcBestTarget(Character character, Goal parent)
		{
			if (this.Active && this.Target != null && !IsTargetDeleted())
				return this.Target;
			Target best = null;
			float bestDistSq = float.MaxValue;
			foreach (KeyValuePair<TileObject, Target> kvp in character.Targets)
			{
				Character body = kvp.Key as Character;
				if (body == null || body.Alive || body.Deleted || body.Disappeared || !body.InTerrain)
					continue;
				float distSq = (body.PosXZ - character.PosXZ).LengthSquared();
				if (distSq < bestDistSq)
				{
					best = kvp.Value;
					bestDistSq = distSq;
				}
			}
			return best;
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			SetSubGoal(character, parent, CalcNextStep(character));
		}

		Goal CalcNextStep(Character character)
		{
			Character body = GetTargetCharacter();
			if (body == null)
				return null;
			if (character.Tile != body.Tile)
				return new MoveTo(MovementType.Walk, body.Tile);
			_eatStartTime = Session.Instance.Time;
			return new EatTargetCorpse();
		}

		public override void Update(Character character, Goal parent)
		{
			// The eating loop ends when the meal is over.
			if (this.SubGoal is EatTargetCorpse && !this.SubGoal.Finished && Session.Instance.Time - _eatStartTime >= EatTime)
			{
				this.SubGoal.Finished = true;
				this.Finished = true;
				_lastMealTime = Session.Instance.Time;
			}
			base.Update(character, parent);
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			MoveTo move = this.SubGoal as MoveTo;
			if (move != null)
				return move.Success ? CalcNextStep(character) : null;
			return null;
		}
	}
}
