/*
 * Defines three backpack items that share an abstract base. Each returns a fixed weight, price,
 * icon and worn model, and a carry-weight bonus that grows linearly with the fitness value passed
 * in. The display name and description come from translating a hashed key string, which each class
 * computes once in a static field. None of the three can be combined. The medium and large sizes
 * also offer a static Spawn that constructs the item and calls Init before handing it back.
 */
using CoreLib;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    /// <summary>
    /// Adds no members of its own; it only gives the three backpack sizes below a common base type.
    /// </summary>
    public abstract class Backpack : Equipment
    {
    }
    public class BackpackBunny : Backpack
    {
        /// <summary>
        /// The key is hashed once when the class is first initialized, and Translate is then given
        /// the integer, not the string.
        /// </summary>
        static int EQUIPMENT_BackpackBunny = StringUtil.JenkinsHash("EQUIPMENT_BackpackBunny");
        static int DESC_BackpackBunny = StringUtil.JenkinsHash("DESC_BackpackBunny");
        public override GameObjectType GetGameObjectType() { return GameObjectType.BackpackBunny; }
        public override Texture2D Icon { get { return Equipment.BackpackBunnyIcon; } }
        public override SkinnedModelWrapper EquipedModel { get { return Equipment.BackpackBunnyEquipedModel; } }
        /// <summary>
        /// All three backpack sizes report the same weight of 2; they differ in price and carry
        /// bonus.
        /// </summary>
        public override float GetWeight() { return 2; }
        public override float GetPrice() { return 20; }
        /// <summary>
        /// Base of 30 plus 5 per fitness point: fitness 0 gives 30, and fitness 4 gives 30 + 20 =
        /// 50. There is no clamp, so a negative fitness lowers the bonus.
        /// </summary>
        public override float GetCarryWeightEffect(int fitness) { return 30 + fitness * 5; }
        public override bool CanBeCombined() { return false; }
        /// <summary>
        /// The noStrangers flag is ignored; the name is always the one translated key.
        /// </summary>
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_BackpackBunny));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_BackpackBunny));
        }
    }
    public class BackpackMedium : Backpack
    {
        static int EQUIPMENT_Backpack = StringUtil.JenkinsHash("EQUIPMENT_Backpack");
        static int DESC_Backpack = StringUtil.JenkinsHash("DESC_Backpack");
        public override GameObjectType GetGameObjectType() { return GameObjectType.BackpackMedium; }
        public override Texture2D Icon { get { return Equipment.BackpackMeduimIcon; } }
        public override SkinnedModelWrapper EquipedModel { get { return Equipment.BackpackMediumEquipedModel; } }
        public override float GetWeight() { return 2; }
        public override float GetPrice() { return 40; }
        /// <summary>
        /// Base of 40 plus 10 per fitness point: fitness 0 gives 40, and fitness 4 gives 40 + 40 =
        /// 80.
        /// </summary>
        public override float GetCarryWeightEffect(int fitness) { return 40 + fitness * 10; }
        public override bool CanBeCombined() { return false; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_Backpack));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_Backpack));
        }
        /// <summary>
        /// Calls Init after the constructor, so the caller receives an instance the Equipment base
        /// has already set up, not a bare new object.
        /// </summary>
        public static BackpackMedium Spawn()
        {
            var b = new BackpackMedium();
            b.Init();
            return b;
        }
    }
    public class BackpackLarge : Backpack
    {
        static int EQUIPMENT_LargeBackpack = StringUtil.JenkinsHash("EQUIPMENT_LargeBackpack");
        static int DESC_LargeBackpack = StringUtil.JenkinsHash("DESC_LargeBackpack");
        public override GameObjectType GetGameObjectType() { return GameObjectType.BackpackLarge; }
        public override Texture2D Icon { get { return Equipment.BackpackLargeIcon; } }
        public override SkinnedModelWrapper EquipedModel { get { return Equipment.BackpackLargeEquipedModel; } }
        public override float GetWeight() { return 2; }
        public override float GetPrice() { return 60; }
        /// <summary>
        /// Base of 50 plus 15 per fitness point: fitness 0 gives 50, and fitness 4 gives 50 + 60 =
        /// 110. At every fitness value the large size beats the medium, which beats the bunny.
        /// </summary>
        public override float GetCarryWeightEffect(int fitness) { return 50 + fitness * 15; }
        public override bool CanBeCombined() { return false; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_LargeBackpack));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_LargeBackpack));
        }
        /// <summary>
        /// Follows the same construct-then-Init order as the medium backpack's Spawn.
        /// </summary>
        public static BackpackLarge Spawn()
        {
            var b = new BackpackLarge();
            b.Init();
            return b;
        }
    }
}
