/*
 * An insulin syringe priced at 60 that cannot be destroyed. It can be used from the info screen
 * only by a diabetic character whose blood sugar has reached one dose. Using it injects that dose
 * and depletes the stack.
 */
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class Insulin : Syringe
    {
        /// <summary>
        /// One dose equals Sun.DayLengthSecs. This single value serves as both the usability
        /// threshold and the amount injected.
        /// </summary>
        public static float InjectionAmount = Sun.DayLengthSecs;

        static int EQUIPMENT_Insulin = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_Insulin");
        static int DESC_Insulin = CoreLib.StringUtil.JenkinsHash( "DESC_Insulin" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Insulin;
        }

        public override Texture2D Icon
        {
            get { return InsulinIcon; }
        }

        public override float GetPrice()
        {
            return 60f;
        }

        public override bool CanBeDestroyed()
        {
            return false;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_Insulin ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_Insulin ) );
        }

        public override bool CanBeUsedFromInfoScreen( Character character )
        {
            // For a diabetic character, blood sugar exactly equal to the dose already allows use.
            // Any lower value hides the option, as does a character without diabetes.
            return character.HasDiabetes() && character.GetBloodSugar() >= InjectionAmount;
        }

        public override bool OnUsedFromInfoScreen( Character character, EquipmentWidget widget )
        {
            // The character receives the same amount that the usability check compared against.
            character.InjectInsulin( InjectionAmount );
            widget.OnUseDepletableEquipment();
            return true;
        }
    }
}
