/*
 * A key that opens two places, a gate and a bunker, both identified by hashed unique ids. Its name
 * and description are translated from string hashes.
 */
using System.Text;

namespace ZombieApocalypse
{
    public class HollowRockFarmKey : Key
    {
        /// <summary>
        /// The name hash is public, unlike the description hash, so it can be read from outside
        /// this class.
        /// </summary>
        public static int EQUIPMENT_HollowRockFarmKey = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_HollowRockFarmKey");
        static int DESC_HollowRockFarmKey = CoreLib.StringUtil.JenkinsHash("DESC_HollowRockFarmKey");

        /// <summary>
        /// Both ids are public hashes of fixed strings, and UnlocksGate compares them by value.
        /// </summary>
        public static int UNIQUEID_HollowRockFarmGate = CoreLib.StringUtil.JenkinsHash("UNIQUEID_HollowRockFarmGate");
        public static int UNIQUEID_HollowRockFarmBunker = CoreLib.StringUtil.JenkinsHash("UNIQUEID_HollowRockFarmBunker");

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.HollowRockFarmKey;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_HollowRockFarmKey ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_HollowRockFarmKey ) );
        }

        /// <summary>
        /// Matches either the gate id or the bunker id, so this one key opens both.
        /// </summary>
        public override bool UnlocksGate(int gateUniqueId)
        {
            return gateUniqueId == UNIQUEID_HollowRockFarmGate ||
                   gateUniqueId == UNIQUEID_HollowRockFarmBunker;
        }
    }
}
