/*
 * Defines a single-tile well prop that is flammable, not explosion-proof, has 20 max damage and is
 * repaired with one unit of wood. It stops being targetable once destroyed. While the debug
 * fog-of-war flag is on, it is targetable only if a tile in its min-max rectangle has been
 * explored. Spawn constructs, positions and orients a well before calling Init.
 */
using System.Text;
using CoreLib;

namespace ZombieApocalypse
{
	public class Well : Prop
	{
		/// <summary>
		/// The hash is computed once when the type loads, and BuildDisplayName passes it to
		/// GameImpl.Translate.
		/// </summary>
		private static int PROP_Well = StringUtil.JenkinsHash("PROP_Well");

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Well;
        }
    
        public override BasicModelWrapper Model
        {
            get { return Prop.WellModel; }
        }

		/// <summary>
		/// Min and max are both (0,0), so the footprint covers only Tile.
		/// </summary>
		public override TerrainCoord ExtentsMin
		{
			get { return new TerrainCoord(0, 0); }
		}

		public override TerrainCoord ExtentsMax
		{
			get { return new TerrainCoord(0, 0); }
		}

		public override float Height
		{
			get { return 1.0f; }
		}

		public override bool IsExplosionProof()
		{
			return false;
		}
		public override bool IsFlammable()
		{
			return true;
		}
		public override float GetMaxDamage()
		{
			return 20;
		}
		public override ResourceType GetRepairResourceType()
		{
			return ResourceType.Wood;
		}
		public override float GetRepairResourceNeeded()
		{
			return 1.0f;
		}

		public override bool IsTargetable()
		{
			// A destroyed well is never targetable, whatever the fog state.
			if (_destroyed == true)
				return false;

			// With the debug flag off, fog is ignored and any intact well is targetable.
			if (FogOfWar.DebugFogOfWarEnabled == false)
				return true;

			TerrainCoord minTile = GetMinTile();
			TerrainCoord maxTile = GetMaxTile();

			// Otherwise one explored tile anywhere in the rectangle is enough.
			return Terrain.Instance.FogOfWar.IsAnyTileInRectExplored(minTile, maxTile);
		}

		public Well()
			: base()
        {
			
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(PROP_Well));
		}

		public static Well Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			Well well = new Well();
			well.Tile = tile;
			well.Orientation = orientation;
			well.Init();

			return well;
		}
  }
}
