/*
 * Loads the blur shader and keeps handles to its Tex and TexSize inputs and its two Gaussian blur
 * passes. Callers can then set the inputs and apply each stage without looking them up by name
 * every frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class BlurEffectWrapper : EffectWrapper
    {
        public EffectParameter Tex;
        public EffectParameter TexSize;
        public EffectPass GaussianBlurStage1;
        public EffectPass GaussianBlurStage2;

        public override void Init()
        {
            base.Init();

            // The load follows base.Init, and every handle below is read from the effect loaded
            // here.
            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\Blur");

            Tex = _effect.Parameters["Tex"];
            TexSize = _effect.Parameters["TexSize"];
            GaussianBlurStage1 = _effect.Techniques["Technique1"].Passes["GaussianBlurStage1"];
            GaussianBlurStage2 = _effect.Techniques["Technique1"].Passes["GaussianBlurStage2"];
        }
    }
}
