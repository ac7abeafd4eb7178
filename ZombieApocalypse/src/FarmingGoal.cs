using System;

namespace ZombieApocalypse
{
	/// <summary>
	/// The farmer role: looks after the maize of the character's community around its hang-out
	/// location. Ripe plants are harvested, dry ones watered (filling the watering can at a well
	/// when needed), and with PlantNewCrops set, seeds are planted on free sand tiles. Nothing to
	/// do waits MinTimeBetweenAttempts.
	/// </summary>
	public class FarmingGoal : StateMachineGoal
	{
		public static TimeSpan MinTimeBetweenAttempts = TimeSpan.FromSeconds(10);

		/// <summary>
		/// Tiles around the hang-out location that the farmer tends.
		/// </summary>
		static int FieldRadius = 6;

		/// <summary>
		/// Plants drier than this get water.
		/// </summary>
		static float WaterBelowMoisture = 0.5f;

		/// <summary>
		/// A year back, so the first attempt is not held up.
		/// </summary>
		TimeSpan _lastAttemptedTime = TimeSpan.FromDays(-365);

		/// <summary>
		/// The tile being walked to for planting.
		/// </summary>
		TerrainCoord _plantTile = TerrainCoord.Invalid;

		public FarmingGoal()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.FarmingGoal;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _lastAttemptedTime);
			reflector.Add(ref _plantTile);
		}

		public void ResetLastAttemptedTime()
		{
			_lastAttemptedTime = TimeSpan.FromDays(-365);
		}

		TerrainCoord GetFieldCentre(Character character)
		{
			return character.HangOutLocation != TerrainCoord.Invalid ? character.HangOutLocation : character.Tile;
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			if (character.Role != Role.Farmer || character.Community == null || !character.InTerrain)
				return false;
			if (!character.CanBreakOutOfDirectControlForMinorAI())
				return false;
			if (!this.Active && Session.Instance.Time - _lastAttemptedTime < MinTimeBetweenAttempts)
				return false;
			return base.IsPossible(character, parent);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			Goal next = CalcNextStep(character);
			if (next != null)
				SetSubGoal(character, parent, next);
			else
				GiveUp();
		}

		void GiveUp()
		{
			_lastAttemptedTime = Session.Instance.Time;
			this.Finished = true;
		}

		/// <summary>
		/// The most pressing job in the field: harvest first, then water the driest plant, then
		/// plant a free tile.
		/// </summary>
		Goal CalcNextStep(Character character)
		{
			Terrain terrain = Terrain.Instance;
			TerrainCoord centre = GetFieldCentre(character);
			WateringCan can = character.Inventory.GetWateringCan();
			Maize driest = null;
			TerrainCoord freeTile = TerrainCoord.Invalid;
			float bestFreeDistSq = float.MaxValue;

			for (int y = centre.Y - FieldRadius; y <= centre.Y + FieldRadius; y++)
			{
				for (int x = centre.X - FieldRadius; x <= centre.X + FieldRadius; x++)
				{
					Maize plant = terrain.GetPlant(x, y);
					if (plant != null)
					{
						if (plant.GetCommunity() != character.Community || plant.IsDead())
							continue;
						if (plant.CanBeHarvested() && character.HasInventorySpaceFor(EarOfCorn.Weight))
							return new HarvestCrops(plant);
						if (can != null && !plant.IsRipe() && plant.Moisture < WaterBelowMoisture && (driest == null || plant.Moisture < driest.Moisture))
							driest = plant;
					}
					else if (character.PlantNewCrops && terrain.IsSandTile(x, y) && !terrain.IsImpassable(x, y, 71, character, null))
					{
						TerrainCoord tile = new TerrainCoord(x, y);
						float distSq = character.Tile.GetDistSquared(tile);
						if (distSq < bestFreeDistSq)
						{
							freeTile = tile;
							bestFreeDistSq = distSq;
						}
					}
				}
			}

			if (driest != null)
				return new FillWateringCanAndWaterPlant(driest.Tile);

			if (freeTile != TerrainCoord.Invalid && character.Inventory.GetSeeds() != null)
			{
				_plantTile = freeTile;
				return new MoveTo(MovementType.Walk, freeTile);
			}
			return null;
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			MoveTo move = this.SubGoal as MoveTo;
			if (move != null && _plantTile != TerrainCoord.Invalid)
			{
				TerrainCoord tile = _plantTile;
				_plantTile = TerrainCoord.Invalid;
				if (move.Success)
					return new PlantCropsAnim(tile);
			}

			// A job that got nothing done ends the round.
			HarvestCrops harvest = this.SubGoal as HarvestCrops;
			PlantCropsAnim plant = this.SubGoal as PlantCropsAnim;
			FillWateringCanAndWaterPlant water = this.SubGoal as FillWateringCanAndWaterPlant;
			if ((harvest != null && !harvest.Success) || (plant != null && !plant.Success) || (water != null && !water.Success) || (move != null && !move.Success))
			{
				GiveUp();
				return null;
			}

			Goal next = CalcNextStep(character);
			if (next == null)
				GiveUp();
			return next;
		}
	}
}
