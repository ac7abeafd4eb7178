/*
 * Defines an abstract key that gives every subclass the same icon, a tiny weight, a price of 0,
 * and protection from destruction. UnlocksGate returns false unless a subclass overrides it. Each
 * concrete key compares the gate id it is given against integer ids produced by JenkinsHash from
 * fixed strings. Because the match is by hash value, a gate matches when it carries the same
 * hashed id, not the string itself. Some of these ids are public static so other code can refer to
 * the same values. A key opens between one and five gates, depending on its subclass.
 */
using CoreLib;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public abstract class Key : Equipment
    {
        public override Texture2D Icon { get { return Equipment.KeyIcon; } }
        public override float GetWeight() { return 0.01f; }
        public override float GetPrice() { return 0; }
        /// <summary>
        /// Keys cannot be destroyed, unlike items that keep the base's answer.
        /// </summary>
        public override bool CanBeDestroyed() { return false; }
        /// <summary>
        /// The default is false, so a key subclass that does not override this opens nothing.
        /// </summary>
        public virtual bool UnlocksGate(int gateUniqueId) { return false; }
    } 
    public class DejadoCarParkKey : Key
    {
        static int EQUIPMENT_DejadoCarParkKey = StringUtil.JenkinsHash("EQUIPMENT_DejadoCarParkKey");
        static int DESC_DejadoCarParkKey = StringUtil.JenkinsHash("DESC_DejadoCarParkKey");
        /// <summary>
        /// Private, so only this class can match against it.
        /// </summary>
        static int UNIQUEID_DejadoCarParkGate = StringUtil.JenkinsHash("UNIQUEID_DejadoCarParkGate");
        public override GameObjectType GetGameObjectType() { return GameObjectType.DejadoCarParkKey; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_DejadoCarParkKey));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_DejadoCarParkKey));
        }
        public override bool UnlocksGate(int gateUniqueId)
        {
            // Matches exactly one gate id; any other value returns false.
            return gateUniqueId == UNIQUEID_DejadoCarParkGate;
        }
    }
    public class GunStoreKey : Key
    {
        /// <summary>
        /// Unlike the description key, the name key is public so other code can reuse the same
        /// hashed value.
        /// </summary>
        public static int EQUIPMENT_GunStoreKey = StringUtil.JenkinsHash("EQUIPMENT_GunStoreKey");
        static int DESC_GunStoreKey = StringUtil.JenkinsHash("DESC_GunStoreKey");
        public static int UNIQUEID_GunStoreGate = StringUtil.JenkinsHash("UNIQUEID_GunStoreGate");
        public static int UNIQUEID_GunStore = StringUtil.JenkinsHash("UNIQUEID_GunStore");
        public override GameObjectType GetGameObjectType() { return GameObjectType.GunStoreKey; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_GunStoreKey));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_GunStoreKey));
        }
        public override bool UnlocksGate(int gateUniqueId)
        {
            // Matches two ids: the store itself and its gate. For example,
            // JenkinsHash("UNIQUEID_GunStore") as the argument returns true.
            return gateUniqueId == UNIQUEID_GunStore || gateUniqueId == UNIQUEID_GunStoreGate;
        }
    }
    public class CactusSpringsPoliceStationKey : Key
    {
        public static int EQUIPMENT_CactusSpringsPoliceStationKey = StringUtil.JenkinsHash("EQUIPMENT_CactusSpringsPoliceStationKey");
        static int DESC_CactusSpringsPoliceStationKey = StringUtil.JenkinsHash("DESC_CactusSpringsPoliceStationKey");
        public static int UNIQUEID_CactusSpringsPoliceStationGate = StringUtil.JenkinsHash("UNIQUEID_CactusSpringsPoliceStationGate");
        public static int UNIQUEID_CactusSpringsPoliceStationGate2 = StringUtil.JenkinsHash("UNIQUEID_CactusSpringsPoliceStationGate2");
        public override GameObjectType GetGameObjectType() { return GameObjectType.CactusSpringsPoliceStationKey; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_CactusSpringsPoliceStationKey));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_CactusSpringsPoliceStationKey));
        }
        public override bool UnlocksGate(int gateUniqueId)
        {
            // Matches the two police station gate ids and nothing else.
            return gateUniqueId == UNIQUEID_CactusSpringsPoliceStationGate || gateUniqueId == UNIQUEID_CactusSpringsPoliceStationGate2;
        }
    }
    public class BuckeyeHospitalKey : Key
    {
        public static int EQUIPMENT_BuckeyeHospitalKey = StringUtil.JenkinsHash("EQUIPMENT_BuckeyeHospitalKey");
        static int DESC_BuckeyeHospitalKey = StringUtil.JenkinsHash("DESC_BuckeyeHospitalKey");
        public static int UNIQUEID_BuckeyeHospital = StringUtil.JenkinsHash("UNIQUEID_BuckeyeHospital");
        public static int UNIQUEID_BuckeyeHospitalGate = StringUtil.JenkinsHash("UNIQUEID_BuckeyeHospitalGate");
        public static int UNIQUEID_BuckeyeHospitalGate2 = StringUtil.JenkinsHash("UNIQUEID_BuckeyeHospitalGate2");
        public override GameObjectType GetGameObjectType() { return GameObjectType.BuckeyeHospitalKey; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_BuckeyeHospitalKey));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_BuckeyeHospitalKey));
        }
        public override bool UnlocksGate(int gateUniqueId)
        {
            // Matches three ids: the hospital itself and its two gates.
            return gateUniqueId == UNIQUEID_BuckeyeHospital ||
                gateUniqueId == UNIQUEID_BuckeyeHospitalGate ||
                gateUniqueId == UNIQUEID_BuckeyeHospitalGate2;
        }
    }
    public class CorpseValleyKey : Key
    {
        static int EQUIPMENT_CorpseValleyKey = StringUtil.JenkinsHash("EQUIPMENT_CorpseValleyKey");
        static int DESC_CorpseValleyKey = StringUtil.JenkinsHash("DESC_CorpseValleyKey");
        /// <summary>
        /// Five gate ids, all private; only UnlocksGate below uses them.
        /// </summary>
        static int UNIQUEID_CorpseValleyNorthGate1 = StringUtil.JenkinsHash("UNIQUEID_CorpseValleyNorthGate1");
        static int UNIQUEID_CorpseValleyNorthGate2 = StringUtil.JenkinsHash("UNIQUEID_CorpseValleyNorthGate2");
        static int UNIQUEID_CorpseValleySouthGate1 = StringUtil.JenkinsHash("UNIQUEID_CorpseValleySouthGate1");
        static int UNIQUEID_CorpseValleySouthGate2 = StringUtil.JenkinsHash("UNIQUEID_CorpseValleySouthGate2");
        static int UNIQUEID_CorpseValleyWestGate = StringUtil.JenkinsHash("UNIQUEID_CorpseValleyWestGate");
        public override GameObjectType GetGameObjectType() { return GameObjectType.CorpseValleyKey; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_CorpseValleyKey));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_CorpseValleyKey));
        }
        public override bool UnlocksGate(int gateUniqueId)
        {
            // Returns true if the id equals any of the five gate hashes. The chain of OR tests
            // stops at the first match.
            return gateUniqueId == UNIQUEID_CorpseValleyNorthGate1 ||
                         gateUniqueId == UNIQUEID_CorpseValleyNorthGate2 ||
                         gateUniqueId == UNIQUEID_CorpseValleySouthGate1 ||
                         gateUniqueId == UNIQUEID_CorpseValleySouthGate2 ||
                         gateUniqueId == UNIQUEID_CorpseValleyWestGate;
        }
    }
    public class PequenoPharmacyKey : Key
    {
        public static int EQUIPMENT_PequenoPharmacyKey = StringUtil.JenkinsHash("EQUIPMENT_PequenoPharmacyKey");
        static int DESC_PequenoPharmacyKey = StringUtil.JenkinsHash("DESC_PequenoPharmacyKey");
        public static int UNIQUEID_PequenoPharmacy = StringUtil.JenkinsHash("UNIQUEID_PequenoPharmacy");
        public static int UNIQUEID_PequenoPharmacyGate1 = StringUtil.JenkinsHash("UNIQUEID_PequenoPharmacyGate1");
        public static int UNIQUEID_PequenoPharmacyGate2 = StringUtil.JenkinsHash("UNIQUEID_PequenoPharmacyGate2");
        public override GameObjectType GetGameObjectType() { return GameObjectType.PequenoPharmacyKey; }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_PequenoPharmacyKey));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_PequenoPharmacyKey));
        }
        public override bool UnlocksGate(int gateUniqueId)
        {
            // Matches the two pharmacy gates and the pharmacy's own id. The order of the tests
            // does not change the result.
            return gateUniqueId == UNIQUEID_PequenoPharmacyGate1 ||
                   gateUniqueId == UNIQUEID_PequenoPharmacyGate2 ||
                   gateUniqueId == UNIQUEID_PequenoPharmacy;
        }
    }
}
