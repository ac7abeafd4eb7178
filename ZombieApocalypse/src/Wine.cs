using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Defines a drink item weighing 2 and costing 20 whose water value is negative. Consuming it
	/// takes water away instead of adding it.
	/// </summary>
	public class Wine : Equipment
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.Wine;
		}

		public override Texture2D Icon
		{
			get
			{
				return Equipment.WineIcon;
			}
		}

		public override float GetWeight()
		{
			return 2f;
		}

		public override float GetPrice()
		{
			return 20f;
		}

		public override float GetWater()
		{
			// Subtracts a quarter of the day length in seconds. This is the same amount Chocolates
			// adds as nutrition, so a 1200-second day would give -300.
			return -Sun.DayLengthSecs * 0.25f;
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(Wine.EQUIPMENT_Wine));
		}

		public override void BuildDescriptionString(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(Wine.DESC_Wine));
		}

		private static int EQUIPMENT_Wine = StringUtil.JenkinsHash("EQUIPMENT_Wine");

		private static int DESC_Wine = StringUtil.JenkinsHash("DESC_Wine");
	}
}
