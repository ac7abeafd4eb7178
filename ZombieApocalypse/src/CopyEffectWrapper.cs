/*
 * Loads the copy shader and keeps handles to its Tex and Fade parameters. It also keeps three
 * passes from Technique1 for copying a texture: plain, bilinear, and bilinear with fade.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class CopyEffectWrapper : EffectWrapper
    {
        public EffectParameter Tex;
        public EffectParameter Fade;
        public EffectPass Copy;
        public EffectPass BilinearCopy;
        public EffectPass BilinearCopyWithFade;

        public override void Init()
        {
            base.Init();

            // Handles are read only after this load, so calling Init again reloads the effect and
            // refreshes all five handles together.
            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\Copy");

            Tex = _effect.Parameters["Tex"];
            Fade = _effect.Parameters["Fade"];
            Copy = _effect.Techniques["Technique1"].Passes["Copy"];
            BilinearCopy = _effect.Techniques["Technique1"].Passes["BilinearCopy"];
            BilinearCopyWithFade = _effect.Techniques["Technique1"].Passes["BilinearCopyWithFade"];
        }
    }
}
