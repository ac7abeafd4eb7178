/*
 * A key that opens three places. UnlocksGate matches the hospital id and two gate ids, all hashed
 * once from fixed strings, while the name and description are translated from their own hashes.
 */
using System.Text;

namespace ZombieApocalypse
{
    public class RedSandsHospitalKey : Key
    {
        /// <summary>
        /// The name hash is public, unlike the description hash, so it is readable outside the
        /// class.
        /// </summary>
        public static int EQUIPMENT_RedSandsHospitalKey = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_RedSandsHospitalKey");
        static int DESC_RedSandsHospitalKey = CoreLib.StringUtil.JenkinsHash("DESC_RedSandsHospitalKey");

        /// <summary>
        /// All three ids are public, so other code can refer to the same hashed places.
        /// </summary>
        public static int UNIQUEID_RedSandsHospital = CoreLib.StringUtil.JenkinsHash("UNIQUEID_RedSandsHospital");
        public static int UNIQUEID_RedSandsHospitalGate1 = CoreLib.StringUtil.JenkinsHash("UNIQUEID_RedSandsHospitalGate1");
        public static int UNIQUEID_RedSandsHospitalGate2 = CoreLib.StringUtil.JenkinsHash("UNIQUEID_RedSandsHospitalGate2");

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.RedSandsHospitalKey;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_RedSandsHospitalKey ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_RedSandsHospitalKey ) );
        }

        public override bool UnlocksGate(int gateUniqueId)
        {
            // An id equal to any of the three hashes returns true, and every other id returns
            // false.
            return gateUniqueId == UNIQUEID_RedSandsHospital ||
                   gateUniqueId == UNIQUEID_RedSandsHospitalGate1 ||
                   gateUniqueId == UNIQUEID_RedSandsHospitalGate2;
        }
    }
}
