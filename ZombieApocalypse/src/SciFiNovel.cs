using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Defines a science-fiction novel item with weight 1 and price 20. It is named and described
	/// through translated strings keyed by hashes.
	/// </summary>
	public class SciFiNovel : Equipment
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.SciFiNovel;
		}

		public override Texture2D Icon
		{
			get
			{
				return Equipment.SciFiNovelIcon;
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
			sb.Append(GameImpl.Translate(SciFiNovel.EQUIPMENT_SciFiNovel));
		}

		public override void BuildDescriptionString(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(SciFiNovel.DESC_SciFiNovel));
		}

		/// <summary>
		/// The keys are hashed once per class from fixed ID strings for use with
		/// GameImpl.Translate.
		/// </summary>
		private static int EQUIPMENT_SciFiNovel = StringUtil.JenkinsHash("EQUIPMENT_SciFiNovel");

		private static int DESC_SciFiNovel = StringUtil.JenkinsHash("DESC_SciFiNovel");
	}
}
