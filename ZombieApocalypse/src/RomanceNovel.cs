using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Defines a romance novel item weighing 1 and costing 20. Its name and description are built
	/// by appending translations of two hashed keys.
	/// </summary>
	public class RomanceNovel : Equipment
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.RomanceNovel;
		}

		public override Texture2D Icon
		{
			get
			{
				return Equipment.RomanceNovelIcon;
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

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(RomanceNovel.EQUIPMENT_RomanceNovel));
		}

		public override void BuildDescriptionString(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(RomanceNovel.DESC_RomanceNovel));
		}

		/// <summary>
		/// Hashing the ID strings once lets each display call look up its text by integer key
		/// alone.
		/// </summary>
		private static int EQUIPMENT_RomanceNovel = StringUtil.JenkinsHash("EQUIPMENT_RomanceNovel");

		private static int DESC_RomanceNovel = StringUtil.JenkinsHash("DESC_RomanceNovel");
	}
}
