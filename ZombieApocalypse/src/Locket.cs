/*
 * A light item with a weight of 1 and a price of 5 that cannot be destroyed. Its name and
 * description are translated from string hashes computed once when the class loads.
 */
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class Locket : Equipment
    {
        static int EQUIPMENT_Locket = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_Locket");
        static int DESC_Locket = CoreLib.StringUtil.JenkinsHash( "DESC_Locket" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Locket;
        }

        public override Texture2D Icon
        {
            get { return LocketIcon; }
        }

        public override float GetWeight()
        {
            return 1f;
        }

        /// <summary>
        /// The price is fixed at 5 and does not depend on the amount held.
        /// </summary>
        public override float GetPrice()
        {
            return 5f;
        }

        /// <summary>
        /// Returning false reports that the locket cannot be destroyed.
        /// </summary>
        public override bool CanBeDestroyed()
        {
            return false;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_Locket ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_Locket ) );
        }
    }
}
