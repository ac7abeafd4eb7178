/*
 * Loads the outline shader and keeps handles for its inputs. These are a colour texture, a
 * normal-and-mesh-id texture, edge width and intensity, normal and depth thresholds, and
 * sensitivities for normals, depth, mesh id and eye. It also keeps the screen resolution and two
 * passes, Outline and OutlineAddAlpha. Parameters keep their values on the effect between draws,
 * so a caller needs to set only the changed ones before applying a pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class OutlineEffectWrapper : EffectWrapper
    {        
        public EffectParameter Tex;
        public EffectParameter NormalAndMeshId;
        public EffectParameter EdgeWidth;
        public EffectParameter EdgeIntensity;
        public EffectParameter NormalThreshold;
        public EffectParameter DepthThreshold;
        public EffectParameter NormalSensitivity;
        public EffectParameter DepthSensitivity;
        public EffectParameter MeshIdSensitivity;
        public EffectParameter EyeSensitivity;
        public EffectParameter ScreenResolution;
        public EffectPass Outline;
        public EffectPass OutlineAddAlpha;

        public override void Init()
        {
            base.Init();

            // ContentManager.Load caches by asset name, so every wrapper loaded through the same
            // manager gets the same Effect and shares its parameter values.
            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\Outline");

            Tex = _effect.Parameters["Tex"];
            NormalAndMeshId = _effect.Parameters["NormalAndMeshId"];
            EdgeWidth = _effect.Parameters["EdgeWidth"];
            EdgeIntensity = _effect.Parameters["EdgeIntensity"];
            NormalThreshold = _effect.Parameters["NormalThreshold"];
            DepthThreshold = _effect.Parameters["DepthThreshold"];
            NormalSensitivity = _effect.Parameters["NormalSensitivity"];
            DepthSensitivity = _effect.Parameters["DepthSensitivity"];
            MeshIdSensitivity = _effect.Parameters["MeshIdSensitivity"];
            EyeSensitivity = _effect.Parameters["EyeSensitivity"];
            ScreenResolution = _effect.Parameters["ScreenResolution"];

            Outline = _effect.Techniques["Technique1"].Passes["Outline"];
            OutlineAddAlpha = _effect.Techniques["Technique1"].Passes["OutlineAddAlpha"];
        }
    }
}
