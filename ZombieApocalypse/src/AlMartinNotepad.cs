/*
 * A notepad item whose display name, description and speech are keyed by string hashes computed
 * once when the class loads. The shared Notepad base turns the speech hash into a queued speech
 * when the item is used from the info screen.
 */
using System.Text;

namespace ZombieApocalypse
{
    public class AlMartinNotepad : Notepad
    {
        static int EQUIPMENT_AlMartinNotepad = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_AlMartinNotepad");
        static int DESC_AlMartinNotepad = CoreLib.StringUtil.JenkinsHash( "DESC_AlMartinNotepad" );
        /// <summary>
        /// GetSpeechHash returns this hash, and the base class passes it to the story manager to
        /// find the speech to queue.
        /// </summary>
        static int SPEECH_AlMartinNotepad = CoreLib.StringUtil.JenkinsHash( "SPEECH_AlMartinNotepad" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.AlMartinNotepad;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_AlMartinNotepad ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_AlMartinNotepad ) );
        }

        public override int GetSpeechHash()
        {
            return SPEECH_AlMartinNotepad;
        }
    }
}
