/*
 * Four single-tile plant props that differ only in their GameObjectType, shared model, height and
 * translation key. Each is created through its static Spawn, which sets the tile before calling
 * Init.
 */
using System.Text;
using CoreLib;

namespace ZombieApocalypse
{
    /// <summary>
    /// Its the BarrelCactus!
    /// </summary>
    public class BarrelCactus : SingleTileProp
    {
        /// <summary>
        /// Hash of the key string, computed once per type and passed to GameImpl.Translate whenever
        /// the display name is built.
        /// </summary>
        private static int PROP_BarrelCactus = CoreLib.StringUtil.JenkinsHash("PROP_BarrelCactus");
        public override GameObjectType GetGameObjectType() { return GameObjectType.BarrelCactus; }
        /// <summary>
        /// Returns the model held statically on SingleTileProp, so every BarrelCactus shares one
        /// BasicModelWrapper.
        /// </summary>
        public override BasicModelWrapper Model { get { return SingleTileProp.BarrelCactusModel; } }
        /// <summary>
        /// Height 1, against 2 for PearCactus and 3 for SaguaroCactus.
        /// </summary>
        public override float GetHeight() { return 1; }
        /// <summary>
        /// All four prop types return true here.
        /// </summary>
        public override bool CanEncloseAnArea() { return true; }
        public BarrelCactus() { }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            // Appends to the caller's StringBuilder without clearing it.
            sb.Append(GameImpl.Translate(PROP_BarrelCactus));
        }

        /// <summary>
        /// Assigns _tile before Init, so Init runs with the tile already set; the parameterless
        /// constructor leaves it unset.
        /// </summary>
        public static BarrelCactus Spawn(TerrainCoord tile)
        {
            var result = new BarrelCactus();
            result._tile = tile;
            result.Init();
            return result;
        }
    }

    /// <summary>
    /// Its the PearCactus!
    /// </summary>
    public class PearCactus : SingleTileProp
    {
        private static int PROP_PearCactus = CoreLib.StringUtil.JenkinsHash("PROP_PearCactus");
        public override GameObjectType GetGameObjectType() { return GameObjectType.PearCactus; }
        public override BasicModelWrapper Model { get { return SingleTileProp.PearCactusModel; } }
        public override float GetHeight() { return 2; }
        public override bool CanEncloseAnArea() { return true; }
        public PearCactus() { }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_PearCactus));
        }

        public static PearCactus Spawn(TerrainCoord tile)
        {
            var result = new PearCactus();
            result._tile = tile;
            result.Init();
            return result;
        }
    }

    /// <summary>
    /// Its the SaguaroCactus!
    /// </summary>
    public class SaguaroCactus : SingleTileProp
    {
        private static int PROP_SaguaroCactus = CoreLib.StringUtil.JenkinsHash("PROP_SaguaroCactus");
        public override GameObjectType GetGameObjectType() { return GameObjectType.SaguaroCactus; }
        public override BasicModelWrapper Model { get { return SingleTileProp.SaguaroCactusModel; } }
        /// <summary>
        /// The tallest of the four props.
        /// </summary>
        public override float GetHeight() { return 3; }
        public override bool CanEncloseAnArea() { return true; }
        public SaguaroCactus() { }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_SaguaroCactus));
        }

        public static SaguaroCactus Spawn(TerrainCoord tile)
        {
            var result = new SaguaroCactus();
            result._tile = tile;
            result.Init();
            return result;
        }
    }

    /// <summary>
    /// Its the YuccaWhipplei!
    /// </summary>
    public class YuccaWhipplei : SingleTileProp
    {
        private static int PROP_YuccaWhipplei = CoreLib.StringUtil.JenkinsHash("PROP_YuccaWhipplei");
        public override GameObjectType GetGameObjectType() { return GameObjectType.YuccaWhipplei; }
        public override BasicModelWrapper Model { get { return SingleTileProp.YuccaWhippleiModel; } }
        public override float GetHeight() { return 1; }
        public override bool CanEncloseAnArea() { return true; }
        public YuccaWhipplei() { }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_YuccaWhipplei));
        }

        /// <summary>
        /// Same order as the other Spawn methods: tile first, then Init.
        /// </summary>
        public static YuccaWhipplei Spawn(TerrainCoord tile)
        {
            var result = new YuccaWhipplei();
            result._tile = tile;
            result.Init();
            return result;
        }
    }
}
