/*
 * An antigen syringe tied to the green infection, and the cheapest of the three at a price of 20.
 * The info screen offers it only for a character with a green-infected injury. Using it injects
 * the green antigen and then depletes the stack through the widget.
 */
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class Antigen_Green : Antigen
    {
        static int EQUIPMENT_Antigen_Green = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_Antigen_Green");
        static int DESC_Antigen_Green = CoreLib.StringUtil.JenkinsHash( "DESC_Antigen_Green" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Antigen_Green;
        }

        public override Texture2D Icon
        {
            get { return AntigenGreenIcon; }
        }

        public override float GetPrice()
        {
            return 20f;
        }

        public override InfectionType GetInfectionType()
        {
            return InfectionType.Green;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_Antigen_Green ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_Antigen_Green ) );
        }

        /// <summary>
        /// Returns false unless some injury of this character carries the green infection type,
        /// which hides the use option.
        /// </summary>
        public override bool CanBeUsedFromInfoScreen( Character character )
        {
            return character.HasInjuryWithInfectionType( InfectionType.Green );
        }

        public override bool OnUsedFromInfoScreen( Character character, EquipmentWidget widget )
        {
            // The character injects itself. The depletion call follows the injection, then true
            // reports that the use succeeded.
            character.InjectAntigen( character, InfectionType.Green );
            widget.OnUseDepletableEquipment();
            return true;
        }
    }
}
