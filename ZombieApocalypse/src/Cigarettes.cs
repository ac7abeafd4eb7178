using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Defines a light item weighing 0.5 and costing 20. It also supplies a skinned model to show
	/// while equipped, which the plain book items here do not.
	/// </summary>
	public class Cigarettes : Equipment
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.Cigarettes;
		}

		/// <summary>
		/// Returns the single static model held by Equipment, so every cigarette instance renders
		/// the same mesh.
		/// </summary>
		public override SkinnedModelWrapper EquipedModel
		{
			get
			{
				return Equipment.CigaretteEquipedModel;
			}
		}

		public override Texture2D Icon
		{
			get
			{
				return Equipment.CigarettesIcon;
			}
		}

		public override float GetWeight()
		{
			return 0.5f;
		}

		public override float GetPrice()
		{
			return 20f;
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(Cigarettes.EQUIPMENT_Cigarettes));
		}

		public override void BuildDescriptionString(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(Cigarettes.DESC_Cigarettes));
		}

		/// <summary>
		/// The keys are hashed once from fixed IDs and passed to GameImpl.Translate.
		/// </summary>
		private static int EQUIPMENT_Cigarettes = StringUtil.JenkinsHash("EQUIPMENT_Cigarettes");

		private static int DESC_Cigarettes = StringUtil.JenkinsHash("DESC_Cigarettes");
	}
}
