/*
 * Defines a food item whose nutrition is derived from the length of a day. It is light and cheap,
 * shows the corn icon, opts out of lock-on, and uses translated name and description keys.
 */
using CoreLib;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class EarOfCorn : Equipment
    {
        /// <summary>
        /// Public and static, not const, so the value is shared by every instance and can be
        /// changed at runtime.
        /// </summary>
        public static float Weight = 0.5f;
        /// <summary>
        /// Half of Sun.DayLengthSecs. For example, a 600-second day would make one ear worth 300.
        /// The value is read once, during static initialization.
        /// </summary>
        public static float Nuitrition = Sun.DayLengthSecs * 0.5f;
        static int EQUIPMENT_EarOfCorn = StringUtil.JenkinsHash("EQUIPMENT_EarOfCorn");
        static int DESC_EarOfCorn = StringUtil.JenkinsHash("DESC_EarOfCorn");
        public override GameObjectType GetGameObjectType() { return GameObjectType.EarOfCorn; }
        public override Texture2D Icon { get { return Equipment.CornIcon; } }
        public override float GetWeight() { return Weight; }
        public override float GetPrice() { return 1; }
        public override float GetNuitrition() { return Nuitrition; }
        public override bool DisableLockOn() { return true; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_EarOfCorn));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_EarOfCorn));
        }
    }
}
