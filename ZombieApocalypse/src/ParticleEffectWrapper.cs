/*
 * Loads the particle shader and keeps handles for transforms, shadow-map inputs, camera direction,
 * a directional light and the particle texture. Both passes sit in Technique1, where LitPass keeps
 * its shader name and Pass maps to Pass1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class ParticleEffectWrapper : EffectWrapper
    {
        public EffectParameter WorldViewProj;
        public EffectParameter ShadowWorldViewProj;
        public EffectParameter ShadowMapParams;
        public EffectParameter CamDirection;        

        public EffectParameter LightDirection;
        public EffectParameter LightDiffuseColour;
        public EffectParameter LightAmbientColour;

        public EffectParameter Tex;
        
        public EffectParameter ShadowMap;
        public EffectPass Pass;
        public EffectPass LitPass;

        public override void Init()
        {
            base.Init();

            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\Particle");

            WorldViewProj = _effect.Parameters["WorldViewProj"];
            ShadowWorldViewProj = _effect.Parameters["ShadowWorldViewProj"];
            // ShadowWorldViewProj, ShadowMap and ShadowMapParams match the names
            // SkinnedModelEffect fills from DrawParams, so callers can feed both effects the same
            // sun shadow data.
            ShadowMapParams = _effect.Parameters["ShadowMapParams"];
            CamDirection = _effect.Parameters["CamDirection"];

            LightDirection = _effect.Parameters["LightDirection"];
            LightDiffuseColour = _effect.Parameters["LightDiffuseColour"];
            LightAmbientColour = _effect.Parameters["LightAmbientColour"];

            Tex = _effect.Parameters["Tex"];
            ShadowMap = _effect.Parameters["ShadowMap"];
            Pass = _effect.Techniques["Technique1"].Passes["Pass1"];
            LitPass = _effect.Techniques["Technique1"].Passes["LitPass"];
        }
    }
}
