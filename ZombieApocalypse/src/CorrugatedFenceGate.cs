/*
 * Defines a gate that pairs with corrugated fence, burns but is not explosion-proof, takes at most
 * 15 damage and is repaired with half a unit of wood; its display name is looked up by a hashed
 * key.
 */
using System.Linq;
using System.Text;
using Color = Microsoft.Xna.Framework.Color;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Viewport = Microsoft.Xna.Framework.Graphics.Viewport;

namespace ZombieApocalypse
{
	public class CorrugatedFenceGate : Gate
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.CorrugatedFenceGate;
		}

		public override GameObjectType GetFenceType()
		{
			return GameObjectType.CorrugatedFence;
		}

		public override BasicModelWrapper Model
		{
			get { return Prop.CorrugatedFenceGateModel; }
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
			return 15;
		}

		public override ResourceType GetRepairResourceType()
		{
			return ResourceType.Wood;
		}

		public override float GetRepairResourceNeeded()
		{
			return .5f;
		}

		public static CorrugatedFenceGate Spawn(TerrainCoord tile, OrientationType orientation)
		{
			// Tile and orientation are set before Init, and neighbouring fences are recalculated
			// only after Init has run.
			CorrugatedFenceGate fence = new CorrugatedFenceGate();
			fence.Tile = tile;
			fence.Orientation = orientation;
			fence.Init();
			fence.RecalcFenceNeighbours();
			return fence;
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(PROP_CorrugatedGate));
		}

		/// <summary>
		/// The key's hash is computed once, at type initialisation, and reused for every
		/// translation lookup.
		/// </summary>
		private static int PROP_CorrugatedGate = CoreLib.StringUtil.JenkinsHash("PROP_CorrugatedGate");
	}
}
