/*
 * Loads the depth-of-field shader and keeps handles for its depth range (DofMinZ, DofMaxZ), the
 * sharp texture Tex and the blurred texture BlurTex. It also keeps three passes from one
 * technique: two Gaussian blur stages and the DoF pass. A caller can therefore blur, bind the
 * result to BlurTex and run DoF, all on this one effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class DepthOfFieldEffectWrapper : EffectWrapper
    {
        public EffectParameter DofMinZ;
        public EffectParameter DofMaxZ;
        public EffectParameter Tex;
        public EffectParameter BlurTex;
        public EffectPass GaussianBlurStage1;
        public EffectPass GaussianBlurStage2;
        public EffectPass DoF;

        public override void Init()
        {
            base.Init();

            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\DepthOfField");

            DofMinZ = _effect.Parameters["DofMinZ"];
            DofMaxZ = _effect.Parameters["DofMaxZ"];
            Tex = _effect.Parameters["Tex"];
            BlurTex = _effect.Parameters["BlurTex"];

            GaussianBlurStage1 = _effect.Techniques["Technique1"].Passes["GaussianBlurStage1"];
            GaussianBlurStage2 = _effect.Techniques["Technique1"].Passes["GaussianBlurStage2"];
            DoF = _effect.Techniques["Technique1"].Passes["DoF"];
        }
    }
}
