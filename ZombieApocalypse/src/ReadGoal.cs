using System;

namespace ZombieApocalypse
{
	/// <summary>
	/// Puts away any held item, opens a book (ReadStart), reads for a while (ReadLoop) and closes
	/// it (ReadFinish); finishing reading uses the book up.
	/// </summary>
	public class ReadGoal : StateMachineGoal
	{
		/// <summary>
		/// How long the reading loop lasts.
		/// </summary>
		public static TimeSpan ReadTime = TimeSpan.FromSeconds(20);

		Equipment _book;
		TimeSpan _readStartTime;

		public ReadGoal()
		{
		}

		public ReadGoal(Equipment book)
		{
			_book = book;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.ReadGoal;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _book);
			reflector.Add(ref _readStartTime);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			if (character.EquipedItem != null)
				SetSubGoal(character, parent, new UnequipAnim());
			else
				SetSubGoal(character, parent, new AnimationGoal(Animation.ReadStart, Animation.None));
		}

		public override void Update(Character character, Goal parent)
		{
			base.Update(character, parent);
			// The loop animation never ends by itself: stop it once the reading time is over.
			AnimationGoal anim = SubGoal as AnimationGoal;
			if (anim != null && anim.Anim == Animation.ReadLoop && Session.Instance.Time - _readStartTime >= ReadTime)
				anim.Finished = true;
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			AnimationGoal anim = SubGoal as AnimationGoal;
			if (SubGoal is UnequipAnim)
				return new AnimationGoal(Animation.ReadStart, Animation.None);
			if (anim != null && anim.Anim == Animation.ReadStart)
			{
				_readStartTime = Session.Instance.Time;
				return new AnimationGoal(Animation.ReadLoop, Animation.None);
			}
			if (anim != null && anim.Anim == Animation.ReadLoop)
				return new AnimationGoal(Animation.ReadFinish, Animation.None);
			return base.GetNextSubGoal(character, parent);
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			if (animEvent.EventType == AnimationEventType.FinishReading)
			{
				if (_book != null)
				{
					Equipment read = character.Inventory.Take(character, _book, 1);
					if (read != null)
						read.Delete();
				}
				return true;
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}
	}
}
