/*
 * Defines gold as a near-weightless item priced at 1. An amount can be set at construction, and a
 * static Spawn builds and initializes a stack of a given size. The name and description come from
 * translated hashed keys.
 */
using CoreLib;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class Gold : Equipment
    {
        static int EQUIPMENT_Gold = StringUtil.JenkinsHash("EQUIPMENT_Gold");
        static int DESC_Gold = StringUtil.JenkinsHash("DESC_Gold");
        public Gold() { }
        /// <summary>
        /// Passes the amount to the base's SetNewAmount instead of storing it directly.
        /// </summary>
        public Gold(int amount) { SetNewAmount(amount); }
        public override GameObjectType GetGameObjectType() { return GameObjectType.Gold; }
        public override Texture2D Icon { get { return Equipment.GoldIcon; } }
        public override float GetWeight() { return 0.01f; }
        public override float GetPrice() { return 1; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_Gold));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate( DESC_Gold));
        }
        /// <summary>
        /// Applies the amount in the constructor before Init runs, so Init sees a stack that
        /// already has its size.
        /// </summary>
        public static Gold Spawn(int amount)
        {
            var g = new Gold(amount);
            g.Init();
            return g;
        }
    }
}
