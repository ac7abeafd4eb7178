namespace ZombieApocalypse
{
	/// <summary>
	/// One round of hammering at a building with the toolbox; RepairGoal spends the resources and
	/// applies the repair when it ends.
	/// </summary>
	public class RepairAnim : AnimationGoal
	{
		TileObject _building;

		public RepairAnim()
		{
		}

		public RepairAnim(TileObject building)
			: base(Animation.Repair, Animation.None)
		{
			_building = building;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.RepairAnim;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _building);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			return _building != null && !_building.IsDestroyed() && base.IsPossible(character, parent);
		}

		public override AnimationVariation GetVariationOverride()
		{
			return AnimationVariation.Hammer;
		}

		/// <summary>
		/// The character faces the building itself (TurnTo did that), not the goal's target.
		/// </summary>
		public override bool WantFaceTarget(Character character)
		{
			return false;
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			if (animEvent.EventType == AnimationEventType.HammerSound)
			{
				Session.Instance.SoundManager.PlaySound3D(SoundManager.HammerSound, character.Position);
				return true;
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}
	}
}
