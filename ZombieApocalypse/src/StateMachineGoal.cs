using System;
using CoreLib;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A goal that runs one sub goal at a time. When the sub goal finishes, GetNextSubGoal picks
	/// the next one from the finished one; when it returns null this goal finishes. The target is
	/// re-evaluated every update through CalcBestTarget, with OnDeactivateTarget/OnActivateTarget
	/// called when it changes.
	/// </summary>
	public abstract class StateMachineGoal : Goal
	{
		public bool Active;
		public Goal SubGoal;

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref this.Active);
			ReflectSubGoal(reflector, character);
		}

		/// <summary>
		/// Saves the running sub goal; a prioritiser saves it as an index into its list instead.
		/// </summary>
		protected virtual void ReflectSubGoal(Reflector reflector, Character character)
		{
			reflector.Add(ref this.SubGoal, character);
		}

		/// <summary>
		/// Deactivates the current sub goal and activates the new one, with this goal as its parent.
		/// Setting the same goal again restarts it.
		/// </summary>
		public void SetSubGoal(Character character, Goal parent, Goal subGoal)
		{
			if (this.SubGoal != null)
				this.SubGoal.OnDeactivate(character, this);
			this.SubGoal = subGoal;
			if (this.SubGoal != null)
				this.SubGoal.OnActivate(character, this);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			this.Active = true;
			UpdateTarget(character, parent);
		}

		public override void OnDeactivate(Character character, Goal parent)
		{
			SetSubGoal(character, parent, null);
			if (this.Target != null && !this.HasUserTarget)
				OnDeactivateTarget(character, parent);
			this.Active = false;
			base.OnDeactivate(character, parent);
		}

		public override void Update(Character character, Goal parent)
		{
			base.Update(character, parent);
			UpdateTarget(character, parent);

			if (this.SubGoal != null && !this.SubGoal.Finished)
				this.SubGoal.Update(character, this);

			if (this.Finished)
				return;

			if (this.SubGoal == null || this.SubGoal.Finished)
			{
				Goal next = GetNextSubGoal(character, parent);
				if (next != null)
					SetSubGoal(character, parent, next);
				else
					this.Finished = true;
			}
		}

		/// <summary>
		/// Called when the running sub goal has finished (or there is none). Null ends this goal.
		/// </summary>
		protected virtual Goal GetNextSubGoal(Character character, Goal parent)
		{
			return null;
		}

		#region Target selection
		/// <summary>
		/// The target this goal should act on; by default the one it already has.
		/// </summary>
		public virtual Target CalcBestTarget(Character character, Goal parent)
		{
			return this.Target;
		}

		void UpdateTarget(Character character, Goal parent)
		{
			Target best = CalcBestTarget(character, parent);
			if (best == this.Target)
				return;
			if (this.Target != null)
				OnDeactivateTarget(character, parent);
			SetTarget(character, parent, best);
			if (best != null)
				OnActivateTarget(character, parent);
		}

		/// <summary>
		/// A new target was chosen: a running sub goal without a target of its own follows it.
		/// </summary>
		protected virtual void OnActivateTarget(Character character, Goal parent)
		{
			if (this.SubGoal != null && !this.SubGoal.HasUserTarget)
				this.SubGoal.SetTarget(character, this, this.Target);
		}

		/// <summary>
		/// The target is being dropped: a running sub goal without a target of its own lets go too.
		/// </summary>
		protected virtual void OnDeactivateTarget(Character character, Goal parent)
		{
			if (this.SubGoal != null && !this.SubGoal.HasUserTarget)
				this.SubGoal.SetTarget(character, this, null);
		}
		#endregion

		#region Forwarding to the running sub goal
		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			return this.SubGoal != null && this.SubGoal.OnAnimationEvent(character, this, animEvent);
		}

		public override void OnCollisionWithCharacter(Character character, Goal parent, Character other)
		{
			if (this.SubGoal != null)
				this.SubGoal.OnCollisionWithCharacter(character, this, other);
		}

		public override void OnDamaged(Character character, Goal parent, Character source)
		{
			if (this.SubGoal != null)
				this.SubGoal.OnDamaged(character, this, source);
		}

		public override void OnEncounterGate(Character character, Goal parent, Gate gate)
		{
			if (this.SubGoal != null)
				this.SubGoal.OnEncounterGate(character, this, gate);
		}

		public override void OnSpeechFinished(Character character, Goal parent, Speech speech, bool interrupted, Speech cont)
		{
			if (this.SubGoal != null)
				this.SubGoal.OnSpeechFinished(character, this, speech, interrupted, cont);
		}

		public override void OnSpokenToStarted(Character character, Goal parent, Character speaker, Speech speech)
		{
			if (this.SubGoal != null)
				this.SubGoal.OnSpokenToStarted(character, this, speaker, speech);
		}

		public override bool OnSpokenToFinished(Character character, Goal parent, Character speaker, Speech speech, bool interrupted, Speech cont)
		{
			return this.SubGoal != null && this.SubGoal.OnSpokenToFinished(character, this, speaker, speech, interrupted, cont);
		}

		public override void OnTargetStruggledFree(Character character, Goal parent, Character target)
		{
			if (this.SubGoal != null)
				this.SubGoal.OnTargetStruggledFree(character, this, target);
		}

		public override bool AIOverridesControl(Character character)
		{
			return this.SubGoal != null && this.SubGoal.AIOverridesControl(character);
		}

		public override Texture2D GetOverheadActionIcon()
		{
			return this.SubGoal != null ? this.SubGoal.GetOverheadActionIcon() : null;
		}

		public override bool IsWateringPlant(Maize plant)
		{
			return this.SubGoal != null && this.SubGoal.IsWateringPlant(plant);
		}
		#endregion
	}
}
