/*
 * An item with a weight of 2 and a price of 0 that cannot be destroyed. Its name and description
 * are translated from string hashes computed once when the class loads.
 */
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class CorneliusHead : Equipment
    {
        static int EQUIPMENT_CorneliusHead = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_CorneliusHead");
        static int DESC_CorneliusHead = CoreLib.StringUtil.JenkinsHash( "DESC_CorneliusHead" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.CorneliusHead;
        }

        public override Texture2D Icon
        {
            get { return CorneliusHeadIcon; }
        }

        public override float GetWeight()
        {
            return 2f;
        }

        /// <summary>
        /// The price is 0 regardless of the item's amount or state.
        /// </summary>
        public override float GetPrice()
        {
            return 0f;
        }

        /// <summary>
        /// False reports that this item cannot be destroyed.
        /// </summary>
        public override bool CanBeDestroyed()
        {
            return false;
        }

        /// <summary>
        /// The name ignores noStrangers and appends the same translated text on every call.
        /// </summary>
        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_CorneliusHead ) );

        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_CorneliusHead ) );

        }
    }
}
