/*
 * Drives a character to water the maize plant on one tile, fetching water first when the can runs
 * short. On activation it checks the plant and the character's watering can. It then starts either
 * a WaterPlant sub-goal right away or a FillWateringCan sub-goal at the nearest finished well, and
 * finishes at once when neither applies. Once the fill succeeds, GetNextSubGoal chains a
 * WaterPlant using that can, and a successful WaterPlant sets Success.
 */
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    class FillWateringCanAndWaterPlant : StateMachineGoal
    {
        /// <summary>
        /// Tile of the target plant. The plant is looked up again from this tile at each step, and
        /// a null result is handled each time.
        /// </summary>
        private TerrainCoord _tile;
        public bool Success = false;

        public override GoalType GetGoalType()
        {
            return GoalType.FillWateringCanAndWaterPlant;
        }

        public FillWateringCanAndWaterPlant()
        {
            // only for reflection
        }

        public FillWateringCanAndWaterPlant(TerrainCoord tile)
        {
            _tile = tile;
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);

            // Both fields are added after the base state and passed by ref, so the reflector can
            // read them or write them back.
            reflector.Add(ref _tile);
            reflector.Add(ref Success);
        }

        public override void OnActivate(Character character, Goal parent)
        {
            base.OnActivate(character, parent);

            Maize plant = Terrain.Instance.GetPlant(_tile.X, _tile.Y);
            if (plant != null)
            {
                WateringCan can = character.Inventory.GetWateringCan();
                // Fetches water only when the can holds under one unit and the can plus the
                // plant's moisture still stays under one. For example, can 0.3 and moisture 0.5
                // give 0.8, so it goes to a well, while can 0.3 and moisture 0.8 give 1.1, so it
                // waters straight away.
                if (can.Water < 1 && can.Water + plant.Moisture < 1)
                {
                    // find closest well
                    Well well = null;
                    float wellDist = float.MaxValue;
                    foreach (Prop prop in Session.Instance.BuildingManager.Buildings)
                    {
                        Well w = prop as Well;
                        // Wells that are still under construction are skipped.
                        if (w != null && w.GetUnderConstructionInfo() == null)
                        {
                            // Squared distance in the XZ plane is enough to rank the wells and
                            // needs no square root.
                            float dist = (MathUtil.ToXZ(w.Position) - plant.PosXZ).LengthSquared();
                            if (dist < wellDist)
                            {
                                well = w;
                                wellDist = dist;
                            }
                        }
                    }

                    // no well exists! Pass for now.
                    if (well != null)
                    {
                        SetSubGoal(character, parent, new FillWateringCan(character, well, can));
                        return;
                    }
                }
                else
                {
                    SetSubGoal(character, parent, new WaterPlant(_tile, can));
                    return;
                }
            }

            // Reached when the plant is missing or no finished well was found, which ends the goal
            // with Success still false.
            Finished = true;
        }

        protected override Goal GetNextSubGoal(Character character, Goal parent)
        {
            FillWateringCan fill = SubGoal as FillWateringCan;
            if (fill != null && fill.Success)
            {
                Maize plant = Terrain.Instance.GetPlant(_tile.X, _tile.Y);
                // Checks the plant again after the trip to the well, since it may be gone or
                // already at moisture 1, in which case no watering step follows.
                if (plant != null && plant.Moisture < 1)
                {
                    return new WaterPlant(_tile, fill.GetWateringCan());
                }
            }

            WaterPlant water = SubGoal as WaterPlant;
            if (water != null && water.Success)
            {
                Success = true;
            }

            // Every other case is left to the base goal's sequencing.
            return base.GetNextSubGoal(character, parent);
        }

        public override bool IsWateringPlant(Maize plant)
        {
            // Matches by tile, so any plant on the target tile counts as the one being watered.
            return _tile == plant.Tile;
        }
    }
}
