using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Defines a detective novel item with weight 1 and price 20. Its icon comes from the shared
	/// Equipment textures, and its text comes from hashed translation keys.
	/// </summary>
	public class DetectiveNovel : Equipment
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.DetectiveNovel;
		}

		public override Texture2D Icon
		{
			get
			{
				return Equipment.DetectiveNovelIcon;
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
			sb.Append(GameImpl.Translate(DetectiveNovel.EQUIPMENT_DetectiveNovel));
		}

		public override void BuildDescriptionString(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(DetectiveNovel.DESC_DetectiveNovel));
		}

		/// <summary>
		/// The keys are Jenkins hashes of fixed IDs, stored statically so no string is hashed per
		/// call.
		/// </summary>
		private static int EQUIPMENT_DetectiveNovel = StringUtil.JenkinsHash("EQUIPMENT_DetectiveNovel");

		private static int DESC_DetectiveNovel = StringUtil.JenkinsHash("DESC_DetectiveNovel");
	}
}
