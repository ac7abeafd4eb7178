/*
 * A notepad whose name, description and speech come from string hashes computed once at class
 * load. The Notepad base calls GetSpeechHash to find the speech it queues when the item is used
 * from the info screen.
 */
using System.Text;

namespace ZombieApocalypse
{
    public class FelipeNotepad : Notepad
    {
        static int EQUIPMENT_FelipeNotepad = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_FelipeNotepad");
        static int DESC_FelipeNotepad = CoreLib.StringUtil.JenkinsHash( "DESC_FelipeNotepad" );
        /// <summary>
        /// GetSpeechHash returns this hash, and it is the only speech this notepad can trigger.
        /// </summary>
        static int SPEECH_FelipeNotepad1 = CoreLib.StringUtil.JenkinsHash( "SPEECH_FelipeNotepad1" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.FelipeNotepad;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_FelipeNotepad ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_FelipeNotepad ) );
        }

        public override int GetSpeechHash()
        {
            return SPEECH_FelipeNotepad1;
        }
    }
}
