/*
 * Wraps a skinned model, keeping one SkinnedModelEffect and texture for each mesh part whose
 * BasicEffect has a texture; untextured parts are left out and never drawn. Draw sets per-part
 * world, bone and fade parameters on those effects. DrawWithEffect reuses one caller effect while
 * swapping in each part's texture, and DrawNoParams only binds buffers and draws.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class SkinnedModelWrapper
    {
        private struct PartWrapper
        {
            public ModelMeshPart Part;
            public SkinnedModelEffect Effect;
            /// <summary>
            /// Kept apart from the effect so DrawWithEffect can put it on a caller's effect.
            /// </summary>
            public Texture2D Tex;

            public PartWrapper(ModelMeshPart part, SkinnedModelEffect effect, Texture2D tex)
            {
                Part = part;
                Effect = effect;
                Tex = tex;
            }
        }

        private Model Model;
        private List<PartWrapper> PartWrappers = new List<PartWrapper>();

        public SkinnedModelWrapper(GraphicsDevice graphicsDevice, ContentManager content, string modelName)
        {
            // Parts are walked in model order, so PartWrappers keeps that order for all three draw
            // methods.
            Model = content.Load<Model>(modelName);

            foreach (var mesh in Model.Meshes)
            {
                foreach (var part in mesh.MeshParts)
                {
                    var effect = new SkinnedModelEffect();
                    var basicEffect = part.Effect as BasicEffect;
                    if (basicEffect != null && basicEffect.Texture != null)
                    {
                        effect.Texture0.SetValue(basicEffect.Texture);
                        PartWrappers.Add(new PartWrapper(part, effect, basicEffect.Texture));
                    }
                }
            }
        }

        public void Draw(ref DrawParams drawParams, ref Matrix world, Matrix[] bones, float fade)
        {
            // Computed once for all parts as world * Cam.ViewProj and passed to every part's
            // SetParams.
            Matrix worldView = world * drawParams.Cam.ViewProj;
            for (int i = 0; i < PartWrappers.Count; ++i)
            {
                var effect = PartWrappers[i].Effect;
                var part = PartWrappers[i].Part;
                effect.SetParams(ref world, ref worldView, bones, fade);
                effect.SetGlobalParams(ref drawParams);

                // Apply comes after the parameters are set so this part's values reach the device
                // before its draw call.
                effect.Apply(ref drawParams, fade);

                drawParams.GraphicsDevice.Indices = part.IndexBuffer;
                drawParams.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
                drawParams.GraphicsDevice.DrawIndexedPrimitives(
                    PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices,
                    part.StartIndex, part.PrimitiveCount);
            }
        }

        public void DrawWithEffect(ref DrawParams drawParams, SkinnedModelEffect effect, float fade)
        {
            for (int i = 0; i < PartWrappers.Count; ++i)
            {
                var part = PartWrappers[i].Part;
                // The texture is set before Apply on every iteration so each part draws with its
                // own texture, not the previous part's.
                effect.Texture0.SetValue(PartWrappers[i].Tex);
                effect.Apply(ref drawParams, fade);

                drawParams.GraphicsDevice.Indices = part.IndexBuffer;
                drawParams.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
                drawParams.GraphicsDevice.DrawIndexedPrimitives(
                    PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices,
                    part.StartIndex, part.PrimitiveCount);
            }
        }

        // Doesn't set any effect parameters
        public void DrawNoParams(GraphicsDevice graphicsDevice)
        {
            // The caller must have applied an effect pass first; this loop draws only the kept
            // parts, not every part of the model.
            for (int i = 0; i < PartWrappers.Count; ++i)
            {
                var part = PartWrappers[i].Part;
                graphicsDevice.Indices = part.IndexBuffer;
                graphicsDevice.SetVertexBuffer(part.VertexBuffer);
                graphicsDevice.DrawIndexedPrimitives(
                    PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices,
                    part.StartIndex, part.PrimitiveCount);
            }
        }
    }
}
