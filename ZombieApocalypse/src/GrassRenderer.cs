using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ZombieApocalypse
{
    /// <summary>
    /// Handles rendering of grass
    /// </summary>
    public class GrassRenderer
    {
        /// <summary>
        /// If debug grass rendering is on
        /// </summary>
        public static bool DebugGrassEnabled = true;

        /// <summary>
        /// Gets whether debug grass rendering is enabled
        /// </summary>
        /// <returns>true if debug grass rendering is enabled, else false</returns>
        public static bool GetDebugGrassEnabled()
        {
            return DebugGrassEnabled;
        }

        /// <summary>
        /// Sets whether debug grass rendering is enabled
        /// </summary>
        /// <param name="on">true to enable debug grass rendering, else false</param>
        public static void SetDebugGrassEnabled(bool on)
        {
            DebugGrassEnabled = on;
        }

        private static Model[] _grass = new Model[1];
        private static GrassEffect _grassEffect;
        private static GrassShadowEffect _grassShadowEffect;

        private DynamicVertexBuffer _instanceVertexBuffer;

        /// <summary>
        /// Holds input vertex declaration for instances, used to set DynamicVertexBuffer for instancing grass
        /// </summary>
        private static VertexDeclaration instanceVertexDeclaration = new VertexDeclaration(new VertexElement[]
            {                                                               // sizes are described in bytes
                new VertexElement(
                    0,                                                      // offset, 0 bytes
                    Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector4,   // format, 16 bytes
                    Microsoft.Xna.Framework.Graphics.VertexElementUsage.BlendWeight,
                    0                                                       // usage index, 0 means first column
                    ),

                new VertexElement(
                    16,                                                     // offset, 16 bytes
                    Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector4,   // format, 16 bytes
                    Microsoft.Xna.Framework.Graphics.VertexElementUsage.BlendWeight,
                    1                                                       // usage index, 1 means second column
                    ),

                new VertexElement(
                    32,                                                     // offset, 32 bytes
                    Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector4,   // format, 16 bytes
                    Microsoft.Xna.Framework.Graphics.VertexElementUsage.BlendWeight,
                    2                                                       // usage index, 2 for third column
                    ),

                new VertexElement(
                    48,                                                     // offset, 48 bytes
                    Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector4,   // format, 16 bytes
                    Microsoft.Xna.Framework.Graphics.VertexElementUsage.BlendWeight,
                    3                                                       // usage index, 3 for fourth column
                    ),

                new VertexElement(
                    64,                                                     // offset, 64 bytes
                    VertexElementFormat.Vector2,                            // format: Texcoord, 8 bytes
                    VertexElementUsage.BlendWeight,
                    4                                                       // usage index 4
                    ),
                new VertexElement(
                    72,                                                     // offset, 72 bytes
                    VertexElementFormat.Vector2,                            // format: Wind, 8 bytes
                    VertexElementUsage.BlendWeight,
                    5                                                       // usage index 5
                    ),
            }
            // total size, in bytes, will be 16 * 4 + 8 + 8 = 80 bytes
        );

        /// <summary>
        /// Holds per instance info read into the vertex buffer
        /// </summary>
        private struct GrassInstance
        {
            /// <summary>
            /// Field order and sizes must match instanceVertexDeclaration, because SetData copies
            /// these structs byte for byte. The 64-byte Matrix fills BlendWeight 0 to 3,
            /// TexCoordOffset sits at offset 64 and Wind at 72, for 80 bytes per instance.
            /// </summary>
            public Matrix Transform;
            public Vector2 TexCoordOffset;
            public Vector2 Wind;
        }

        /// <summary>
        /// Holds instancing info for a type of grass
        /// </summary>
        private struct GrassInstanceList
        {
            public GrassInstance[] GrassInstances;
            public int GrassInstanceCount;                      // current instance count, clear each frame
        }

        /// <summary>
        /// One list per grass model. It is sized from _grass.Length when the instance is
        /// constructed, so _grass must be sized before any renderer is created.
        /// </summary>
        private GrassInstanceList[] GrassInstanceLists = new GrassInstanceList[_grass.Length];
        private VertexBufferBinding[] _vertexBufferBindings = new VertexBufferBinding[2];  // vertex buffer bindings, for grass model and instance data

        /// <summary>
        /// Constructor: creates dynamic instance vertex buffer
        /// </summary>
        /// <param name="graphicsDevice">Device to create dynamic vertex buffer</param>
        /// <param name="maxInstanceCount">Maximum number of instances in vertex buffer</param>
        public GrassRenderer(GraphicsDevice graphicsDevice, int maxInstanceCount)
        {
            for (int i = 0; i < GrassInstanceLists.Length; ++i)
            {
                // Integer division splits the capacity evenly across models. For example, 1000
                // over 3 models gives 333 each. A maxInstanceCount smaller than the model count
                // leaves zero-length arrays, so every add is dropped.
                GrassInstanceLists[i].GrassInstances = new GrassInstance[maxInstanceCount / GrassInstanceLists.Length];
            }

            // create buffer for instance data
            _instanceVertexBuffer = new DynamicVertexBuffer(
                graphicsDevice,                                         // graphics device
                instanceVertexDeclaration,                              // vertex format
                maxInstanceCount,                                       // vertex count, how many rows this array will have
                BufferUsage.WriteOnly);                                 // use hints for the GPU, helps the driver optimize
        }

        /// <summary>
        /// Load all the content needed by this class
        /// </summary>
        /// <param name="graphicsDevice">Graphics device</param>
        /// <param name="content">Content manager</param>
        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            _grassEffect = new GrassEffect();
            _grassShadowEffect = new GrassShadowEffect();
            for (int i = 0; i < _grass.Length; ++i)
            {
                // Index i loads asset Grass(i + 1), so model 0 is Grass1. This must run before
                // Draw, because the effects are null until then.
                _grass[i] = content.Load<Model>("Models\\Vegetation\\Grass" + (i + 1));
            }
        }

        /// <summary>
        /// Draws all the grass using hardware instancing
        /// </summary>
        /// <param name="graphicsDevice">Device to draw on</param>
        /// <param name="camera">Current active camera</param>
        /// <param name="sun_camera">Current sun camera</param>
        /// <param name="sun_shadow_map">Sun shadow map</param>
        /// <param name="sun_shadow_map_size">Sun shadow map size</param>
        public void Draw(GraphicsDevice graphicsDevice, Camera camera, Camera sun_camera, Texture2D sun_shadow_map, int sun_shadow_map_size, bool fogOfWarEnabled)
        {
            Session session = Session.Instance;
            Terrain terrain = Terrain.Instance;

            // Draw grass
            _grassEffect.ViewProj.SetValue(camera.ViewProj);
            _grassEffect.ShadowWorldViewProj.SetValue(sun_camera.ViewProj);

            _grassEffect.CamPos.SetValue(camera.Pos);
            // Near plane and the reciprocal of the depth range. For example, near 1 and far 101
            // give (1, 0.01).
            _grassEffect.CamParams.SetValue(new Vector2(camera.Near, 1.0f / (camera.Far - camera.Near)));

            _grassEffect.LightDirection.SetValue(sun_camera.Forward);
            _grassEffect.LightAmbientColour.SetValue(session.Sun.LightingSettings.Ambient.ToVector3());
            _grassEffect.LightDiffuseColour.SetValue(session.Sun.LightingSettings.Diffuse.ToVector3());

            _grassEffect.ShadowMap.SetValue(sun_shadow_map);
            _grassEffect.ShadowMapParams.SetValue(new Vector4(sun_shadow_map_size, Sun.ShadowMapVarianceClampOnGrass, Sun.ShadowMapLightBleedRescale, session.Sun.ShadowMapMultiplier));

            // The real fog texture is used only when both the caller and the global debug switch
            // enable fog. Otherwise the all-visible texture shows everything.
            _grassEffect.FogOfWar.SetValue(fogOfWarEnabled && FogOfWar.DebugFogOfWarEnabled ? terrain.FogOfWar.Tex : terrain.FogOfWar.AllVisibleTex);
            // Size, half size and reciprocal size. For example, size 256 gives (256, 128,
            // 0.00390625).
            _grassEffect.TerrainSize.SetValue(new Vector3(terrain.Size, terrain.HalfSize, 1.0f / terrain.Size));

            for (int i = 0; i < GrassInstanceLists.Length; ++i)
            {
                DrawModelHardwareInstancing(
                    _grass[i],             // model
                    GrassInstanceLists[i].GrassInstances,  // instances
                    GrassInstanceLists[i].GrassInstanceCount,// instance count
                    graphicsDevice,              // graphics
                    _grassEffect.Texture,       // texture
                    _grassEffect.InstancedModelPass);     // effect pass
            }
        }

        /// <summary>
        /// Draws all the grass shadows using hardware instancing
        /// </summary>
        /// <param name="graphicsDevice">Device to draw on</param>
        /// <param name="camera">Current active camera</param>
        public void DrawForShadowMap(GraphicsDevice graphicsDevice, Camera camera)
        {
            // The camera passed here is the one rendering the shadow map, so instances are
            // projected from the sun's view.
            _grassShadowEffect.ViewProj.SetValue(camera.ViewProj);

            // draw instanced grass shadows
            for (int i = 0; i < GrassInstanceLists.Length; ++i)
            {
                DrawModelHardwareInstancing(
                    _grass[i],             // model
                    GrassInstanceLists[i].GrassInstances,  // instances
                    GrassInstanceLists[i].GrassInstanceCount,// instance count
                    graphicsDevice,              // graphics
                    _grassShadowEffect.Texture, // texture
                    _grassShadowEffect.ShadowMapPass);    // effect pass
            }
        }

        /// <summary>
        /// Call this before refilling each frame. Draw and DrawForShadowMap both read whatever was
        /// added since the last reset.
        /// </summary>
        public void ResetGrassInstanceCount()
        {
            for (int i = 0; i < GrassInstanceLists.Length; ++i)
            {
                GrassInstanceLists[i].GrassInstanceCount = 0;
            }
        }

        public CachedGrass CreateCachedGrassForTile(Terrain terrain, int tileX, int tileY)
        {
            // The hash depends only on the tile coordinates, so rebuilding a tile always gives the
            // same tuft. The key tileX + tileY * 1000 stays distinct per tile while tileX is in
            // 0..999.
            uint hash = MathUtil.JenkinsHash((uint)(tileX + tileY * 1000));

            // Bits above the lowest six pick the model, so the type is independent of hash % 4,
            // which picks the texture offset. With one model the type is always 0.
            uint type = (hash >> 6) % (uint)GrassInstanceLists.Length;
            float phash = (float)hash;
            // % binds as tightly as * and both run left to right, so this is 0.8 + ((phash * 0.01)
            // % 0.8), a scale in [0.8, 1.6). For example, hash 1000 gives 10 % 0.8 = 0.4, so the
            // scale is 1.2.
            float scale = 0.8f + phash * 0.01f % 0.8f;
            float rot = phash * 0.001f;
            // Subtracting HalfSize centres the terrain on the origin, and the hash fraction in [0,
            // 1) jitters the tuft inside its tile. For example, HalfSize 128 and tileX 130 give 2
            // plus the jitter.
            float x = tileX - terrain.HalfSize + phash * 0.0001f % 1f;
            float y = tileY - terrain.HalfSize + phash * 0.00001f % 1f;
            // Height is sampled at the jittered position, not at the tile origin, so the tuft sits
            // on the surface where it is placed.
            float z = terrain.GetTileHeightAtPos(x, y);

            // Scale first, then the fixed quarter turn about Z, then the per-tile turn about Y,
            // then translation. The terrain's y goes to world Z and the sampled height to world Y.
            Matrix transform = Matrix.CreateScale(scale) * Matrix.CreateRotationZ(MathHelper.PiOver2) * Matrix.CreateRotationY(rot) * Matrix.CreateTranslation(x, z, y);
            // Both components get the same value, one of 0, 0.25, 0.5 or 0.75. For example, hash %
            // 4 == 3 gives (0.75, 0.75).
            Vector2 texCoordOffset = new Vector2(hash % 4 * 0.25f, hash % 4 * 0.25f);

            return new CachedGrass(new TerrainCoord(tileX, tileY), transform, texCoordOffset, type);
        }

        public void AddGrassInstance(Terrain terrain, CachedGrass cachedGrass)
        {
            // Once a model's list is full, further tufts are silently dropped for this frame.
            if (GrassInstanceLists[cachedGrass.GrassInstanceType].GrassInstanceCount >= GrassInstanceLists[cachedGrass.GrassInstanceType].GrassInstances.Length)
                return;

            // The global wind is damped to a fifth, and any character push is added on top of it.
            Vector2 wind = Session.Instance.Wind * 0.2f;

            Vector2 grassWind;
            float grassWindStrength;
            // Only a visible character overlapping this tile bends the grass, and its direction is
            // weighted by the returned strength.
            if(terrain.GetForceFromOverlappingVisibleCharacter(
                cachedGrass.Tile,
                cachedGrass.GrassTransform.Translation,
                out grassWind,
                out grassWindStrength))
            {
                wind += grassWind * grassWindStrength;
            }

            int index = GrassInstanceLists[cachedGrass.GrassInstanceType].GrassInstanceCount;
            GrassInstanceLists[cachedGrass.GrassInstanceType].GrassInstances[index].Transform = cachedGrass.GrassTransform;
            GrassInstanceLists[cachedGrass.GrassInstanceType].GrassInstances[index].TexCoordOffset = cachedGrass.GrassTexCoordOffset;
            GrassInstanceLists[cachedGrass.GrassInstanceType].GrassInstances[index].Wind = wind;
            // The count advances only after all three fields are written, so Draw never sees a
            // partly filled slot.
            GrassInstanceLists[cachedGrass.GrassInstanceType].GrassInstanceCount++;
        }

        /// <summary>
        /// Draws a model with hardware instancing
        /// </summary>
        /// <param name="model">Model to render</param>
        /// <param name="instances">Instance data to draw with</param>
        /// <param name="instanceCount">Number of instances to draw</param>
        /// <param name="graphicsDevice">Device to render model on</param>
        /// <param name="texture">Effect parameter that receives the mesh texture</param>
        private void DrawModelHardwareInstancing(Model model, GrassInstance[] instances, int instanceCount, GraphicsDevice graphicsDevice, EffectParameter texture, EffectPass pass)
        {
            // An empty list issues no buffer upload and no draw call.
            if (instanceCount == 0)
                return;

            // Grow the instance vertex buffer if it is too small.
            if((_instanceVertexBuffer == null) || instanceCount > _instanceVertexBuffer.VertexCount)
            {
                // The old buffer is released before it is replaced, so its GPU memory is not held
                // twice.
                if(_instanceVertexBuffer != null)
                    _instanceVertexBuffer.Dispose();

                _instanceVertexBuffer = new DynamicVertexBuffer(
                    graphicsDevice,                                         // graphics device
                    instanceVertexDeclaration,                              // vertex format
                    instanceCount,                                          // vertex count, how many rows this array will have
                    BufferUsage.WriteOnly);                                 // use hints for the GPU, helps the driver optimize
            }

            // Set the instance data into the vertex buffer
            _instanceVertexBuffer.SetData<GrassInstance>(instances, 0, instanceCount, SetDataOptions.Discard);

            foreach(ModelMesh mesh in model.Meshes)
            {
                foreach(ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Only BasicEffect parts supply a texture. Other parts keep whatever texture
                    // was last set.
                    BasicEffect be = meshPart.Effect as BasicEffect;
                    if(be != null)
                        texture.SetValue(be.Texture);

                    // Apply comes after the texture is set so the new value reaches the device
                    // before drawing.
                    pass.Apply();

                    // Stream 0 advances per vertex and holds the mesh. The offset is applied here,
                    // so base vertex 0 is passed to the draw.
                    _vertexBufferBindings[0] = new VertexBufferBinding(meshPart.VertexBuffer, meshPart.VertexOffset, 0);
                    // Frequency 1 advances one 80-byte instance row per instance drawn.
                    _vertexBufferBindings[1] = new VertexBufferBinding(_instanceVertexBuffer, 0, 1);

                    // Bind data from models vertex buffer and dynamic instance vertex buffer
                    graphicsDevice.SetVertexBuffers(_vertexBufferBindings);
                    graphicsDevice.Indices = meshPart.IndexBuffer;
                    graphicsDevice.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount, instanceCount);
                }
            }
        }
    }
}
