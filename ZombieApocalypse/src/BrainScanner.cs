using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Defines a scanner item weighing 2 and costing 100 that opts out of destruction and turns
	/// lock-on off through its DisableLockOn override. Its name and description come from
	/// translated hashed keys.
	/// </summary>
	public class BrainScanner : Equipment
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.BrainScanner;
		}

		public override Texture2D Icon
		{
			get
			{
				return Equipment.BrainScannerIcon;
			}
		}

		public override float GetWeight()
		{
			return 2f;
		}

		public override float GetPrice()
		{
			return 100f;
		}

		public override bool CanBeDestroyed()
		{
			return false;
		}

		public override bool DisableLockOn()
		{
			return true;
		}

		/// <summary>
		/// The name ignores noStrangers and always appends the same translated string.
		/// </summary>
		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BrainScanner.EQUIPMENT_BrainScanner));
		}

		public override void BuildDescriptionString(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(BrainScanner.DESC_BrainScanner));
		}

		/// <summary>
		/// The keys are hashed once from fixed IDs and used only as translation lookups.
		/// </summary>
		private static int EQUIPMENT_BrainScanner = StringUtil.JenkinsHash("EQUIPMENT_BrainScanner");

		private static int DESC_BrainScanner = StringUtil.JenkinsHash("DESC_BrainScanner");
	}
}
