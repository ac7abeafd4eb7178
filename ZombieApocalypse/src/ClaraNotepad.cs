/*
 * A notepad whose name, description and speech are fixed string hashes. GetSpeechHash hands the
 * speech hash to the Notepad base, which looks it up when the item is used from the info screen.
 */
using System.Text;

namespace ZombieApocalypse
{
    public class ClaraNotepad : Notepad
    {
        static int EQUIPMENT_ClaraNotepad = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_ClaraNotepad");
        static int DESC_ClaraNotepad = CoreLib.StringUtil.JenkinsHash( "DESC_ClaraNotepad" );
        /// <summary>
        /// This is the only speech hash the notepad exposes, and GetSpeechHash returns it on every
        /// call.
        /// </summary>
        static int SPEECH_ClaraNotepad1 = CoreLib.StringUtil.JenkinsHash( "SPEECH_ClaraNotepad1" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.ClaraNotepad;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_ClaraNotepad ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_ClaraNotepad ) );
        }

        public override int GetSpeechHash()
        {
            return SPEECH_ClaraNotepad1;
        }
    }
}
