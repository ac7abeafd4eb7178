/*
 * A light item with a weight of 1 and a price of 0 that cannot be destroyed. Its name and
 * description are translated from string hashes computed once when the class loads.
 */
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class Wrapper : Equipment
    {
        static int EQUIPMENT_Wrapper = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_Wrapper");
        static int DESC_Wrapper = CoreLib.StringUtil.JenkinsHash( "DESC_Wrapper" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Wrapper;
        }

        public override Texture2D Icon
        {
            get { return WrapperIcon; }
        }

        public override float GetWeight()
        {
            return 1f;
        }

        /// <summary>
        /// The price is 0 regardless of the amount held.
        /// </summary>
        public override float GetPrice()
        {
            return 0f;
        }

        /// <summary>
        /// Returning false reports that the wrapper cannot be destroyed.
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
            sb.Append( GameImpl.Translate( EQUIPMENT_Wrapper ) );
                
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_Wrapper ) );
           
        }
    }
}
