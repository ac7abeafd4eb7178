/*
 * A key that opens a single house. UnlocksGate compares the caller's id against one hashed unique
 * id, and the name and description are translated from their own hashes.
 */
using System.Text;

namespace ZombieApocalypse
{
    public class JohnnyCaseyHouseKey : Key
    {
        /// <summary>
        /// The name hash is public, while the description hash stays private to this class.
        /// </summary>
        public static int EQUIPMENT_JohnnyCaseyHouseKey = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_JohnnyCaseyHouseKey");
        static int DESC_JohnnyCaseyHouseKey = CoreLib.StringUtil.JenkinsHash("DESC_JohnnyCaseyHouseKey");

        public static int UNIQUEID_JohnnyCaseysHouse = CoreLib.StringUtil.JenkinsHash("UNIQUEID_JohnnyCaseysHouse");

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.JohnnyCaseyHouseKey;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_JohnnyCaseyHouseKey ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_JohnnyCaseyHouseKey ) );
        }

        /// <summary>
        /// Returns true only for the house id above; every other id returns false.
        /// </summary>
        public override bool UnlocksGate(int gateUniqueId)
        {
            return gateUniqueId == UNIQUEID_JohnnyCaseysHouse;
        }
    }
}
