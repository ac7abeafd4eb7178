/*
 * A heavy fridge resource item. It reports resource type Fridge, a weight of 60 and a price of 0,
 * and it refuses destruction. Its name and description are translated from fixed string hashes.
 */
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class Fridge : Equipment
    {
        static int EQUIPMENT_Fridge = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_Fridge");
        static int DESC_Fridge = CoreLib.StringUtil.JenkinsHash( "DESC_Fridge" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Fridge;
        }

        public override Texture2D Icon
        {
            get { return FridgeIcon; }
        }

        /// <summary>
        /// This identifies the item by its resource type as well as by its object type.
        /// </summary>
        public override ResourceType ResourceType
        {
            get { return ResourceType.Fridge; }
        }

        /// <summary>
        /// At 60, this is the heaviest weight reported by the items in this set.
        /// </summary>
        public override float GetWeight()
        {
            return 60f;
        }

        public override float GetPrice()
        {
            return 0f;
        }

        /// <summary>
        /// Returning false reports that the fridge cannot be destroyed.
        /// </summary>
        public override bool CanBeDestroyed()
        {
            return false;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_Fridge ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_Fridge ) );
        }
    }
}
