using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Defines a novel item weighing 1 and costing 20. As with the other books here, it has its own
	/// icon from Equipment and translated name and description text.
	/// </summary>
	public class TastefulEroticaNovel : Equipment
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.TastefulEroticaNovel;
		}

		public override Texture2D Icon
		{
			get
			{
				return Equipment.TastefulEroticaNovelIcon;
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

		/// <summary>
		/// The name ignores noStrangers and appends one fixed translation.
		/// </summary>
		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(TastefulEroticaNovel.EQUIPMENT_TastefulEroticaNovel));
		}

		public override void BuildDescriptionString(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(TastefulEroticaNovel.DESC_TastefulEroticaNovel));
		}

		/// <summary>
		/// The keys are Jenkins hashes of the ID strings, computed once and reused on every
		/// display.
		/// </summary>
		private static int EQUIPMENT_TastefulEroticaNovel = StringUtil.JenkinsHash("EQUIPMENT_TastefulEroticaNovel");

		private static int DESC_TastefulEroticaNovel = StringUtil.JenkinsHash("DESC_TastefulEroticaNovel");
	}
}
