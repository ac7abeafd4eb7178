/*
 * A key whose name and description come from string hashes. UnlocksGate compares the caller's gate
 * id against two hashed unique ids.
 */
using System.Text;

namespace ZombieApocalypse
{
    public class BlackButteKey : Key
    {
        static int EQUIPMENT_BlackButteKey = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_BlackButteKey");
        static int DESC_BlackButteKey = CoreLib.StringUtil.JenkinsHash("DESC_BlackButteKey");

        /// <summary>
        /// These gate ids are hashes of fixed strings, so a gate matches only if its own unique id
        /// equals one of these values.
        /// </summary>
        static int UNIQUEID_BlackButteGate1 = CoreLib.StringUtil.JenkinsHash("UNIQUEID_BlackButteGate1");
        static int UNIQUEID_BlackButteGate2 = CoreLib.StringUtil.JenkinsHash("UNIQUEID_BlackButteGate2");

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.BlackButteKey;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_BlackButteKey ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_BlackButteKey ) );
        }

        /// <summary>
        /// Returns true for either of the two gate ids above and false for any other id.
        /// </summary>
        public override bool UnlocksGate(int gateUniqueId)
        {
            return gateUniqueId == UNIQUEID_BlackButteGate1 ||
                   gateUniqueId == UNIQUEID_BlackButteGate2;
        }
    }
}
