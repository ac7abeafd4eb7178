/*
 * Loads the minimap shader and exposes its parameters and four passes: terrain, dots, frustum and
 * frustum outline. All four passes come from one technique and share WorldViewProj, Tex, FogOfWar
 * and TerrainSize. A value set for one pass stays on the effect for the next pass until it is
 * changed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class MinimapEffect : EffectWrapper
    {
        public EffectParameter WorldViewProj;
        public EffectParameter Tex;
        public EffectParameter FogOfWar;
        public EffectParameter TerrainSize;
        public EffectPass TerrainPass;
        public EffectPass DotPass;
        public EffectPass FrustumPass;
        public EffectPass FrustumOutlinePass;

        public override void Init()
        {
            base.Init();

            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\Minimap");

            WorldViewProj = _effect.Parameters["WorldViewProj"];
            Tex = _effect.Parameters["Tex"];
            FogOfWar = _effect.Parameters["FogOfWar"];
            TerrainSize = _effect.Parameters["TerrainSize"];

            // Every pass is read from the same technique, so one loaded effect serves the whole
            // minimap draw.
            TerrainPass = _effect.Techniques["Technique1"].Passes["TerrainPass"];
            DotPass = _effect.Techniques["Technique1"].Passes["DotPass"];
            FrustumPass = _effect.Techniques["Technique1"].Passes["FrustumPass"];
            FrustumOutlinePass = _effect.Techniques["Technique1"].Passes["FrustumOutlinePass"];
        }
    }
}
