namespace ZombieApocalypse
{
	/// <summary>
	/// Pours the equipped watering can over the plant on a tile: the can's Use animation, with the
	/// water going into the plant at the WaterPlantsEnd event. Success when any water went in.
	/// </summary>
	public class WaterPlantAnim : AnimationGoal
	{
		TerrainCoord _tile;
		public bool Success;

		public WaterPlantAnim()
		{
		}

		public WaterPlantAnim(TerrainCoord tile)
			: base(Animation.Attack, Animation.None)
		{
			_tile = tile;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.WaterPlantAnim;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _tile);
			reflector.Add(ref this.Success);
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			return character.EquipedItem is WateringCan && base.IsPossible(character, parent);
		}

		public override AnimationVariation GetVariationOverride()
		{
			return AnimationVariation.WateringCan;
		}

		public override bool WantFaceTarget(Character character)
		{
			return false;
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			switch (animEvent.EventType)
			{
				case AnimationEventType.WaterPlantsStart:
					return true;

				case AnimationEventType.WaterPlantsEnd:
					{
						WateringCan can = character.EquipedItem as WateringCan;
						Maize plant = Terrain.Instance.GetPlant(_tile.X, _tile.Y);
						if (can != null && plant != null && can.Water > 0.0f)
						{
							// Only what the plant can still take (up to a day's water) leaves the can.
							float amount = System.Math.Min(can.Water, 1.0f - plant.Moisture);
							if (amount > 0.0f)
							{
								plant.Water(amount);
								can.Water -= amount;
								plant.Tend(character);
								this.Success = true;
							}
						}
						return true;
					}
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}
	}
}
