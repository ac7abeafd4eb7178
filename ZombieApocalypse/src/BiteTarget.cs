using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// A zombie grabs and bites the goal's target: StartBiteTarget slides it into place,
	/// PrepareBiteTarget and LoopBiteTarget hold it there while the loop's Bite events hurt the
	/// victim, until the victim dies (FinishBiteTarget) or struggles free (FailBiteTarget).
	/// </summary>
	public class BiteTarget : StateMachineGoal
	{
		/// <summary>
		/// Distance between victim and zombie while biting.
		/// </summary>
		static float BiteDist = 0.6f;
		static float JumpBiteDist = 0.8f;

		public BiteTarget()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.BiteTarget;
		}

		/// <summary>
		/// Where the zombie stands while biting: next to the victim, on the side it came from.
		/// </summary>
		public static Vector3 GetPosForBitingAnimation(Character zombie, Character target, bool fromJumping)
		{
			if (target == null)
				return zombie.Position;
			Vector2 dir = zombie.PosXZ - target.PosXZ;
			if (dir.LengthSquared() < 1e-6f)
				dir = MathUtil.ToXZ(target.Forward);
			dir.Normalize();
			dir *= fromJumping ? JumpBiteDist : BiteDist;
			Vector3 pos = target.Position;
			return new Vector3(pos.X + dir.X, pos.Y, pos.Z + dir.Y);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			Character victim = GetTargetCharacter();
			if (victim == null || IsTargetDeleted())
				return false;
			return base.IsPossible(character, parent);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			Character victim = GetTargetCharacter();
			if (victim == null || !victim.Alive || !victim.OnZombieBiteStarted(character, false))
			{
				this.Finished = true;
				return;
			}
			SetSubGoal(character, parent, new StartBiteTarget(false));
		}

		public override void OnDeactivate(Character character, Goal parent)
		{
			// Cut short: let the victim go.
			Character victim = GetTargetCharacter();
			if (victim != null && victim.InteractionCharacter == character && !(this.SubGoal is FinishBiteTarget))
				victim.OnZombieBiteCancelled(character);
			base.OnDeactivate(character, parent);
		}

		public override void Update(Character character, Goal parent)
		{
			if (this.SubGoal is LoopBiteTarget && !this.SubGoal.Finished)
			{
				Character victim = GetTargetCharacter();
				if (victim == null || !victim.Alive)
					SetSubGoal(character, parent, new FinishBiteTarget(false));
				else if (victim.InteractionCharacter != character)
					SetSubGoal(character, parent, new FailBiteTarget(false));
			}
			base.Update(character, parent);
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			if (this.SubGoal is StartBiteTarget)
				return new PrepareBiteTarget(false);
			if (this.SubGoal is PrepareBiteTarget)
				return new LoopBiteTarget(false);
			return null;
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			Character victim = GetTargetCharacter();
			if (victim != null)
			{
				switch (animEvent.EventType)
				{
					case AnimationEventType.BiteLoopStart:
						victim.OnZombieBiteLoopStart(character);
						return true;
					case AnimationEventType.Bite:
						victim.OnZombieBite(character);
						return true;
					case AnimationEventType.BiteLoopEnd:
						victim.OnZombieBiteLoopEnd(character);
						return true;
				}
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}

		public override void OnTargetStruggledFree(Character character, Goal parent, Character target)
		{
			if (target == GetTargetCharacter() && !(this.SubGoal is FailBiteTarget))
				SetSubGoal(character, parent, new FailBiteTarget(false));
		}
	}

	/// <summary>
	/// Third stage: the biting loop, holding the zombie at the biting position. It runs until
	/// BiteTarget ends it.
	/// </summary>
	public class LoopBiteTarget : AnimationGoal
	{
		bool _fromJumping;

		public LoopBiteTarget()
		{
		}

		public LoopBiteTarget(bool fromJumping)
			: base(fromJumping ? Animation.ZombieJumpBiteLoop : Animation.ZombieBiteLoop, Animation.None)
		{
			_fromJumping = fromJumping;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _fromJumping);
		}

		public override GoalType GetGoalType()
		{
			return GoalType.LoopBiteTarget;
		}

		public override void OnActivate(Character character, Goal parent)
		{
			_interactionCharacter = GetTargetCharacter();
			base.OnActivate(character, parent);
		}

		public override void Update(Character character, Goal parent)
		{
			base.Update(character, parent);
			character.SetPosition(BiteTarget.GetPosForBitingAnimation(character, GetTargetCharacter(), _fromJumping));
		}

		/// <summary>
		/// The loop goes round until BiteTarget decides.
		/// </summary>
		public override void OnAnimationFinished(Character character, Goal parent)
		{
		}
	}
}
