using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Defines a food item weighing 1 and costing 20. Its nutrition is tied to the in-game day
	/// length rather than a fixed number.
	/// </summary>
	public class Chocolates : Equipment
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.Chocolates;
		}

		public override Texture2D Icon
		{
			get
			{
				return Equipment.ChocolatesIcon;
			}
		}

		public override float GetWeight()
		{
			return 1f;
		}

		public override float GetPrice()
		{
			return 20f;
		}

		public override float GetNuitrition()
		{
			// Nutrition is in the same seconds as Sun.DayLengthSecs: if a day were 1200 seconds,
			// this would return 300, a quarter of a day.
			return Sun.DayLengthSecs * 0.25f;
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(Chocolates.EQUIPMENT_Chocolates));
		}

		public override void BuildDescriptionString(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(Chocolates.DESC_Chocolates));
		}

		/// <summary>
		/// The translation keys are Jenkins hashes of the fixed IDs, computed once per class.
		/// </summary>
		private static int EQUIPMENT_Chocolates = StringUtil.JenkinsHash("EQUIPMENT_Chocolates");

		private static int DESC_Chocolates = StringUtil.JenkinsHash("DESC_Chocolates");
	}
}
