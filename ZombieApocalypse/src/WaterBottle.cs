/*
 * Defines a water bottle item that supplies water derived from the length of a day. It has a fixed
 * weight, a price of 1, an equipped model, and translated name and description keys. GetWater and
 * GetWeight return the two class-level values, so every bottle reports the same amounts.
 */
using CoreLib;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class WaterBottle : Equipment
    {
        /// <summary>
        /// Half of Sun.DayLengthSecs, read once during static initialization; a 600-second day
        /// would give 300. It is a static field, so changing it affects every bottle.
        /// </summary>
        public static float WaterAmount = Sun.DayLengthSecs * 0.5f;
        /// <summary>
        /// Being const, this value is compiled directly into any code that reads it, so changing it
        /// requires recompiling those callers.
        /// </summary>
        public const float Weight = 1.25f;
        static int EQUIPMENT_WaterBottle = StringUtil.JenkinsHash("EQUIPMENT_WaterBottle");
        static int DESC_WaterBottle = StringUtil.JenkinsHash("DESC_WaterBottle");
        public override GameObjectType GetGameObjectType() { return GameObjectType.WaterBottle; }
        public override SkinnedModelWrapper EquipedModel { get { return Equipment.WaterBottleEquipedModel; } }
        public override Texture2D Icon { get { return Equipment.WaterBottleIcon; } }
        public override float GetWeight() { return Weight; }
        /// <summary>
        /// Returns the shared class-level amount, not a value held by each bottle, so drinking from
        /// one bottle does not change what this reports.
        /// </summary>
        public override float GetWater() { return WaterAmount; }
        public override float GetPrice() { return 1; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_WaterBottle));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_WaterBottle));
        }
    }
}
