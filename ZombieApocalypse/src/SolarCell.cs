using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Defines a heavy, free, indestructible item that weighs 40 and reports the SolarPanel
	/// resource type. It uses the SolarPanel icon and string keys although the class is named
	/// SolarCell.
	/// </summary>
	public class SolarCell : Equipment
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.SolarCell;
		}

		public override Texture2D Icon
		{
			get
			{
				return Equipment.SolarPanelIcon;
			}
		}

		/// <summary>
		/// Overrides the resource type so this item counts as ResourceType.SolarPanel.
		/// </summary>
		public override ResourceType ResourceType
		{
			get
			{
				return ResourceType.SolarPanel;
			}
		}

		public override float GetWeight()
		{
			return 40f;
		}

		public override float GetPrice()
		{
			return 0f;
		}

		public override bool CanBeDestroyed()
		{
			return false;
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(SolarCell.EQUIPMENT_SolarPanel));
		}

		public override void BuildDescriptionString(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(SolarCell.DESC_SolarPanel));
		}

		/// <summary>
		/// The key IDs say SolarPanel, not SolarCell, so translations must be stored under those
		/// names.
		/// </summary>
		private static int EQUIPMENT_SolarPanel = StringUtil.JenkinsHash("EQUIPMENT_SolarPanel");

		private static int DESC_SolarPanel = StringUtil.JenkinsHash("DESC_SolarPanel");
	}
}
