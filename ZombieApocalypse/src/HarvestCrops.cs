namespace ZombieApocalypse
{
	/// <summary>
	/// Walks up to a ripe maize plant, faces it and picks as many ears of corn as the character
	/// can carry (HarvestCropsAnim). Success when any corn was picked.
	/// </summary>
	public class HarvestCrops : StateMachineGoal
	{
		MovementType _movementType = MovementType.Walk;
		/// <summary>
		/// The plant given at construction; it becomes the target on activation unless the
		/// command already got it as its target.
		/// </summary>
		Maize _plant;
		public bool Success;

		public HarvestCrops()
		{
		}

		public HarvestCrops(Maize plant)
		{
			_plant = plant;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.HarvestCrops;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _movementType);
			reflector.Add(ref _plant);
			reflector.Add(ref this.Success);
		}

		Maize GetPlant()
		{
			return this.Target != null ? this.Target.Object as Maize : _plant;
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			Maize plant = GetPlant();
			if (plant == null || plant.Deleted || !plant.CanBeHarvested())
				return false;
			return base.IsPossible(character, parent);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			if (this.Target == null && _plant != null)
			{
				SetTarget(character, parent, character.GetOrCreateTarget(_plant));
				this.HasUserTarget = true;
			}
			base.OnActivate(character, parent);
			this.Success = false;
			SetSubGoal(character, parent, new MoveAdjacentToTarget(_movementType));
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			MoveAdjacentToTarget move = this.SubGoal as MoveAdjacentToTarget;
			if (move != null)
				return move.Success ? new TurnToTarget(0.1f) : null;
			if (this.SubGoal is TurnToTarget)
				return new HarvestCropsAnim();
			HarvestCropsAnim anim = this.SubGoal as HarvestCropsAnim;
			if (anim != null)
				this.Success = anim.Success;
			return null;
		}

		public override MovementType GetMovementType()
		{
			return _movementType;
		}
	}

	/// <summary>
	/// Picks corn from the target plant at the HarvestCrops event, as much as fits in the
	/// character's inventory.
	/// </summary>
	public class HarvestCropsAnim : AnimationGoal
	{
		public bool Success;

		public HarvestCropsAnim()
			: base(Animation.HarvestCrops, Animation.None)
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.HarvestCropsAnim;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref this.Success);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			return !IsTargetDeleted() && base.IsPossible(character, parent);
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			if (animEvent.EventType == AnimationEventType.HarvestCrops)
			{
				Maize plant = this.Target != null ? this.Target.Object as Maize : null;
				if (plant != null && !plant.Deleted)
				{
					EarOfCorn corn = plant.Harvest(character.GetAvailableInventorySpace());
					if (corn != null)
					{
						corn.Init();
						character.Inventory.Add(character, corn);
						plant.Tend(character);
						this.Success = true;
					}
				}
				return true;
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}
	}
}
