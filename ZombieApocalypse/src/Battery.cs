/*
 * A heavy battery resource item. It reports resource type Battery, a weight of 20 and a price of
 * 0, and it refuses destruction. Its name and description are translated from fixed string hashes.
 */
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class Battery : Equipment
    {
        static int EQUIPMENT_Battery = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_Battery");
        static int DESC_Battery = CoreLib.StringUtil.JenkinsHash( "DESC_Battery" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Battery;
        }

        public override Texture2D Icon
        {
            get { return BatteryIcon; }
        }

        /// <summary>
        /// This identifies the item by its resource type as well as by its object type.
        /// </summary>
        public override ResourceType ResourceType
        {
            get { return ResourceType.Battery; }
        }

        public override float GetWeight()
        {
            return 20f;
        }

        public override float GetPrice()
        {
            return 0f;
        }

        /// <summary>
        /// Returning false reports that the battery cannot be destroyed.
        /// </summary>
        public override bool CanBeDestroyed()
        {
            return false;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_Battery ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_Battery ) );
        }
    }
}
