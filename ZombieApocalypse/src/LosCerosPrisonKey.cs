/*
 * A key that opens two gates. UnlocksGate compares the caller's id against two hashed unique ids,
 * and the name and description are translated from their own hashes.
 */
using System.Text;

namespace ZombieApocalypse
{
    public class LosCerosPrisonKey : Key
    {
        static int EQUIPMENT_LosCerosPrisonKey = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_LosCerosPrisonKey");
        static int DESC_LosCerosPrisonKey = CoreLib.StringUtil.JenkinsHash("DESC_LosCerosPrisonKey");

        /// <summary>
        /// Both gate ids are public hashes of fixed strings, so a gate's unique id must equal one
        /// of these values for the key to open it.
        /// </summary>
        public static int UNIQUEID_LosCerosPrisonGate1 = CoreLib.StringUtil.JenkinsHash("UNIQUEID_LosCerosPrisonGate1");
        public static int UNIQUEID_LosCerosPrisonGate2 = CoreLib.StringUtil.JenkinsHash("UNIQUEID_LosCerosPrisonGate2");

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.LosCerosPrisonKey;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_LosCerosPrisonKey ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_LosCerosPrisonKey ) );
        }

        /// <summary>
        /// Returns true for either gate id and false for any other id.
        /// </summary>
        public override bool UnlocksGate( int gateUniqueId )
        {
            return gateUniqueId == UNIQUEID_LosCerosPrisonGate1 ||
                   gateUniqueId == UNIQUEID_LosCerosPrisonGate2;
        }
    }
}
