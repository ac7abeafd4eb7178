namespace ZombieApocalypse
{
	/// <summary>
	/// One round of hammering at a construction site with the toolbox. The Build event puts one
	/// item of the first resource the site still lacks into it (from the builder's inventory) and
	/// trains construction.
	/// </summary>
	public class BuildAnim : AnimationGoal
	{
		public TileObject Building;

		public BuildAnim()
		{
		}

		public BuildAnim(TileObject building)
			: base(Animation.Attack, Animation.None)
		{
			this.Building = building;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.BuildAnim;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref this.Building);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			return this.Building != null && !this.Building.Deleted && this.Building.GetUnderConstructionInfo() != null
				&& character.EquipedItem is Toolbox && base.IsPossible(character, parent);
		}

		public override AnimationVariation GetVariationOverride()
		{
			return AnimationVariation.Hammer;
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			switch (animEvent.EventType)
			{
				case AnimationEventType.HammerSound:
					Session.Instance.SoundManager.PlaySound3D(SoundManager.HammerSound, character.Position);
					return true;

				case AnimationEventType.Build:
					AddResource(character);
					// The hammering loops; the round ends with the resource put in, so the build
					// goal can go on to the next one or finish the building.
					this.Finished = true;
					return true;
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}

		void AddResource(Character character)
		{
			UnderConstructionInfo info = this.Building.GetUnderConstructionInfo();
			Buildable buildable = Buildable.FindByType(this.Building.GetGameObjectType());
			if (info == null || buildable == null)
				return;
			for (int i = 0; i < buildable.Resources.Length; i++)
			{
				if (info.ResourcesUsed[i] >= buildable.Resources[i])
					continue;
				Equipment resource = character.Inventory.GetResourceOfType((ResourceType)i);
				if (resource == null)
					return;
				character.Inventory.UseItemOfType(character, resource.GetGameObjectType(), 1);
				info.ResourcesUsed[i]++;
				character.Skillset.AddProgress(character, SkillType.Construction, 5.0f);
				return;
			}
		}
	}
}
