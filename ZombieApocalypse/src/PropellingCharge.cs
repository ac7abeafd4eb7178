/*
 * An indestructible item with a weight of 1 and a price of 0 whose name and description change
 * with story progress. Both read the same story variable: while it is zero the item is shown as a
 * strange cylinder, and otherwise as a propelling charge.
 */
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class PropellingCharge : Equipment
    {
        
        static int EQUIPMENT_PropellingCharge = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_PropellingCharge");
        static int DESC_PropellingCharge = CoreLib.StringUtil.JenkinsHash( "DESC_PropellingCharge" );
        static int EQUIPMENT_StrangeCylinder = CoreLib.StringUtil.JenkinsHash( "EQUIPMENT_StrangeCylinder" );
        static int DESC_StrangeCylinder = CoreLib.StringUtil.JenkinsHash( "DESC_StrangeCylinder" );

        /// <summary>
        /// This story variable is read as a flag, and any nonzero value switches the item to its
        /// propelling-charge text.
        /// </summary>
        static int VAR_LearedAboutPropellingCharge = CoreLib.StringUtil.JenkinsHash("VAR_LearedAboutPropellingCharge");


        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.PropellingCharge;
        }

        public override Texture2D Icon
        {
            get { return PropellingChargeIcon; }
        }

        public override float GetWeight()
        {
            return 1f;
        }

        public override float GetPrice()
        {
            return 0f;
        }

        public override bool CanBeDestroyed()
        {
            return false;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            // A value of 0 gives the strange-cylinder name. A value of 1, or any other nonzero
            // value such as 0.5, gives the propelling-charge name.
            if ( StoryManager.Instance.GetVariable( VAR_LearedAboutPropellingCharge ) != 0f )
            {
                sb.Append( GameImpl.Translate( EQUIPMENT_PropellingCharge ) );
            }
            else
            {
                sb.Append( GameImpl.Translate( EQUIPMENT_StrangeCylinder )  );
            }
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            // The variable is read again here rather than cached, so the description follows the
            // variable at the moment it is built, in the same way as the name.
            if ( StoryManager.Instance.GetVariable( VAR_LearedAboutPropellingCharge ) != 0f )
            {
                sb.Append( GameImpl.Translate( DESC_PropellingCharge ) );
            }
            else
            {
                sb.Append( GameImpl.Translate( DESC_StrangeCylinder ) );
            }
        }
    }
}
