using System.Linq;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Defines an armour vest whose single tunable value, Protection, is reflected for
	/// serialization, drives the price, and is set by Spawn before Init. The vest cannot be
	/// combined with other items.
	/// </summary>
	public class BulletResistantVest : Equipment
	{
		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);
			// Protection is added after the base fields, so its position follows everything
			// Equipment reflects.
			reflector.Add(ref this.Protection);
		}

		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.BulletResistantVest;
		}

		public override Texture2D Icon
		{
			get
			{
				return Equipment.BulletResistantVestIcon;
			}
		}

		public override float GetWeight()
		{
			return 5f;
		}

		public override float GetPrice()
		{
			// Price scales linearly with protection: 1 costs 40 and 2.5 costs 100.
			return this.Protection * 40f;
		}

		public override bool CanBeCombined()
		{
			return false;
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BulletResistantVest.EQUIPMENT_BulletResistantVest));
		}

		public override void BuildDescriptionString(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(BulletResistantVest.DESC_BulletResistantVest));
		}

		public static BulletResistantVest Spawn(float protection)
		{
			// Protection is assigned in the object initializer, so it already holds the requested
			// value when Init runs.
			BulletResistantVest vest = new BulletResistantVest
			{
				Protection = protection
			};
			vest.Init();
			return vest;
		}

		/// <summary>
		/// Defaults to 1, giving a price of 40 when a vest is built without Spawn.
		/// </summary>
		public float Protection = 1f;

		private static int EQUIPMENT_BulletResistantVest = StringUtil.JenkinsHash("EQUIPMENT_BulletResistantVest");

		private static int DESC_BulletResistantVest = StringUtil.JenkinsHash("DESC_BulletResistantVest");
	}
}
