/*
 * Defines two tools and four building materials. The watering can and the toolbox each supply a
 * model and an animation variation for use when equipped, and both refuse combining and lock-on.
 * The watering can is the only class here with per-instance state: a Water amount it adds to the
 * base's Reflect pass so the value is carried along with the item. The four materials instead
 * report a ResourceType, which links each stack to a construction resource. They keep the base's
 * behaviour for combining.
 */
using CoreLib;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class WateringCan : Equipment
    {
        /// <summary>
        /// How much water the can currently holds. Nothing here bounds or changes it; its value
        /// persists only because Reflect includes it.
        /// </summary>
        public float Water;
        static int EQUIPMENT_WateringCan = StringUtil.JenkinsHash("EQUIPMENT_WateringCan");
        static int DESC_WateringCan = StringUtil.JenkinsHash("DESC_WateringCan");
        public override GameObjectType GetGameObjectType() { return GameObjectType.WateringCan; }
        public override SkinnedModelWrapper EquipedModel { get { return Equipment.WateringCanEquipedModel; } }
        public override Texture2D Icon { get { return Equipment.WateringCanIcon; } }
        public override AnimationVariation AnimationVariation { get { return ZombieApocalypse.AnimationVariation.WateringCan; } }
        public override float GetWeight() { return 4; }
        public override float GetPrice() { return 12; }
        public override bool CanBeCombined() { return false; }
        public override bool DisableLockOn() { return true; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_WateringCan));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_WateringCan));
        }
        /// <summary>
        /// base.Reflect runs first, so Water always comes after the inherited fields. Reading and
        /// writing must see the same order, and moving the Add before the base call would misalign
        /// the fields.
        /// </summary>
        public override void Reflect(Reflector reflector)
        {
            base.Reflect(reflector);
            reflector.Add(ref Water);
        }
    }
    public class Toolbox : Equipment
    {
        static int EQUIPMENT_Toolbox = StringUtil.JenkinsHash("EQUIPMENT_Toolbox");
        static int DESC_Toolbox = StringUtil.JenkinsHash("DESC_Toolbox");
        public override GameObjectType GetGameObjectType() { return GameObjectType.Toolbox; }
        /// <summary>
        /// The toolbox reuses the hammer's worn model and, on the next line, the hammer's animation
        /// variation instead of having its own.
        /// </summary>
        public override SkinnedModelWrapper EquipedModel { get { return Equipment.HammerEquipedModel; } }
        public override AnimationVariation AnimationVariation { get { return ZombieApocalypse.AnimationVariation.Hammer; } }
        public override Texture2D Icon { get { return Equipment.ToolboxIcon; } }
        public override float GetWeight() { return 10; }
        public override float GetPrice() { return 20; }
        /// <summary>
        /// Like the watering can, it opts out of both combining and lock-on, unlike the four
        /// materials below.
        /// </summary>
        public override bool CanBeCombined() { return false; }
        public override bool DisableLockOn() { return true; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_Toolbox));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_Toolbox));
        }
    }
    public class Cement : Equipment
    {
        static int EQUIPMENT_Cement = StringUtil.JenkinsHash("EQUIPMENT_Cement");
        static int DESC_Cement = StringUtil.JenkinsHash("DESC_Cement");
        public override GameObjectType GetGameObjectType() { return GameObjectType.Cement; }
        public override Texture2D Icon { get { return Equipment.CementIcon; } }
        /// <summary>
        /// Ties this item to the Cement resource; the same pattern maps each material below to its
        /// resource.
        /// </summary>
        public override ResourceType ResourceType { get { return ResourceType.Cement; } }
        /// <summary>
        /// The heaviest item here at 50, even though its price of 8 is modest.
        /// </summary>
        public override float GetWeight() { return 50; }
        public override float GetPrice() { return 8; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_Cement));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_Cement));
        }
    }
    public class ChickenWire : Equipment
    {
        static int EQUIPMENT_ChickenWire = StringUtil.JenkinsHash("EQUIPMENT_ChickenWire");
        static int DESC_ChickenWire = StringUtil.JenkinsHash("DESC_ChickenWire");
        public override GameObjectType GetGameObjectType() { return GameObjectType.ChickenWire; }
        public override Texture2D Icon { get { return Equipment.ChickenWireIcon; } }
        public override ResourceType ResourceType { get { return ResourceType.ChickenWire; } }
        public override float GetWeight() { return 30; }
        public override float GetPrice() { return 4; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_ChickenWire));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_ChickenWire));
        }
    }
    public class CorrugatedIron : Equipment
    {
        static int EQUIPMENT_CorrugatedIron = StringUtil.JenkinsHash("EQUIPMENT_CorrugatedIron");
        static int DESC_CorrugatedIron = StringUtil.JenkinsHash("DESC_CorrugatedIron");
        public override GameObjectType GetGameObjectType() { return GameObjectType.CorrugatedIron; }
        public override Texture2D Icon { get { return Equipment.CorrugatedIronIcon; } }
        public override ResourceType ResourceType { get { return ResourceType.CorrugatedIron; } }
        public override float GetWeight() { return 25; }
        public override float GetPrice() { return 2; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_CorrugatedIron));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_CorrugatedIron));
        }
    }
    public class WoodPlanks : Equipment
    {
        static int EQUIPMENT_WoodPlanks = StringUtil.JenkinsHash("EQUIPMENT_WoodPlanks");
        static int DESC_WoodPlanks = StringUtil.JenkinsHash("DESC_WoodPlanks");
        public override GameObjectType GetGameObjectType() { return GameObjectType.WoodPlanks; }
        public override Texture2D Icon { get { return Equipment.WoodPlanksIcon; } }
        /// <summary>
        /// The planks map to ResourceType.Wood; the resource name differs from the class name.
        /// </summary>
        public override ResourceType ResourceType { get { return ResourceType.Wood; } }
        public override float GetWeight() { return 25; }
        /// <summary>
        /// Planks and corrugated iron share weight 25 and price 2 and differ only in their resource
        /// and text keys.
        /// </summary>
        public override float GetPrice() { return 2; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_WoodPlanks));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_WoodPlanks));
        }
    }
}
