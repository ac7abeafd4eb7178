/*
 * A key that opens one gate. UnlocksGate checks the caller's id against a single hashed unique id,
 * and the name and description are translated from hashes computed at class load.
 */
using System.Text;

namespace ZombieApocalypse
{
    public class GrandArmyCellKey : Key
    {
        static int EQUIPMENT_GrandArmyCellKey = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_GrandArmyCellKey");
        static int DESC_GrandArmyCellKey = CoreLib.StringUtil.JenkinsHash("DESC_GrandArmyCellKey");

        /// <summary>
        /// This field is public, so the gate id is readable outside the class.
        /// </summary>
        public static int UNIQUEID_GrandArmyCellGate = CoreLib.StringUtil.JenkinsHash( "UNIQUEID_GrandArmyCellGate" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.GrandArmyCellKey;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_GrandArmyCellKey ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_GrandArmyCellKey ) );
        }

        /// <summary>
        /// Returns true only when the id equals the hash above.
        /// </summary>
        public override bool UnlocksGate( int gateUniqueId )
        {
            return gateUniqueId == UNIQUEID_GrandArmyCellGate;
        }
    }
}
