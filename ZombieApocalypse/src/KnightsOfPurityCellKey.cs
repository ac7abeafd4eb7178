/*
 * A key for one cell gate. Its name and description are translated from string hashes, and
 * UnlocksGate matches a single hashed unique id.
 */
using System.Text;

namespace ZombieApocalypse
{
    public class KnightsOfPurityCellKey : Key
    {
        static int EQUIPMENT_KnightsOfPurityCellKey = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_KnightsOfPurityCellKey");
        static int DESC_KnightsOfPurityCellKey = CoreLib.StringUtil.JenkinsHash("DESC_KnightsOfPurityCellKey");

        /// <summary>
        /// This is public and computed once when the class loads, so code outside the class can
        /// read the same gate id.
        /// </summary>
        public static int UNIQUEID_KnightsOfPurityCellGate = CoreLib.StringUtil.JenkinsHash( "UNIQUEID_KnightsOfPurityCellGate" );

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.KnightsOfPurityCellKey;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_KnightsOfPurityCellKey ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_KnightsOfPurityCellKey ) );
        }

        /// <summary>
        /// Returns false for any id that is not the hash above.
        /// </summary>
        public override bool UnlocksGate( int gateUniqueId )
        {
            return gateUniqueId == UNIQUEID_KnightsOfPurityCellGate;
        }
    }
}
