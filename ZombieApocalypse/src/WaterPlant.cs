


/*
 * Walks a character to a plant's tile and waters it with a chosen watering can. Activation equips
 * the can if it is not already held, or else starts moving next to the tile. GetNextSubGoal then
 * chains the steps Equip, MoveAdjacentTo, TurnTo and WaterPlantAnim, and sets Success only when
 * the watering animation reports success. IsPossible fails once no plant stands on the tile, and
 * the movement type is serialized along with the tile and can.
 */
namespace ZombieApocalypse
{
	public class WaterPlant : StateMachineGoal
	{
		private TerrainCoord _tile;
		private WateringCan _wateringCan;
		public bool Success = false;

		public override GoalType GetGoalType()
		{
			return GoalType.WaterPlant;
		}

		public TerrainCoord Tile
		{
			get
			{
				return this._tile;
			}
		}

		/// <summary>
		/// Defaults to walking and can be changed while the goal runs through SetMovementType.
		/// </summary>
		private MovementType _movementType = MovementType.Walk;


		public WaterPlant()
		{
		}
		public WaterPlant(TerrainCoord tile, WateringCan wateringCan)
		{
			this._tile = tile;
			this._wateringCan = wateringCan;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add<TerrainCoord>(ref this._tile);
			reflector.Add<MovementType>(ref this._movementType);
			reflector.Add<WateringCan>(ref this._wateringCan);
			reflector.Add<bool>(ref this.Success);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			if (character.EquipedItem != this._wateringCan)
			{
				SetSubGoal(character, parent, new Equip(this._wateringCan));
			}
			else
			{
				SetSubGoal(character, parent, new MoveAdjacentTo(this._movementType, this._tile));
			}
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			if (Terrain.Instance.GetPlant(this._tile.X, this._tile.Y) == null)
			{
				return false;
			}
			return base.IsPossible(character, parent);
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			// If the Equip step ends without the can in hand, null is returned and the chain stops
			// without Success.
			if(SubGoal is Equip)
			{
				if (character.EquipedItem != this._wateringCan)
				{
					return null;
				}
				else
				{
					return new MoveAdjacentTo(this._movementType, this._tile);
				}
			}

			MoveAdjacentTo moveAdjacentToem = SubGoal as MoveAdjacentTo;
			// A move that did not succeed falls through the checks below to null, so the goal ends
			// unsuccessfully.
			if (moveAdjacentToem != null && moveAdjacentToem.Success)
			{
				return new TurnTo(this._tile);
			}
			if (SubGoal is TurnTo)
			{
				return new WaterPlantAnim(this._tile);
			}
			WaterPlantAnim waterPlantAnimGoal = SubGoal as WaterPlantAnim;
			if (waterPlantAnimGoal != null && waterPlantAnimGoal.Success)
			{
				this.Success = true;
			}
			return null;
		}

		public void SetMovementType(Character character, MovementType movementType)
		{
			this._movementType = movementType;
			// The new type is forwarded only when the current subgoal is a MoveTo; later moves
			// read _movementType.
			MoveTo moveTo = SubGoal as MoveTo;
			if (moveTo != null)
			{
				moveTo.SetMovementType(character, movementType);
			}
		}
		public override MovementType GetMovementType()
		{
			return this._movementType;
		}

        /// <summary>
        /// A plant counts as being watered when its tile equals this goal's target tile.
        /// </summary>
        public override bool IsWateringPlant(Maize plant)
        {
            return (this._tile == plant.Tile);
        }
	}
}
