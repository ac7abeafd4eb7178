/*
 * A light item with a weight of 1 and a price of 10 that cannot be destroyed. Its name and
 * description are translated from string hashes computed once when the class loads.
 */
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class SilverLocket : Equipment
    {
        static int EQUIPMENT_SilverLocket = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_SilverLocket");
        static int DESC_SilverLocket = CoreLib.StringUtil.JenkinsHash( "DESC_SilverLocket" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.SilverLocket;
        }

        public override Texture2D Icon
        {
            get { return SilverLocketIcon; }
        }

        public override float GetWeight()
        {
            return 1f;
        }

        /// <summary>
        /// At 10, this reports double the price of the plain locket.
        /// </summary>
        public override float GetPrice()
        {
            return 10f;
        }

        /// <summary>
        /// Returning false reports that this item cannot be destroyed.
        /// </summary>
        public override bool CanBeDestroyed()
        {
            return false;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_SilverLocket ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_SilverLocket ) );
        }
    }
}
