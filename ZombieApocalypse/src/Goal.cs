using System;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Base of every AI goal. A character owns one top goal (Character.Goal) which is activated,
	/// updated every think and deactivated; state machine goals hold a chain of sub goals below it.
	/// Every goal has a parameterless constructor so a save can recreate it before Reflect runs.
	/// </summary>
	public abstract class Goal
	{
		/// <summary>
		/// Set when the goal is done (or has given up); the parent then moves on.
		/// </summary>
		public bool Finished;

		/// <summary>
		/// True when the target was chosen by the user (or the creator) and must not be replaced
		/// by the target inherited from the parent goal.
		/// </summary>
		public bool HasUserTarget;

		/// <summary>
		/// What this goal acts upon. Holding a target counts as one reference on it, so the
		/// character keeps remembering it while any goal uses it.
		/// </summary>
		public Target Target;

		/// <summary>
		/// Base priority given by a PrioritiserGoal through AddSubGoal; CalcPriority returns it.
		/// </summary>
		protected float _basePriority = 1.0f;

		public abstract GoalType GetGoalType();

		public virtual void Reflect(Reflector reflector, Character character)
		{
			reflector.Add(ref this.Finished);
			reflector.Add(ref this.HasUserTarget);
			reflector.Add(ref this._basePriority);
			reflector.Add(ref this.Target, character);
			// The reference count is runtime state: a loaded goal takes its reference again.
			if (reflector.IsDeserialising && this.Target != null)
				this.Target.RefCount++;
		}

		#region Target
		/// <summary>
		/// Replaces the target, moving this goal's reference from the old target to the new one.
		/// </summary>
		public void SetTarget(Character character, Goal parent, Target target)
		{
			if (this.Target == target)
				return;
			if (this.Target != null)
				this.Target.RefCount--;
			this.Target = target;
			if (this.Target != null)
				this.Target.RefCount++;
		}

		public bool IsTargetDeleted()
		{
			return this.Target == null || this.Target.Object == null || this.Target.Object.Deleted;
		}

		public Character GetTargetCharacter()
		{
			return this.Target != null ? this.Target.Object as Character : null;
		}
		#endregion

		#region Activation and update
		/// <summary>
		/// Clears Finished and, unless this goal has its own target, takes over the parent's.
		/// </summary>
		public virtual void OnActivate(Character character, Goal parent)
		{
			this.Finished = false;
			if (!this.HasUserTarget && parent != null)
				SetTarget(character, parent, parent.Target);
		}

		/// <summary>
		/// Gives back an inherited target; a user target stays so the goal can be activated again.
		/// </summary>
		public virtual void OnDeactivate(Character character, Goal parent)
		{
			if (!this.HasUserTarget)
				SetTarget(character, parent, null);
		}

		public virtual void Update(Character character, Goal parent)
		{
		}

		/// <summary>
		/// Runs before Update on the top goal: every goal in the active chain that is no longer
		/// possible is marked finished, so its parent replaces it during Update.
		/// </summary>
		public void PreUpdate(Character character, Goal parent)
		{
			Goal goalParent = parent;
			for (Goal goal = this; goal != null; goal = (goal as StateMachineGoal) != null ? (goal as StateMachineGoal).SubGoal : null)
			{
				if (!goal.Finished && !goal.IsPossible(character, goalParent))
					goal.Finished = true;
				goalParent = goal;
			}
		}

		/// <summary>
		/// Runs after Update on the top goal. The top goal has nobody to replace it, so once it
		/// finishes it is started over.
		/// </summary>
		public void PostUpdate(Character character, Goal parent)
		{
			if (parent == null && this.Finished && character.Goal == this)
			{
				OnDeactivate(character, parent);
				OnActivate(character, parent);
			}
		}

		public virtual bool IsPossible(Character character, Goal parent)
		{
			return true;
		}

		public virtual float CalcPriority(Character character, Goal parent)
		{
			return this._basePriority;
		}

		/// <summary>
		/// Used by PrioritiserGoal.AddSubGoal.
		/// </summary>
		public void SetBasePriority(float priority)
		{
			this._basePriority = priority;
		}
		#endregion

		#region Events
		/// <summary>
		/// Returns true if the event was handled and the character's default handling must not run.
		/// </summary>
		public virtual bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			return false;
		}

		public virtual void OnCollisionWithCharacter(Character character, Goal parent, Character other)
		{
		}

		public virtual void OnDamaged(Character character, Goal parent, Character source)
		{
		}

		public virtual void OnEncounterGate(Character character, Goal parent, Gate gate)
		{
		}

		public virtual void OnSpeechFinished(Character character, Goal parent, Speech speech, bool interrupted, Speech cont)
		{
		}

		public virtual void OnSpokenToStarted(Character character, Goal parent, Character speaker, Speech speech)
		{
		}

		/// <summary>
		/// Returns true if the goal takes the reply over (the speaker then waits for it).
		/// </summary>
		public virtual bool OnSpokenToFinished(Character character, Goal parent, Character speaker, Speech speech, bool interrupted, Speech cont)
		{
			return false;
		}

		public virtual void OnTargetStruggledFree(Character character, Goal parent, Character target)
		{
		}
		#endregion

		#region Queries
		public virtual bool AIOverridesControl(Character character)
		{
			return false;
		}

		public virtual Texture2D GetOverheadActionIcon()
		{
			return null;
		}

		public virtual MovementType GetMovementType()
		{
			return MovementType.Walk;
		}

		public virtual bool IsWateringPlant(Maize plant)
		{
			return false;
		}

		/// <summary>
		/// True while any goal of the active chain is one that must not be broken off: talking,
		/// interacting, fighting or being inside a building.
		/// </summary>
		public bool IsDoingSomethingTerriblyImportant()
		{
			for (Goal goal = this; goal != null; goal = (goal as StateMachineGoal) != null ? (goal as StateMachineGoal).SubGoal : null)
			{
				switch (goal.GetGoalType())
				{
					case GoalType.Conversation:
					case GoalType.SpeakToTarget:
					case GoalType.MoveToAndInteractGoal:
					case GoalType.Attack:
					case GoalType.RangedAttack:
					case GoalType.BiteTarget:
					case GoalType.EnterBuilding:
					case GoalType.LeaveBuilding:
					case GoalType.PanicGoal:
						return true;
				}
			}
			return false;
		}
		#endregion

		#region Leader commands
		public virtual void SetLeaderCommand(Character character, Goal parent, Goal command, TileObject target, bool fromPlayer)
		{
			ObeyLeaderGoal obeyLeader = GetObeyLeaderGoal();
			if (obeyLeader != null)
				obeyLeader.SetCommand(character, parent, command, target, fromPlayer);
		}

		public Goal GetLeaderCommand()
		{
			ObeyLeaderGoal obeyLeader = GetObeyLeaderGoal();
			return obeyLeader != null ? obeyLeader.Command : null;
		}

		public bool IsLeaderCommandFinished(Character character)
		{
			ObeyLeaderGoal obeyLeader = GetObeyLeaderGoal();
			return obeyLeader == null || obeyLeader.IsCommandFinished(character);
		}

		/// <summary>
		/// The goal that carries out leader commands: this one, or for a prioritiser one of its
		/// sub goals.
		/// </summary>
		public virtual ObeyLeaderGoal GetObeyLeaderGoal()
		{
			return this as ObeyLeaderGoal;
		}

		public virtual FollowGoal GetFollowGoal()
		{
			return this as FollowGoal;
		}
		#endregion

		/// <summary>
		/// Appends the goal chain, for example "SurvivorGoal > GatherGoal > MoveTo*" (* = finished).
		/// </summary>
		public void BuildDebugString(StringBuilder sb)
		{
			sb.Append(GetGoalType().ToString());
			if (this.Finished)
				sb.Append('*');
			StateMachineGoal stateMachineGoal = this as StateMachineGoal;
			if (stateMachineGoal != null && stateMachineGoal.SubGoal != null)
			{
				sb.Append(" > ");
				stateMachineGoal.SubGoal.BuildDebugString(sb);
			}
		}
	}
}
