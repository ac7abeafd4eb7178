using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Defines a classic novel item with weight 1 and price 20. Its icon is shared from Equipment,
	/// and its name and description are translated from hashed keys.
	/// </summary>
	public class ClassicNovel : Equipment
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.ClassicNovel;
		}

		public override Texture2D Icon
		{
			get
			{
				return Equipment.ClassicNovelIcon;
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
			sb.Append(GameImpl.Translate(ClassicNovel.EQUIPMENT_ClassicNovel));
		}

		public override void BuildDescriptionString(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(ClassicNovel.DESC_ClassicNovel));
		}

		/// <summary>
		/// Each key is the Jenkins hash of its ID string, computed once when the class is first
		/// used.
		/// </summary>
		private static int EQUIPMENT_ClassicNovel = StringUtil.JenkinsHash("EQUIPMENT_ClassicNovel");

		private static int DESC_ClassicNovel = StringUtil.JenkinsHash("DESC_ClassicNovel");
	}
}
