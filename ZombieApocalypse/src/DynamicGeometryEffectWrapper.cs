/*
 * Loads the dynamic geometry shader and keeps handles to its transform, texture and colour
 * parameters and to two passes. Pass maps to the shader's Pass1 and PassCol to Pass2, so the field
 * names differ from the pass names in the effect file.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class DynamicGeometryEffectWrapper : EffectWrapper
    {
        public EffectParameter WorldViewProj;        
        public EffectParameter Tex;
        public EffectParameter Col;        
        public EffectPass Pass;
        public EffectPass PassCol;

        public override void Init()
        {
            base.Init();

            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\DynamicGeometry");

            WorldViewProj = _effect.Parameters["WorldViewProj"];
            Tex = _effect.Parameters["Tex"];
            Col = _effect.Parameters["Col"];
            Pass = _effect.Techniques["Technique1"].Passes["Pass1"];
            PassCol = _effect.Techniques["Technique1"].Passes["Pass2"];
        }
    }
}
