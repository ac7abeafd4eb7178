/*
 * Collects camera-facing textured quads from many effects into one shared vertex array each frame,
 * then draws each effect's slice with a single indexed call. The order each frame is
 * ResetGatheredParticles, then for each effect BeginEffect followed by AddParticle or AddLine with
 * the index it returned, then DrawEffect for each id. DrawEffect finds a slice by adding up the
 * counts of earlier effects, so an effect's quads must be added before the next BeginEffect. All
 * effects share room for MaxParticles quads, and quads added past that limit are dropped without
 * notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class SpecialEffectRenderer
    {
#region Constants
        /// <summary>
        /// 4096 quads use 16384 vertices and 24576 indices; the highest vertex index, 16383, fits
        /// in a short.
        /// </summary>
        private const int MaxParticles = 4096;
#endregion

#region Static Data
        /// <summary>
        /// Indexed by SFXTex cast to int; LoadContent fills all six slots.
        /// </summary>
        private static Texture[] _particleTex = new Texture[6];
        private static ParticleEffectWrapper _particleEffect;
        /// <summary>
        /// Six indices per quad, for two triangles over its four vertices; filled once in
        /// LoadContent and shared by all renderers.
        /// </summary>
        private static short[] _particleIndices = new short[MaxParticles * 6];
#endregion

#region Static Methods
        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            _particleTex[(int)SFXTex.Bullet] = content.Load<Texture>("Textures\\SpecialEffects\\Bullet");
            _particleTex[(int)SFXTex.MuzzleFlash] = content.Load<Texture>("Textures\\SpecialEffects\\MuzzleFlash");
            _particleTex[(int)SFXTex.Blood] = content.Load<Texture>("Textures\\SpecialEffects\\BloodDrop");
            _particleTex[(int)SFXTex.Smoke] = content.Load<Texture>("Textures\\SpecialEffects\\Smoke");
            _particleTex[(int)SFXTex.Splosion] = content.Load<Texture>("Textures\\SpecialEffects\\Splosion");
            _particleTex[(int)SFXTex.Flame] = content.Load<Texture>("Textures\\SpecialEffects\\FlamesStrip");

            _particleEffect = new ParticleEffectWrapper();

            DynamicGeometry.SetupQuadIndices(_particleIndices);
        }

        public static void UnloadContent()
        {
        }
#endregion

#region Instance Data
        /// <summary>
        /// Quad n uses vertices 4n to 4n+3, in the order the quads were added across all effects.
        /// </summary>
        private VertexPositionTextureAlpha[] _particleVertices = new VertexPositionTextureAlpha[MaxParticles * 4];
        /// <summary>
        /// Parallel to _particleCount: entry k holds the id passed to the k-th BeginEffect call
        /// this frame.
        /// </summary>
        private List<int> _ids = new List<int>();
        private List<int> _particleCount = new List<int>();
        /// <summary>
        /// Total number of quads gathered this frame, which is also the next free quad slot.
        /// </summary>
        private int _totalParticleCount;
#endregion

#region Constructor
        public SpecialEffectRenderer()
        {
        }
#endregion

        #region Gathering
        public void ResetGatheredParticles()
        {
            _ids.Clear();
            _particleCount.Clear();
            _totalParticleCount = 0;
        }

        /// <summary>
        /// Returns the position of the new entry, which the Add methods expect as their index. If
        /// the same id is begun twice, DrawEffect only finds the first entry.
        /// </summary>
        public int BeginEffect(int id)
        {
            int index = _ids.Count;
            _ids.Add(id);
            _particleCount.Add(0);
            return index;
        }        
        
        public bool HasReachedLimit()
        {
            return _totalParticleCount >= MaxParticles;
        }

        /// <summary>
        /// Builds a ribbon quad along the segment, widened by radius on each side along the
        /// direction perpendicular to both the segment and the camera's view. U is 1 on the plus
        /// side and 0 on the minus side, while V runs from v0 at start to v1 at end.
        /// </summary>
        public void AddLine(int index, Vector3 start, Vector3 end, float v0, float v1, float radius, float alpha, Camera camera)
        {
            if (_totalParticleCount >= MaxParticles)
                return;

            Vector3 edge = end - start;
            // Segments shorter than about 0.0316 (squared length under 0.001) are skipped rather
            // than normalising a near-zero cross product.
            if (edge.LengthSquared() < 0.001f)
                return;

            Vector3 side = Vector3.Normalize(Vector3.Cross(edge, camera.Forward)) * radius;

            int vi = _totalParticleCount * 4;
            _particleVertices[vi + 0] = new VertexPositionTextureAlpha(start + side, new Vector2(1.0f, v0), alpha);
            _particleVertices[vi + 1] = new VertexPositionTextureAlpha(end + side, new Vector2(1.0f, v1), alpha);
            _particleVertices[vi + 2] = new VertexPositionTextureAlpha(end - side, new Vector2(0.0f, v1), alpha);
            _particleVertices[vi + 3] = new VertexPositionTextureAlpha(start - side, new Vector2(0.0f, v0), alpha);
            _particleCount[index]++;
            ++_totalParticleCount;
        }

        public void AddParticle(int index, Vector3 pos, float radius, float alpha, float rotation, Camera camera)
        {
            AddParticle(index, pos, radius, alpha, rotation, camera, new Vector2(0.0f, 0.0f), new Vector2(1.0f, 1.0f));
        }

        /// <summary>
        /// Builds a square billboard with half-size radius, spun by rotation about the camera's
        /// forward axis. uv0 and uv1 are the top-left and bottom-right texture corners, so callers
        /// can pick a sub-rectangle of a strip texture. With rotation 0, vertex 0 lies at pos +
        /// Up·r − Right·r and uses uv0.
        /// </summary>
        public void AddParticle(int index, Vector3 pos, float radius, float alpha, float rotation, Camera camera, Vector2 uv0, Vector2 uv1)
        {
            if (_totalParticleCount >= MaxParticles)
                return;

            Matrix rotMatrix = Matrix.CreateFromAxisAngle(camera.Forward, rotation);
            Vector3 offsetV = Vector3.TransformNormal(camera.Up, rotMatrix) * radius;
            Vector3 offsetH = Vector3.TransformNormal(camera.Right, rotMatrix) * radius;

            // Vertices go top-left, top-right, bottom-right, bottom-left, which matches the quad
            // index pattern.
            int vi = _totalParticleCount * 4;
            _particleVertices[vi + 0] = new VertexPositionTextureAlpha(pos + offsetV - offsetH, uv0, alpha);
            _particleVertices[vi + 1] = new VertexPositionTextureAlpha(pos + offsetV + offsetH, new Vector2(uv1.X, uv0.Y), alpha);
            _particleVertices[vi + 2] = new VertexPositionTextureAlpha(pos - offsetV + offsetH, uv1, alpha);
            _particleVertices[vi + 3] = new VertexPositionTextureAlpha(pos - offsetV - offsetH, new Vector2(uv0.X, uv1.Y), alpha);
            _particleCount[index]++;
            ++_totalParticleCount;
        }
        #endregion

        #region Rendering
        public void DrawEffect(ref DrawParams drawParams, int id, SFXTex tex, BlendState blendState, bool lit)
        {
            GraphicsDevice graphicsDevice = drawParams.GraphicsDevice;

            Camera camera = drawParams.Cam;

            // Need to sum the particle counts of all the earlier effect bits to get the
            // offset into array.
            int index = 0;
            int offset = 0;
            // Example: with ids [5, 9, 7] and counts [3, 0, 2], drawing id 7 stops at index 2 with
            // an offset of 12 vertices and draws 2 quads.
            for (; index < _ids.Count; ++index)
            {
                if (_ids[index] == id)
                    break;
                offset += _particleCount[index] * 4;
            }

            // An id that was not begun this frame draws nothing.
            if (index >= _ids.Count)
                return;

            if (_particleCount[index] == 0)
                return;

            // Culling is off so quads draw whichever way they end up facing. DepthRead tests
            // against scene depth without writing to it.
            graphicsDevice.RasterizerState = RasterizerState.CullNone;
            graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            graphicsDevice.BlendState = blendState;
            _particleEffect.WorldViewProj.SetValue(camera.ViewProj);
            _particleEffect.Tex.SetValue(_particleTex[(int)tex]);
            // The lit pass also needs the sun's light colours, direction and shadow-map inputs;
            // the unlit pass uses only the transform and texture.
            if (lit)
            {
                _particleEffect.LightAmbientColour.SetValue(drawParams.AmbientCol);
                _particleEffect.LightDiffuseColour.SetValue(drawParams.DiffuseCol);
                _particleEffect.LightDirection.SetValue(drawParams.SunCam.Forward);
                _particleEffect.CamDirection.SetValue(camera.Forward);
                _particleEffect.ShadowMap.SetValue(drawParams.SunShadowMap);
                _particleEffect.ShadowWorldViewProj.SetValue(drawParams.SunCam.ViewProj);
                _particleEffect.ShadowMapParams.SetValue(drawParams.SunShadowMapParams);
                _particleEffect.LitPass.Apply();
            }
            else
            {
                _particleEffect.Pass.Apply();
            }
            // In XNA the vertex offset is added to every index, so the shared index table starting
            // at 0 fits any slice. The primitive count is two triangles per quad.
            graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _particleVertices, offset, _particleCount[index] * 4, _particleIndices, 0, _particleCount[index] * 2);
            // Only the cull mode is restored; the depth and blend states stay as set here for
            // whatever draws next.
            graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }
        #endregion
    }
}
