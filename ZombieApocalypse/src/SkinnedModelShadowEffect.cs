/*
 * Loads the skinned-model shadow shader and keeps handles for the transform, the bone palette and
 * the three facial weight parameters. It also keeps a body pass and a head pass for the shadow
 * map. The weight parameters share their names with those on SkinnedModelEffect, so callers can
 * set matching values on both effects.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class SkinnedModelShadowEffect : EffectWrapper
    {
        public EffectParameter WorldViewProj;
        public EffectParameter Bones;
        public EffectParameter ExpressionsWeights;
        public EffectParameter FacialFeaturesWeights;
        public EffectParameter SpeakingAndBlinkingWeights;

        public EffectTechnique ShadowMapTechnique;
        public EffectPass ShadowMapPass;
        public EffectPass HeadShadowMapPass;

        public override void Init()
        {
            base.Init();

            // Unlike SkinnedModelEffect, this loads through the content manager rather than
            // cloning. Instances loaded from the same manager therefore share one Effect and its
            // parameter values.
            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\SkinnedModelShadow");

            WorldViewProj = _effect.Parameters["WorldViewProj"];
            Bones = _effect.Parameters["Bones"];
            ExpressionsWeights = _effect.Parameters["ExpressionsWeights"];
            FacialFeaturesWeights = _effect.Parameters["FacialFeaturesWeights"];
            SpeakingAndBlinkingWeights = _effect.Parameters["SpeakingAndBlinkingWeights"];

            // Both passes come from ShadowMapTechnique, which is looked up once and reused for
            // each pass lookup.
            ShadowMapTechnique = _effect.Techniques["ShadowMapTechnique"];
            ShadowMapPass = ShadowMapTechnique.Passes["ShadowMapPass"];
            HeadShadowMapPass = ShadowMapTechnique.Passes["HeadShadowMapPass"];
        }
    }
}
