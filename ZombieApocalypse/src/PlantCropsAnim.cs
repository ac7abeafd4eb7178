/*
 * Plants a seed on a stored tile when the character's PlantCrops animation event fires. On that
 * event it picks a seed, checks that the tile is passable sand, and uses up one seed. It then
 * spawns a Safflower or Maize plant, clears the grass, redraws the minimap and sets Success. Any
 * other event goes to the base goal.
 */
using System.Collections.Generic;



namespace ZombieApocalypse
{
	public class PlantCropsAnim : AnimationGoal
	{
		private TerrainCoord _tile;
        public bool Success = false;


		public PlantCropsAnim()
		{
		}
		/// <summary>
		/// The base is given Animation.PlantCrops and Animation.None; the parameterless constructor
		/// leaves the tile unset.
		/// </summary>
		public PlantCropsAnim(TerrainCoord tile)
            : base(Animation.PlantCrops, Animation.None)
		{
			this._tile = tile;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add<TerrainCoord>(ref this._tile);
			reflector.Add<bool>(ref this.Success);
		}

		public override GoalType GetGoalType()
		{
			return GoalType.PlantCropsAnim;
		}

		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			if (animEvent.EventType == AnimationEventType.PlantCrops)
			{
				Terrain terrain = Terrain.Instance;
				Equipment seed = null;
				// Equipped safflower seeds take priority over the inventory; otherwise the
				// inventory's seeds are used, and those may be null.
				if (character.EquipedItem is SafflowerSeeds)
				{
					seed = character.EquipedItem;
				}
				else
				{
					seed = character.Inventory.GetSeeds();
				}

				if (seed != null && terrain.IsSandTile(_tile.X, _tile.Y) && 
					!terrain.IsImpassable(_tile.X, _tile.Y, 71, character, null))
				{

					seed.IncrementAmount(-1);
					character.Inventory.CacheEncumbered(character);
					// When the stack reaches zero it is removed from the inventory and deleted,
					// but this method still uses it below for the type check.
					if (seed.Amount == 0)
					{
						character.Inventory.Remove(character, seed);
						seed.Delete();
					}

                    // Any seed that is not SafflowerSeeds grows maize, which is credited to the
                    // character's community when there is one.
                    if (seed is SafflowerSeeds)
                    {
                        Safflower.Spawn(_tile);
						StoryManager.Instance.IncrementVariable(StoryManager.VAR_SafflowerPlanted, 1);
                    }
                    else
                    {
                        Maize.Spawn(_tile, 0, character.Community);
                        if (character.Community != null)
                        {
                            character.Community.MaizePlanted++;
                        }
                    }
					terrain.SetGrass(_tile, false);
					terrain.BuildMinimap(_tile, _tile);
					this.Success = true;
				}

				// The PlantCrops event counts as handled even when planting fails; in that case
				// Success stays false.
				return true;
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}
	}
}
