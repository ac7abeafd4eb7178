/*
 * An antigen syringe tied to the blue infection, priced at 50. It can be used from the info screen
 * only while the character has a blue-infected injury. Using it injects the blue antigen and then
 * tells the widget to deplete the stack.
 */
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class Antigen_Blue : Antigen
    {
        static int EQUIPMENT_Antigen_Blue = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_Antigen_Blue");
        static int DESC_Antigen_Blue = CoreLib.StringUtil.JenkinsHash( "DESC_Antigen_Blue" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Antigen_Blue;
        }

        public override Texture2D Icon
        {
            get { return AntigenBlueIcon; }
        }

        public override float GetPrice()
        {
            return 50f;
        }

        public override InfectionType GetInfectionType()
        {
            return InfectionType.Blue;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_Antigen_Blue ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_Antigen_Blue ) );
        }

        /// <summary>
        /// This gates the use option, so a character with no blue-infected injury cannot use this
        /// item from the info screen.
        /// </summary>
        public override bool CanBeUsedFromInfoScreen( Character character )
        {
            return character.HasInjuryWithInfectionType( InfectionType.Blue );
        }

        public override bool OnUsedFromInfoScreen( Character character, EquipmentWidget widget )
        {
            // The same character is passed as both arguments, so the antigen is self-administered.
            // The widget's depletion call follows the injection.
            character.InjectAntigen( character, InfectionType.Blue );
            widget.OnUseDepletableEquipment();
            return true;
        }
    }
}
