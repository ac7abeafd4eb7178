/*
 * Defines a book item that weighs 1 and costs 20. It names and describes itself through translated
 * strings looked up by hashed keys.
 */
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	public class Bible : Equipment
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.Bible;
		}

		public override Texture2D Icon
		{
			get
			{
				return Equipment.BibleIcon;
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
			sb.Append(GameImpl.Translate(Bible.EQUIPMENT_Bible));
		}

		public override void BuildDescriptionString(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(Bible.DESC_Bible));
		}

		/// <summary>
		/// Both keys are Jenkins hashes of the string IDs, computed once per class and handed to
		/// GameImpl.Translate on every name or description build.
		/// </summary>
		private static int EQUIPMENT_Bible = StringUtil.JenkinsHash("EQUIPMENT_Bible");

		private static int DESC_Bible = StringUtil.JenkinsHash("DESC_Bible");
	}
}
