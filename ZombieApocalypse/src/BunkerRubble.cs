/*
 * Defines the bunker rubble prop, whose footprint spans offsets -1 to 1 on both axes, with height
 * 1 and an inventory weight cap of 2000. It shows the bunker's translated building name. Spawn
 * builds an instance, assigns tile and orientation, then calls Init.
 */
using System.Text;

namespace ZombieApocalypse
{
	public class BunkerRubble : Prop
	{
        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.BunkerRubble;
        }

        public override BasicModelWrapper Model
        {
            get { return Prop.BunkerRubbleModel; }
        }

		public override TerrainCoord ExtentsMin
		{
			get { return new TerrainCoord(-1, -1); }
		}

		public override TerrainCoord ExtentsMax
		{
			get { return new TerrainCoord(1, 1); }
		}

		public override float Height
		{
			get { return 1.0f; }
		}

		public override float GetMaxInventoryWeight()
		{
			return 2000;
		}

		public BunkerRubble()
			: base()
		{

		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			// The name comes from the bunker's translation key rather than a rubble-specific one,
			// and noStrangers is ignored.
			sb.Append(GameImpl.Translate(Bunker.BUILDING_Bunker));
		}

		public static BunkerRubble Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			BunkerRubble bunkerRubble = new BunkerRubble();
			bunkerRubble.Tile = tile;
			bunkerRubble.Orientation = orientation;
			// Init comes last so it runs with the spawn tile and orientation already in place.
			bunkerRubble.Init();

			return bunkerRubble;
		}
	}
}
