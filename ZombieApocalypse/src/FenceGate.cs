/*
 * Defines a wire gate that pairs with plain fence, neither burns nor resists explosions, takes at
 * most 20 damage and is repaired with half a unit of chicken wire.
 */
using System.Linq;
using System.Text;
using Color = Microsoft.Xna.Framework.Color;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Viewport = Microsoft.Xna.Framework.Graphics.Viewport;

namespace ZombieApocalypse
{
	public class FenceGate : Gate
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.FenceGate;
		}

		public override GameObjectType GetFenceType()
		{
			return GameObjectType.Fence;
		}

		public override BasicModelWrapper Model
		{
			get { return Prop.FenceGateModel; }
		}

		public override bool IsExplosionProof()
		{
			return false;
		}

		public override bool IsFlammable()
		{
			return false;
		}

		public override float GetMaxDamage()
		{
			return 20;
		}

		public override ResourceType GetRepairResourceType()
		{
			return ResourceType.ChickenWire;
		}

		public override float GetRepairResourceNeeded()
		{
			return .5f;
		}

		public static FenceGate Spawn(TerrainCoord tile, OrientationType orientation)
		{
			// Placement fields are set first, then Init runs, and the neighbour recalculation
			// comes last.
			FenceGate fence = new FenceGate();
			fence.Tile = tile;
			fence.Orientation = orientation;
			fence.Init();
			fence.RecalcFenceNeighbours();
			return fence;
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(PROP_WireGate));
		}

		/// <summary>
		/// Hashed once at type initialisation; BuildDisplayName translates this key on every call.
		/// </summary>
		private static int PROP_WireGate = CoreLib.StringUtil.JenkinsHash("PROP_WireGate");
	}
}
