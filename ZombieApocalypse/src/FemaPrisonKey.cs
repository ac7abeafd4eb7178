/*
 * A key that opens a single gate. UnlocksGate compares the caller's gate id against one hashed
 * unique id, and the name and description are translated from their own hashes.
 */
using System.Text;

namespace ZombieApocalypse
{
    public class FemaPrisonKey : Key
    {
        static int EQUIPMENT_FemaPrisonKey = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_FemaPrisonKey");
        static int DESC_FemaPrisonKey = CoreLib.StringUtil.JenkinsHash("DESC_FemaPrisonKey");

        /// <summary>
        /// This field is public, so the gate id can be read outside this class.
        /// </summary>
        public static int UNIQUEID_FemaPrisonGate = CoreLib.StringUtil.JenkinsHash( "UNIQUEID_FemaPrisonGate" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.FemaPrisonKey;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_FemaPrisonKey ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_FemaPrisonKey ) );
        }

        /// <summary>
        /// Any id other than the hash above returns false.
        /// </summary>
        public override bool UnlocksGate( int gateUniqueId )
        {
            return gateUniqueId == UNIQUEID_FemaPrisonGate;
        }
    }
}
