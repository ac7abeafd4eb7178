/*
 * An antigen syringe tied to the red infection, and the most expensive of the three at a price of
 * 100. Use from the info screen is allowed only while the character has a red-infected injury.
 * Using it injects the red antigen and depletes the stack through the widget.
 */
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class Antigen_Red : Antigen
    {
        static int EQUIPMENT_Antigen_Red = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_Antigen_Red");
        static int DESC_Antigen_Red = CoreLib.StringUtil.JenkinsHash( "DESC_Antigen_Red" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Antigen_Red;
        }

        public override Texture2D Icon
        {
            get { return AntigenRedIcon; }
        }

        public override float GetPrice()
        {
            return 100f;
        }

        public override InfectionType GetInfectionType()
        {
            return InfectionType.Red;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_Antigen_Red ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_Antigen_Red ) );
        }

        /// <summary>
        /// With no red-infected injury this returns false, so the use option is not offered.
        /// </summary>
        public override bool CanBeUsedFromInfoScreen( Character character )
        {
            return character.HasInjuryWithInfectionType( InfectionType.Red );
        }

        public override bool OnUsedFromInfoScreen( Character character, EquipmentWidget widget )
        {
            // The same character is both target and injector. The widget's depletion call comes
            // after the injection has been applied.
            character.InjectAntigen( character, InfectionType.Red );
            widget.OnUseDepletableEquipment();
            return true;
        }
    }
}
