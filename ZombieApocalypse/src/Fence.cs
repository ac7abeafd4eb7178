/*
 * Defines three fence kinds on top of BaseFence, each giving its own object type, model set,
 * display name and damage values through overrides; anything a class does not override, such as
 * PicketFence's repair type and amount, comes from BaseFence. Each class has a static Spawn
 * factory that builds the fence on a given tile and runs the same setup sequence.
 */
namespace ZombieApocalypse
{
    class Fence : BaseFence
    {
        /// <summary>
        /// Stores the tile before the setup calls so they run on a placed fence, then calls
        /// UpdateModelAndAngle, Init and RecalcNeighbours, the same order used by the other two
        /// Spawn methods.
        /// </summary>
        public static Fence Spawn(TerrainCoord tile)
        {
            Fence fence = new Fence();

            fence._tile = tile;
            fence.UpdateModelAndAngle();
            fence.Init();
            fence.RecalcNeighbours();

            return fence;
        }

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Fence;
        }

        public override BasicModelWrapper[] GetFenceModels()
        {
            return FenceModels;
        }

        public override bool HasTransparentStuff()
        {
            return true;
        }

        /// <summary>
        /// The translation key is hashed once when the class initialises, and the hash is looked up
        /// again on each BuildDisplayName call.
        /// </summary>
        private static int PROP_WireFence = CoreLib.StringUtil.JenkinsHash("PROP_WireFence");

        /// <summary>
        /// The noStrangers flag is ignored here, so the name is always the translated wire-fence
        /// text.
        /// </summary>
        public override void BuildDisplayName(System.Text.StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_WireFence));
        }

        public override bool IsFlammable()
        {
            return false;
        }

        /// <summary>
        /// A wire fence takes 10 damage, twice the picket fence's 5.
        /// </summary>
        public override float GetMaxDamage()
        {
            return 10.0f;
        }

        public override ResourceType GetRepairResourceType()
        {
            return ResourceType.ChickenWire;
        }

        /// <summary>
        /// The fence is repaired with a quarter unit of chicken wire, where the corrugated fence
        /// uses the same amount of wood.
        /// </summary>
        public override float GetRepairResourceNeeded()
        {
            return 0.25f;
        }
    }

    class CorrugatedFence : BaseFence
    {
        public static CorrugatedFence Spawn(TerrainCoord tile)
        {
            CorrugatedFence fence = new CorrugatedFence();

            fence._tile = tile;
            fence.UpdateModelAndAngle();
            fence.Init();
            fence.RecalcNeighbours();

            return fence;
        }

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.CorrugatedFence;
        }

        public override BasicModelWrapper[] GetFenceModels()
        {
            return CorrugatedFenceModels;
        }

        public override bool HasTransparentStuff()
        {
            return true;
        }

        private static int PROP_CorrugatedFence = CoreLib.StringUtil.JenkinsHash("PROP_CorrugatedFence");

        /// <summary>
        /// The noStrangers flag is ignored; only the translated corrugated-fence text is appended.
        /// </summary>
        public override void BuildDisplayName(System.Text.StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_CorrugatedFence));
        }

        public override float GetMaxDamage()
        {
            return 10.0f;
        }

        public override ResourceType GetRepairResourceType()
        {
            return ResourceType.Wood;
        }

        public override float GetRepairResourceNeeded()
        {
            return 0.25f;
        }
    }

    class PicketFence : BaseFence
    {
        /// <summary>
        /// The setup order matches the other fences: tile first, then model and angle, Init and
        /// neighbour recalculation.
        /// </summary>
        public static PicketFence Spawn(TerrainCoord tile)
        {
            PicketFence fence = new PicketFence();

            fence._tile = tile;
            fence.UpdateModelAndAngle();
            fence.Init();
            fence.RecalcNeighbours();

            return fence;
        }

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.PicketFence;
        }

        public override BasicModelWrapper[] GetFenceModels()
        {
            return PicketFenceModels;
        }

        private static int PROP_PicketFence = CoreLib.StringUtil.JenkinsHash("PROP_PicketFence");

        public override void BuildDisplayName(System.Text.StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_PicketFence));
        }

        /// <summary>
        /// Half the damage capacity of the other two fences.
        /// </summary>
        public override float GetMaxDamage()
        {
            return 5.0f;
        }

        /// <summary>
        /// The only fence here that reports itself flammable; the wire fence returns false and the
        /// corrugated fence uses the BaseFence answer.
        /// </summary>
        public override bool IsFlammable()
        {
            return true;
        }
    }
}
