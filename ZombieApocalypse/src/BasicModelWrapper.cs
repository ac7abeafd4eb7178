/*
 * Loads a static model and sorts each mesh part by the words in its mesh name into drawable,
 * transparent, collision or window geometry. It then draws those parts with per-mesh texture
 * variations and ray-casts against them. Init caches model-space vertex positions and each part's
 * 16-bit indices, and creates one BasicModelEffect per drawable part. It also turns each
 * two-triangle window quad into a Window transform. AddVariation methods append effects that the
 * draw methods pick by index from a caller's mesh-name map.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class BasicModelWrapper
    {
        /// <summary>
        /// Drawable and collision parts in model order; window parts go to Windows instead, and
        /// drawable parts whose BasicEffect has no texture are in neither list.
        /// </summary>
        public List<PartWrapper> PartWrappers = new List<PartWrapper>();
        public List<Window> Windows = new List<Window>();

        /// <summary>
        /// Matched as substrings of the mesh name, so a mesh called "Wall_Collision" counts as
        /// collision; one name can carry several markers.
        /// </summary>
        private const string TransparentStr = "Transparent";
        private const string CollisionStr = "Collision";
        private const string WindowStr = "BoardedWindow";

        private Model Model;
        public BasicModelShadowEffect BasicModelShadowEffect;
        private bool BumpMapped;
        /// <summary>
        /// Set if any mesh name contains the collision marker; Raycast then tests only collision
        /// parts, otherwise every part.
        /// </summary>
        public bool HasCollisionMesh;
        /// <summary>
        /// Mesh name to the texture names applied to it; entry 0 is "Default" for the model's own
        /// texture, and each position matches the same position in that mesh's PartWrapper.Effects
        /// lists.
        /// </summary>
        public Dictionary<string, List<string>> Variations = new Dictionary<string, List<string>>();

        /// <summary>
        /// Model-space positions from the first part's vertex buffer; window extraction and
        /// raycasts index it with a part's indices plus its VertexOffset, so they line up only for
        /// parts using that buffer.
        /// </summary>
        public Vector3[] Vertices;

        public BasicModelWrapper(GraphicsDevice graphicsDevice, ContentManager content, string modelName, bool bumpMapped)
        {
            Init(graphicsDevice, content, modelName, bumpMapped, modelName);
        }

        public BasicModelWrapper(GraphicsDevice graphicsDevice, ContentManager content, string modelName, bool bumpMapped, string normalMapModelName)
        {
            Init(graphicsDevice, content, modelName, bumpMapped, normalMapModelName);
        }

        public void Init(GraphicsDevice graphicsDevice, ContentManager content, string modelName, bool bumpMapped, string normalMapModelName)
        {
            Model = content.Load<Model>(modelName);
            BasicModelShadowEffect = new BasicModelShadowEffect();
            BumpMapped = bumpMapped;

            // Cache vertices.
            if (Model.Meshes.Count > 0 && Model.Meshes[0].MeshParts.Count > 0)
            {
                // Vertices is left null when the model has no mesh or the first mesh has no parts.
                var vb = Model.Meshes[0].MeshParts[0].VertexBuffer;
                Vertices = new Vector3[vb.VertexCount];
                // The buffer is read as the vertex struct that bumpMapped implies, so the flag has
                // to match the model's vertex layout for the positions to come out right.
                if (bumpMapped)
                {
                    var verts = new VertexPositionNormalTextureTangentBinormal[vb.VertexCount];
                    vb.GetData(verts);
                    for (int i = 0; i < vb.VertexCount; ++i)
                        Vertices[i] = verts[i].Position;
                }
                else
                {
                    var verts = new VertexPositionNormalTexture[vb.VertexCount];
                    vb.GetData(verts);
                    for (int i = 0; i < vb.VertexCount; ++i)
                        Vertices[i] = verts[i].Position;
                }
            }

            foreach (var mesh in Model.Meshes)
            {
                var isTransparent = mesh.Name.IndexOf(TransparentStr) != -1;
                var isCollision = mesh.Name.IndexOf(CollisionStr) != -1;
                var isWindow = mesh.Name.IndexOf(WindowStr) != -1;

                HasCollisionMesh |= isCollision;

                // Assigning a new list means a repeated mesh name resets its variations to just
                // "Default".
                Variations[mesh.Name] = new List<string>();
                Variations[mesh.Name].Add("Default");

                foreach (var part in mesh.MeshParts)
                {
                    BasicModelEffect effect = null;

                    // Collision and window parts get no effect, so collision PartWrappers carry a
                    // null effect; every draw method skips Collision parts before touching
                    // Effects.
                    if (!isCollision && !isWindow)
                    {
                        effect = new BasicModelEffect();

                        var basicEffect = part.Effect as BasicEffect;
                        // A drawable part without a textured BasicEffect is dropped here, before
                        // its indices are read, so it is never drawn or ray-cast.
                        if (basicEffect == null || basicEffect.Texture == null)
                            continue;


                        effect.Texture.SetValue(basicEffect.Texture);

                        if (BumpMapped)
                        {
                            // A normalMapModelName of "House" with mesh "Roof" loads
                            // "House_Roof_Normal"; each textured drawable part of a bump-mapped
                            // model needs such an asset or the content load throws.
                            var normalMap = content.Load<Texture2D>(normalMapModelName + "_" + mesh.Name + "_Normal");
                            effect.BumpMap.SetValue(normalMap);
                        }
                    }


                    short[] indices = new short[part.PrimitiveCount * 3];
                    // Indices are read as 16-bit values, so the byte offset is StartIndex * 2; a
                    // part starting at index 30 is read from byte 60.
                    part.IndexBuffer.GetData(part.StartIndex * 2, indices, 0, part.PrimitiveCount * 3);
                    if (isWindow)
                    {
                        // Only a window made of exactly two triangles becomes a Window; other
                        // window parts are dropped.
                        if (indices.Length == 6)
                        {
                            int j = 0;
                            int k = 0;
                            Vector3[] windowVertices = new Vector3[4];
                            // Walks the quad's outline, recording corners and jumping across the
                            // shared diagonal. For indices {0,1,2, 0,2,3} it records 0 and 1,
                            // finds edge 2→0 shared and jumps from position 2 to 4, then records 2
                            // and 3.
                            while (j < 4)
                            {
                                int otherK;
                                if (IsCommonEdge(indices, k, out otherK))
                                {
                                    k = otherK;
                                }
                                else
                                {
                                    windowVertices[j] = Vertices[indices[k] + part.VertexOffset];
                                    ++j;
                                    ++k;
                                }
                            }
                            var center = MathUtil.Lerp(windowVertices[0], windowVertices[2], 0.5f);
                            var up = Vector3.Normalize(Vector3.Cross(windowVertices[0] - windowVertices[1], windowVertices[2] - windowVertices[1]));
                            // Rotates the corner order so the first edge with both ends above the
                            // center in Z becomes corners 0→1; if none qualifies the walked order
                            // stays.
                            for (k = 0; k < 4; ++k)
                            {
                                if (windowVertices[k].Z > center.Z && windowVertices[(k + 1) % 4].Z > center.Z)
                                {
                                    var windowVerticesNew = new Vector3[4];
                                    for (int l = 0; l < 4; ++l)
                                        windowVerticesNew[l] = windowVertices[(k + l) % 4];
                                    windowVertices = windowVerticesNew;
                                    break;
                                }
                            }
                            var right = Vector3.Normalize(windowVertices[0] - windowVertices[3]);

                            // CreateWorld takes position, forward and up, so the quad's normal
                            // becomes the forward axis and the corner 3→0 direction the up axis.
                            var mat = Matrix.CreateWorld(center, up, right);

                            Window window;
                            var delta = windowVertices[1] - windowVertices[0];
                            float szX = delta.Length();
                            float szY = (windowVertices[2] - windowVertices[1]).Length();
                            // Width is the 0→1 edge, height the 1→2 edge; a quad 2 wide and 1.8
                            // high yields scale (1, 1, 1), applied before the placement matrix.
                            window.Trans = Matrix.CreateScale(new Vector3(szX / 2.0f, szY / 1.8f, 1.0f)) * mat;

                            Windows.Add(window);
                        }
                    }
                    else
                    {
                        PartWrappers.Add(new PartWrapper(mesh.Name, part, effect, isTransparent, isCollision, indices));
                    }
                }
            }
        }

        // Return true if indices at start and match correspond to the same edge
        private static bool IsCommonEdge(short[] indices, int start, out int match)
        {
            // Assumes two triangles at positions 0-2 and 3-5; the edge runs from indices[start] to
            // the next index of its own triangle, wrapping from the third back to the first.
            int ourSpanStart = start >= 3 ? 3 : 0;
            int theirSpanStart = start >= 3 ? 0 : 3;
            for (int i = 0; i < 3; i++)
            {
                // A shared edge appears reversed in the other triangle, so it looks for
                // next-then-start; match is the position of the start vertex there.
                if (indices[theirSpanStart + i] == indices[ourSpanStart + ((start - ourSpanStart + 1) % 3)] &&
                    indices[theirSpanStart + ((i + 1) % 3)] == indices[start])
                {
                    match = theirSpanStart + ((i + 1) % 3);
                    return true;
                }
            }
            match = -1;
            return false;
        }

        /// <summary>
        /// One new effect is shared by every part of meshName; its position in each part's Effects
        /// equals its position in Variations[meshName], the index callers pass to the draw methods.
        /// </summary>
        public void AddVariation(GraphicsDevice graphicsDevice, ContentManager content, string meshName, string textureName)
        {
            BasicModelEffect effect = new BasicModelEffect();

            var tex = content.Load<Texture2D>(textureName);
            effect.Texture.SetValue(tex);

            // Throws KeyNotFoundException if meshName was not a mesh of the model, since Init
            // created every valid key.
            Variations[meshName].Add(textureName);
            for (int i = 0; i < PartWrappers.Count; ++i)
            {
                if (PartWrappers[i].MeshName == meshName)
                    PartWrappers[i].Effects.Add(effect);
            }
        }

        public void AddVariationBumpMapped(GraphicsDevice graphicsDevice, ContentManager content, string meshName, string textureName, string bumpMapName)
        {
            BasicModelEffect effect = new BasicModelEffect();

            var tex = content.Load<Texture2D>(textureName);
            var bumpMap = content.Load<Texture2D>(bumpMapName);
            effect.Texture.SetValue(tex);
            effect.BumpMap.SetValue(bumpMap);

            Variations[meshName].Add(textureName);
            for (int i = 0; i < PartWrappers.Count; ++i)
            {
                if (PartWrappers[i].MeshName == meshName)
                    PartWrappers[i].Effects.Add(effect);
            }
        }

        // Draw normally. Transparent stuff is skipped.
        public void Draw(ref DrawParams drawParams, ref Matrix world, Dictionary<string, int> variations)
        {
            for (int i = 0; i < PartWrappers.Count; ++i)
            {
                if (PartWrappers[i].Collision)
                    continue;
                if (PartWrappers[i].Transparent)
                    continue;

                // TryGetValue leaves variation at 0 for meshes missing from the map, so they draw
                // the default texture; an index past the mesh's Effects count throws in DrawPart.
                int variation = 0;
                if (variations != null)
                    variations.TryGetValue(PartWrappers[i].MeshName, out variation);

                // Each drawn part takes its own id here, unlike DrawWithMeshId, which gives all
                // parts the caller's id.
                float meshId = drawParams.GetNextMeshId();
                DrawPart(i, ref drawParams, ref world, meshId, variation);
            }
        }

        public void DrawWithMeshId(ref DrawParams drawParams, ref Matrix world, float meshId, Dictionary<string, int> variations)
        {
            for (int i = 0; i < PartWrappers.Count; ++i)
            {
                if (PartWrappers[i].Collision)
                    continue;
                if (PartWrappers[i].Transparent)
                    continue;

                int variation = 0;
                if (variations != null)
                    variations.TryGetValue(PartWrappers[i].MeshName, out variation);

                DrawPart(i, ref drawParams, ref world, meshId, variation);
            }
        }

        /// <summary>
        /// Parameters are set before the pass is applied because Apply pushes them to the device;
        /// the draw then uses the part's own buffers and ranges.
        /// </summary>
        public void DrawPart(int i, ref DrawParams drawParams, ref Matrix world, float meshId, int variation)
        {
            var effect = PartWrappers[i].Effects[variation];
            var part = PartWrappers[i].Part;
            effect.MeshId.SetValue(meshId);
            effect.SetParams(ref world);
            effect.SetGlobalParams(ref drawParams);

            if (BumpMapped)
                effect.BumpMappedModelPass.Apply();
            else
                effect.BasicModelPass.Apply();

            drawParams.GraphicsDevice.Indices = part.IndexBuffer;
            drawParams.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
            drawParams.GraphicsDevice.DrawIndexedPrimitives(
                PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices,
                part.StartIndex, part.PrimitiveCount);
        }

        public void DrawDecal(ref DrawParams drawParams, ref Matrix world, Matrix decalInvTransform)
        {
            for (int i = 0; i < PartWrappers.Count; ++i)
            {
                if (PartWrappers[i].Collision)
                    continue;
                if (PartWrappers[i].Transparent)
                    continue;

                DrawPartDecal(i, ref drawParams, ref world, ref decalInvTransform);
            }
        }

        public void DrawPartDecal(int i, ref DrawParams drawParams, ref Matrix world, ref Matrix decalInvTransform)
        {
            var effect = Building.DecalEffect;
            var part = PartWrappers[i].Part;
            effect.DecalInvTransform.SetValue(decalInvTransform);
            effect.SetParams(ref world);
            effect.SetGlobalParams(ref drawParams);
            effect.DecalPass.Apply();

            drawParams.GraphicsDevice.Indices = part.IndexBuffer;
            drawParams.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
            drawParams.GraphicsDevice.DrawIndexedPrimitives(
                PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices,
                part.StartIndex, part.PrimitiveCount);
        }

        /// <summary>
        /// Draws every non-collision part twice, opaque and transparent alike: first with the
        /// shadow effect's ZOnlyPass under the ZOnly blend state, then with each part's variation
        /// effect tinted by col.
        /// </summary>
        public void DrawAsTransparent(ref DrawParams drawParams, ref Matrix world, Dictionary<string, int> variations, Vector4 col)
        {
            drawParams.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            // ZOnly
            drawParams.GraphicsDevice.BlendState = MyStateObjects.ZOnlyBlendState;
            // World and ViewProj are set and applied once before the loop, since
            // DrawPartForShadowMap binds buffers and draws without touching any effect.
            BasicModelShadowEffect.World.SetValue(world);
            BasicModelShadowEffect.ViewProj.SetValue(drawParams.Cam.ViewProj);
            BasicModelShadowEffect.ZOnlyPass.Apply();
            for (int i = 0; i < PartWrappers.Count; ++i)
            {
                if (PartWrappers[i].Collision)
                    continue;

                DrawPartForShadowMap(i, drawParams.GraphicsDevice);
            }

            // Normal
            drawParams.GraphicsDevice.BlendState = MyStateObjects.NonPremultipliedNoAlpha;

            for (int i = 0; i < PartWrappers.Count; ++i)
            {
                if (PartWrappers[i].Collision)
                    continue;

                int variation = 0;
                if (variations != null)
                    variations.TryGetValue(PartWrappers[i].MeshName, out variation);

                var effect = PartWrappers[i].Effects[variation];
                effect.Col.SetValue(col);
                DrawTransparentPart(i, ref drawParams, ref world, variation);
                // The tint is reset to white because the effect is shared by all parts of the
                // mesh, so later draws would otherwise keep col.
                effect.Col.SetValue(new Vector4(1, 1, 1, 1));
            }
        }

        public void DrawTransparentStuff(ref DrawParams drawParams, ref Matrix world, Dictionary<string, int> variations)
        {
            for (int i = 0; i < PartWrappers.Count; ++i)
            {
                if (PartWrappers[i].Collision)
                    continue;
                if (!PartWrappers[i].Transparent)
                    continue;

                int variation = 0;
                if (variations != null)
                    variations.TryGetValue(PartWrappers[i].MeshName, out variation);

                DrawTransparentPart(i, ref drawParams, ref world, variation);
            }
        }

        public void DrawTransparentPart(int i, ref DrawParams drawParams, ref Matrix world, int variation)
        {
            var effect = PartWrappers[i].Effects[variation];
            var part = PartWrappers[i].Part;

            effect.SetParams(ref world);
            effect.SetGlobalParams(ref drawParams);

            if (BumpMapped)
                effect.TransparentBumpMappedModelPass.Apply();
            else
                effect.TransparentBasicModelPass.Apply();

            drawParams.GraphicsDevice.Indices = part.IndexBuffer;
            drawParams.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
            drawParams.GraphicsDevice.DrawIndexedPrimitives(
                PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices,
                part.StartIndex, part.PrimitiveCount);
        }

        public void DrawModelForShadowMap(GraphicsDevice graphicsDevice, Camera camera, ref Matrix world)
        {
            BasicModelShadowEffect.WorldViewProj.SetValue(world * camera.ViewProj);
            BasicModelShadowEffect.ShadowMapPass.Apply();
            for (int i = 0; i < PartWrappers.Count; ++i)
            {
                if (PartWrappers[i].Collision)
                    continue;
                if (PartWrappers[i].Transparent)
                    continue;

                DrawPartForShadowMap(i, graphicsDevice);
            }
        }

        /// <summary>
        /// Draws with whatever effect pass was last applied, so callers apply the pass first.
        /// </summary>
        public void DrawPartForShadowMap(int i, GraphicsDevice graphicsDevice)
        {
            var part = PartWrappers[i].Part;

            graphicsDevice.Indices = part.IndexBuffer;
            graphicsDevice.SetVertexBuffer(part.VertexBuffer);
            graphicsDevice.DrawIndexedPrimitives(
                PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices,
                part.StartIndex, part.PrimitiveCount);
        }

        // Return minimum t
        private static OneShotTimer _rayCastTimer = new OneShotTimer("ModelWrapper.Raycast");
        /// <summary>
        /// Returns the smallest ray parameter over the tested parts, or null on a miss, leaving
        /// hitNormal as the caller passed it; ray and normal go through world around the
        /// model-space tests.
        /// </summary>
        public float? Raycast(Ray ray, ref Matrix world, bool includeTransparentParts, ref Vector3 hitNormal)
        {
            using (OneShotTimerMarker interval = new OneShotTimerMarker(_rayCastTimer))
            {
                Matrix.Invert(world);
                ray = MathUtil.InverseTransform(ray, ref world);

                float minT = float.MaxValue;
                for (int i = 0; i < PartWrappers.Count; ++i)
                {
                    var partWrapper = PartWrappers[i];
                    // With a collision mesh only collision parts are tested; without one every
                    // part is, since none is flagged collision.
                    if (partWrapper.Collision || !HasCollisionMesh)
                    {
                        if (partWrapper.Transparent && !includeTransparentParts)
                            continue;

                        var norm = -ray.Direction;
                        float? t = RaycastAgainstPart(i, ray, ref norm);
                        if (t != null && t.Value < minT)
                        {
                            minT = t.Value;
                            hitNormal = norm;
                        }
                    }
                }
                if (minT == float.MaxValue)
                    return null;
                hitNormal = Vector3.TransformNormal(hitNormal, world);
                return minT;
            }
        }

        // because world is not inverted
        public float? RaycastAgainstPart(int i, Ray ray, ref Matrix world, ref Vector3 hitNormal)
        {
            var partWrapper = PartWrappers[i];

            Matrix.Invert(world);
            ray = MathUtil.InverseTransform(ray, ref world);

            // hitNormal is transformed only on a hit; on a miss it keeps the caller's value.
            float? t = RaycastAgainstPart(i, ray, ref hitNormal);
            if (t != null)
                hitNormal = Vector3.TransformNormal(hitNormal, world);
            return t;
        }

        // with world is inverted already.
        public float? RaycastAgainstPart(int i, Ray ray, ref Vector3 hitNormal)
        {
            var partWrapper = PartWrappers[i];

            float minT = float.MaxValue;
            // Reads the part's triangles three indices at a time from the cached Indices and
            // Vertices, keeping the closest hit and its normal.
            for (int j = 0; j < partWrapper.Indices.Length; j += 3)
            {
                var p0 = Vertices[partWrapper.Indices[j + 0] + partWrapper.Part.VertexOffset];
                var p1 = Vertices[partWrapper.Indices[j + 1] + partWrapper.Part.VertexOffset];
                var p2 = Vertices[partWrapper.Indices[j + 2] + partWrapper.Part.VertexOffset];

                float u = 0.0f;
                float v = 0.0f;
                // The corners go to IntersectsTriangle as p0, p2, p1, and the normal below is
                // built from the same order.
                float? t = MathUtil.IntersectsTriangle(ray, p0, p2, p1, ref u, ref v);
                if (t != null && t.Value < minT)
                {
                    minT = t.Value;

                    hitNormal = MathUtil.SafeNormalize(Vector3.Cross(p2 - p0, p1 - p0), -ray.Direction);
                }
            }
            if (minT == float.MaxValue)
                return null;
            return minT;
        }

        /// <summary>
        /// Kept in a List, so fields can't be assigned through PartWrappers[i]; Effects is a
        /// reference, so AddVariation can still add to it in place.
        /// </summary>
        public struct PartWrapper
        {
            public string MeshName;
            public ModelMeshPart Part;
            public List<BasicModelEffect> Effects;
            public bool Transparent;
            public bool Collision;
            public short[] Indices;

            public PartWrapper(string meshName, ModelMeshPart part, BasicModelEffect effect, bool transparent, bool collision, short[] indices)
            {
                MeshName = meshName;
                Part = part;
                // Effects starts with the effect from Init, null for collision parts, so index 0
                // is the "Default" variation.
                Effects = new List<BasicModelEffect>();
                Effects.Add(effect);
                Transparent = transparent;
                Collision = collision;
                Indices = indices;
            }
        }

        public struct Window
        {
            public Matrix Trans;

            public Window(Matrix trans)
            {
                Trans = trans;
            }
        }
    }
}
