using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Defines a free, indestructible seed item weighing 1 that only two specific characters may
	/// equip, and only after a planting quest has been discovered.
	/// </summary>
	public class SafflowerSeeds : Equipment
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.SafflowerSeeds;
		}

		public override Texture2D Icon
		{
			get
			{
				return Equipment.SafflowerSeedsIcon;
			}
		}

		public override float GetWeight()
		{
			return 1f;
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
			sb.Append(GameImpl.Translate(SafflowerSeeds.EQUIPMENT_SafflowerSeeds));
		}

		public override void BuildDescriptionString(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(SafflowerSeeds.DESC_SafflowerSeeds));
		}

		/// <summary>
		/// All three checks must pass, in this order: the base Equipment rule, the character's
		/// unique ID matching one of the two listed IDs, and StoryManager reporting the quest
		/// discovered. A failed earlier check short-circuits the later ones.
		/// </summary>
		public override bool CanBeEquiped(Character character)
		{
			return base.CanBeEquiped(character) && (character.GetUniqueID() == Character.UNIQUEID_JoeWheeler || character.GetUniqueID() == Character.UNIQUEID_AliceIvers) && StoryManager.Instance.IsQuestDiscovered(ActiveQuest.QUEST_PlantSafflower);
		}

		/// <summary>
		/// The translation keys are Jenkins hashes computed once from fixed IDs.
		/// </summary>
		private static int EQUIPMENT_SafflowerSeeds = StringUtil.JenkinsHash("EQUIPMENT_SafflowerSeeds");

		private static int DESC_SafflowerSeeds = StringUtil.JenkinsHash("DESC_SafflowerSeeds");
	}
}
