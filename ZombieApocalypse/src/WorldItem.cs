/*
 * Defines two banknote items and a photo item, each overriding the Equipment hooks for type tag,
 * icon, weight, price and display text. Names and descriptions are built by appending the
 * translation of a hashed key to the caller's StringBuilder, so the caller decides when to clear
 * it and what surrounds the text. The only shared state is the static icon textures read from
 * Equipment.
 */
using CoreLib;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    /// <summary>
    /// Paper money weighing 0.002 per note; the price is 0, so it has no trade value as an item.
    /// </summary>
    public class Cash_1DollarBill : Equipment
    {
        /// <summary>
        /// Static initialisers compute both hashes before the class is first used, so each key
        /// string is hashed once per type rather than per item.
        /// </summary>
        static int EQUIPMENT_Cash_1DollarBill = StringUtil.JenkinsHash("EQUIPMENT_Cash_1DollarBill");
        static int DESC_Cash_1DollarBill = StringUtil.JenkinsHash("DESC_Cash_1DollarBill");
        public override GameObjectType GetGameObjectType() { return GameObjectType.Cash_1DollarBill; }
        public override Texture2D Icon { get { return Equipment.Cash_1DollarBill_Icon; } }
        /// <summary>
        /// Float division gives 0.002; writing 2 / 1000 would be integer division and yield 0.
        /// </summary>
        public override float GetWeight() { return 2.0f / 1000.0f; }
        public override float GetPrice() { return 0; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            // noStrangers is not consulted, so every viewer sees the same name.
            sb.Append(GameImpl.Translate(EQUIPMENT_Cash_1DollarBill));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_Cash_1DollarBill));
        }
    }
    /// <summary>
    /// Same weight and zero price as the one-dollar note; only the type and icon differ.
    /// </summary>
    public class Cash_100DollarBill : Equipment
    {
        static int EQUIPMENT_Cash_100DollarBill = StringUtil.JenkinsHash("EQUIPMENT_Cash_100DollarBill");
        static int DESC_Cash_100DollarBill = StringUtil.JenkinsHash("DESC_Cash_100DollarBill");
        public override GameObjectType GetGameObjectType() { return GameObjectType.Cash_100DollarBill; }
        public override Texture2D Icon { get { return Equipment.Cash_100DollarBill_Icon; } }
        /// <summary>
        /// Because both note types weigh the same, 500 notes of either kind weigh 500 * 0.002 = 1.
        /// </summary>
        public override float GetWeight() { return 2.0f / 1000.0f; }
        public override float GetPrice() { return 0; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_Cash_100DollarBill));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_Cash_100DollarBill));
        }
    }
    /// <summary>
    /// Story keepsake that cannot be destroyed, so the player cannot lose it by discarding.
    /// </summary>
    public class TobyReedPhoto : Equipment
    {
        static int EQUIPMENT_TobyReedPhoto = StringUtil.JenkinsHash("EQUIPMENT_TobyReedPhoto");
        static int DESC_TobyReedPhoto = StringUtil.JenkinsHash("DESC_TobyReedPhoto");
        public override GameObjectType GetGameObjectType() { return GameObjectType.TobyReedPhoto; }
        public override Texture2D Icon { get { return Equipment.TobyReedPhotoIcon; } }
        public override float GetWeight() { return 1; }
        public override float GetPrice() { return 0; }
        /// <summary>
        /// Neither note type overrides this, so the notes keep whatever Equipment returns.
        /// </summary>
        public override bool CanBeDestroyed() { return false; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            // Appends only, so any text already in sb stays ahead of the name.
            sb.Append(GameImpl.Translate(EQUIPMENT_TobyReedPhoto));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_TobyReedPhoto));
        }
    }
}
