using System;
using System.Collections.Generic;

namespace ZombieApocalypse
{
	/// <summary>
	/// Keeps a fixed list of candidate sub goals, each with a base priority, and every update runs
	/// the possible one with the highest CalcPriority. Goals raise their own priority while active
	/// to avoid flip-flopping. It never finishes on its own. Subclasses add their candidates in
	/// OnActivate (see ZombieGoal); the first update picks the goal to run, so activating (for
	/// example at the start of a new game) asks nothing of the candidates yet.
	/// </summary>
	public abstract class PrioritiserGoal : StateMachineGoal
	{
		public List<Goal> SubGoals = new List<Goal>();

		public void AddSubGoal(Goal goal, float priority)
		{
			goal.SetBasePriority(priority);
			this.SubGoals.Add(goal);
		}

		public Goal FindSubGoalByType(GoalType type)
		{
			for (int i = 0; i < this.SubGoals.Count; i++)
			{
				if (this.SubGoals[i].GetGoalType() == type)
					return this.SubGoals[i];
			}
			return null;
		}

		/// <summary>
		/// The candidate list is saved in full and the running goal as its index (-1 for none), so
		/// after loading SubGoal is the same object as the list entry.
		/// </summary>
		protected override void ReflectSubGoal(Reflector reflector, Character character)
		{
			int count = this.SubGoals.Count;
			reflector.Add(ref count);
			if (reflector.IsDeserialising)
			{
				this.SubGoals.Clear();
				for (int i = 0; i < count; i++)
				{
					Goal goal = null;
					reflector.Add(ref goal, character);
					this.SubGoals.Add(goal);
				}
			}
			else
			{
				for (int i = 0; i < count; i++)
				{
					Goal goal = this.SubGoals[i];
					reflector.Add(ref goal, character);
				}
			}

			int index = this.SubGoal != null ? this.SubGoals.IndexOf(this.SubGoal) : -1;
			reflector.Add(ref index);
			if (reflector.IsDeserialising)
				this.SubGoal = index >= 0 && index < this.SubGoals.Count ? this.SubGoals[index] : null;
		}

		/// <summary>
		/// The candidates are dropped: OnActivate adds them again.
		/// </summary>
		public override void OnDeactivate(Character character, Goal parent)
		{
			base.OnDeactivate(character, parent);
			this.SubGoals.Clear();
		}

		public override void Update(Character character, Goal parent)
		{
			// A finished goal ends first: it must then be possible afresh to start again (a goal
			// that stays possible while active would otherwise restart forever).
			if (this.SubGoal != null && this.SubGoal.Finished)
				SetSubGoal(character, parent, null);
			Goal best = SelectBestSubGoal(character);
			// A different winner replaces the running goal.
			if (best != null && best != this.SubGoal)
				SetSubGoal(character, parent, best);

			if (this.SubGoal != null && !this.SubGoal.Finished)
				this.SubGoal.Update(character, this);
		}

		/// <summary>
		/// The possible candidate with the highest priority; a priority of zero or less never runs.
		/// On a tie the running goal stays, otherwise the one added first wins.
		/// </summary>
		Goal SelectBestSubGoal(Character character)
		{
			Goal best = null;
			float bestPriority = 0.0f;
			for (int i = 0; i < this.SubGoals.Count; i++)
			{
				Goal goal = this.SubGoals[i];
				if (!goal.IsPossible(character, this))
					continue;
				float priority = goal.CalcPriority(character, this);
				if (priority > bestPriority || (priority == bestPriority && priority > 0.0f && goal == this.SubGoal))
				{
					best = goal;
					bestPriority = priority;
				}
			}
			return best;
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			return SelectBestSubGoal(character);
		}

		/// <summary>
		/// Being spoken to also reaches a conversation candidate that is not running, so it can
		/// start listening and replying.
		/// </summary>
		public override void OnSpokenToStarted(Character character, Goal parent, Character speaker, CoreLib.Speech speech)
		{
			base.OnSpokenToStarted(character, parent, speaker, speech);
			for (int i = 0; i < this.SubGoals.Count; i++)
			{
				if (this.SubGoals[i] is Conversation && this.SubGoals[i] != this.SubGoal)
					this.SubGoals[i].OnSpokenToStarted(character, this, speaker, speech);
			}
		}

		public override bool OnSpokenToFinished(Character character, Goal parent, Character speaker, CoreLib.Speech speech, bool interrupted, CoreLib.Speech cont)
		{
			bool willReply = base.OnSpokenToFinished(character, parent, speaker, speech, interrupted, cont);
			for (int i = 0; i < this.SubGoals.Count; i++)
			{
				if (this.SubGoals[i] is Conversation && this.SubGoals[i] != this.SubGoal)
					willReply |= this.SubGoals[i].OnSpokenToFinished(character, this, speaker, speech, interrupted, cont);
			}
			return willReply;
		}

		public override ObeyLeaderGoal GetObeyLeaderGoal()
		{
			for (int i = 0; i < this.SubGoals.Count; i++)
			{
				ObeyLeaderGoal obeyLeader = this.SubGoals[i] as ObeyLeaderGoal;
				if (obeyLeader != null)
					return obeyLeader;
			}
			return null;
		}

		public override FollowGoal GetFollowGoal()
		{
			for (int i = 0; i < this.SubGoals.Count; i++)
			{
				FollowGoal followGoal = this.SubGoals[i] as FollowGoal;
				if (followGoal != null)
					return followGoal;
			}
			return null;
		}
	}
}
