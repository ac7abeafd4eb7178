/*
 * Batches textured quads into shared static vertex and index arrays so many quads are drawn in few
 * calls. LoadContent creates the effect and fills the indices once. Begin sets the camera matrix,
 * DrawQuad queues quads and flushes on a texture change or a full batch, and End flushes the rest,
 * so calls must come in that order.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using SpriteFont = Microsoft.Xna.Framework.Graphics.SpriteFont;

namespace ZombieApocalypse
{
    /// <summary>
    /// A helper class containing a collection of geometry and an effect
    /// optimized for rapidly rendering many vertexpositiontexture quads with
    /// minimal state changes.
    /// </summary>
    class DynamicGeometry
    {
        /// <summary>
        /// One batch holds 100 quads, which is 400 vertices and 600 indices, so every vertex index
        /// fits in a short.
        /// </summary>
        const int MaxQuads = 100;
        static VertexPositionTexture[] _vertices = new VertexPositionTexture[MaxQuads * 4];
        static short[] _indices = new short[MaxQuads * 6];
        static int _quadCount = 0;
        /// <summary>
        /// This is set to null by End, so the next DrawQuad with a texture rebinds it.
        /// </summary>
        static Texture2D _currentTex;

        public static DynamicGeometryEffectWrapper Effect;

        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            Effect = new DynamicGeometryEffectWrapper();
            SetupQuadIndices(_indices);
        }

        public static void UnloadContent()
        {
        }

        public static void SetupQuadIndices(short[] indices)
        {
            // Each quad i owns vertices 4i to 4i+3 and is split into triangles (0,1,2) and
            // (2,3,0); for i = 2 this writes 8,9,10,10,11,8.
            for (int i = 0; i < indices.Length / 6; i++)
            {
                indices[i * 6 + 0] = (short)(0 + i * 4);
                indices[i * 6 + 1] = (short)(1 + i * 4);
                indices[i * 6 + 2] = (short)(2 + i * 4);
                indices[i * 6 + 3] = (short)(2 + i * 4);
                indices[i * 6 + 4] = (short)(3 + i * 4);
                indices[i * 6 + 5] = (short)(0 + i * 4);
            }
        }

        public static void Begin(GraphicsDevice graphicsDevice, Camera camera)
        {
            Effect.WorldViewProj.SetValue(camera.ViewProj);
            Effect.Pass.Apply();
        }

        public static void End(GraphicsDevice graphicsDevice)
        {
            if (_quadCount > 0)
                Render(graphicsDevice);
            _currentTex = null;
        }

        public static void Render(GraphicsDevice graphicsDevice)
        {
            // There are two triangles per quad, so 3 queued quads draw 12 vertices and 6
            // primitives using the first 18 indices.
            graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _vertices, 0, _quadCount * 4, _indices, 0,
                _quadCount * 2);
            _quadCount = 0;
        }

        public static void DrawQuad(GraphicsDevice graphicsDevice, Texture2D tex,
            Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3,
            float u0, float v0, float u1, float v1)
        {
            // Each draw call uses one texture, so quads queued under the old texture are drawn
            // first, and the pass is reapplied to bind the new one.
            if (_currentTex != tex)
            {
                if (_quadCount > 0)
                    Render(graphicsDevice);
                Effect.Tex.SetValue(tex);
                Effect.Pass.Apply();
                _currentTex = tex;
            }

            var v = _quadCount * 4;

            // Corners go around the quad: p0 gets (u0,v0), p1 (u1,v0), p2 (u1,v1) and p3 (u0,v1).
            _vertices[v] = new VertexPositionTexture(p0, new Vector2(u0, v0));
            _vertices[v + 1] = new VertexPositionTexture(p1, new Vector2(u1, v0));
            _vertices[v + 2] = new VertexPositionTexture(p2, new Vector2(u1, v1));
            _vertices[v + 3] = new VertexPositionTexture(p3, new Vector2(u0, v1));

            _quadCount++;
            // Flushing at capacity keeps the next quad from writing past the vertex array.
            if (_quadCount == MaxQuads)
                Render(graphicsDevice);
        }
    }
}
