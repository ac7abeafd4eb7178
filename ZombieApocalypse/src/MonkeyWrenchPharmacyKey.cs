/*
 * A key that opens one place. Its name and description are translated from string hashes, and
 * UnlocksGate checks a single hashed unique id.
 */
using System.Text;

namespace ZombieApocalypse
{
    public class MonkeyWrenchPharmacyKey : Key
    {
        /// <summary>
        /// The name hash is public, unlike the description hash, so it can be read from outside
        /// this class.
        /// </summary>
        public static int EQUIPMENT_MonkeyWrenchPharmacyKey = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_MonkeyWrenchPharmacyKey");
        static int DESC_MonkeyWrenchPharmacyKey = CoreLib.StringUtil.JenkinsHash("DESC_MonkeyWrenchPharmacyKey");

        public static int UNIQUEID_MonkeyWrenchPharmacy = CoreLib.StringUtil.JenkinsHash( "UNIQUEID_MonkeyWrenchPharmacy" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.MonkeyWrenchPharmacyKey;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_MonkeyWrenchPharmacyKey ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_MonkeyWrenchPharmacyKey ) );
        }

        /// <summary>
        /// Returns true only when the caller's id equals the hash above.
        /// </summary>
        public override bool UnlocksGate( int gateUniqueId )
        {
            return gateUniqueId == UNIQUEID_MonkeyWrenchPharmacy;
        }
    }
}
