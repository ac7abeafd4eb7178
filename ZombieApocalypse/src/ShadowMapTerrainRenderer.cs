using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ZombieApocalypse
{
    /// <summary>
    /// Renders the terrain for shadow mapping. Similar to TerrainRenderer but simplified and optimized, since
    /// it's the only terrain renderer we use anymore, and under heavy CPU load we can't afford to rebuild
    /// everything.
    /// </summary>
    public class ShadowMapTerrainRenderer
    {
        /// <summary>
        /// Each tile is two triangles drawn as a triangle list, so six vertices; a block of 8x8
        /// tiles needs 384 vertices.
        /// </summary>
        private const int VerticesPerTile = 6;

        /// <summary>
        /// One slot in the fixed-size block cache: a block is 8x8 tiles, and its vertex buffer and
        /// grass list are reused when the slot is evicted.
        /// </summary>
        private struct CachedTileBlock
        {
            public List<CachedGrass> GrassOnBlock;
            public DynamicVertexBuffer VerticesForShadowMapping;

            public TerrainCoord BlockCoord;
            /// <summary>
            /// Compared against Session.Instance.RenderFrame; Draw only draws slots whose value
            /// equals the current frame, so a slot set to -1 or 0 is not drawn.
            /// </summary>
            public int LastUsedFrame;
        }

        private bool _fogOfWarEnabled;

        /// <summary>
        /// Scratch array shared by every cache slot while it is rebuilt; it is sized to one block,
        /// so a block must always fill exactly VerticesPerTile*8*8 entries.
        /// </summary>
        public MyVertexThatHasNothingButPosition[] VertexData = new MyVertexThatHasNothingButPosition[VerticesPerTile*8*8];
        private CachedTileBlock[] CachedTileBlocks;
        private GrassRenderer _grassRenderer;

        private static TerrainEffect _terrainEffect;

        private List<TileObject> _visibleObjects = new List<TileObject>();
        private List<TerrainCoord> _visibleTileBlocks = new List<TerrainCoord>();
        private ManualResetEvent _gatherFinishedEvent = new ManualResetEvent(true);

        /// <summary>
        /// Gather reads these fields, so they have to be assigned before the task is queued and
        /// cleared only after the gather has finished.
        /// </summary>
        private Terrain _terrain;   // only valid inside a Gather() call
        private Camera _camera; // only valid inside a Gather() call
        private TaskFunc _threadedGatherTaskFunc;

        static Profiler _buildVisibleTilesTimer = new Profiler("Draw.ShadowMapTerrainRenderer.Gather.BuildVisibleTilesList");
        static Profiler _buildVertexBuffer = new Profiler("Draw.ShadowMapTerrainRenderer.Gather.BuildVertexBuffer");
        static Profiler _buildVisibleCharacters = new Profiler("Draw.ShadowMapTerrainRenderer.Gather.BuildVisibleCharacters");
        static Profiler _drawObjects = new Profiler("Draw.ShadowMapTerrainRenderer.Objects");
        static Profiler _drawGrass = new Profiler("Draw.ShadowMapTerrainRenderer.Grass");
        static Profiler _drawTerrain = new Profiler("Draw.ShadowMapTerrainRenderer.Terrain");

        public ShadowMapTerrainRenderer(GraphicsDevice graphicsDevice, ContentManager content, int numCachedTileBlocks, int maxGrass, bool fogOfWarEnabled)
        {
            // setup cached tile blocks
            CachedTileBlocks = new CachedTileBlock[numCachedTileBlocks];
            for (int i = 0; i < numCachedTileBlocks; i++)
            {
                CachedTileBlocks[i].GrassOnBlock = new List<CachedGrass>();
                CachedTileBlocks[i].VerticesForShadowMapping = new DynamicVertexBuffer(graphicsDevice, typeof(MyVertexThatHasNothingButPosition), VertexData.Length, BufferUsage.WriteOnly);

                CachedTileBlocks[i].BlockCoord = TerrainCoord.Invalid;
                CachedTileBlocks[i].LastUsedFrame = -1;
            }

            _fogOfWarEnabled = fogOfWarEnabled;
            _grassRenderer = new GrassRenderer(graphicsDevice, maxGrass);
            _threadedGatherTaskFunc = ThreadedGather;
        }

        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            _terrainEffect = new TerrainEffect();
        }

        public static void UnloadContent()
        {
        }

        public void InvalidateCachedTiles()
        {
            for (int i = 0; i < CachedTileBlocks.Length; i++)
            {
                // Zero puts the slot below any positive render frame, so eviction picks it first;
                // setting BlockCoord to Invalid means it can no longer match a real block.
                CachedTileBlocks[i].LastUsedFrame = 0;
                CachedTileBlocks[i].BlockCoord = TerrainCoord.Invalid;
            }
        }

        public void InvalidateCachedTileContaining(TerrainCoord tile)
        {
            // Tile coordinates divided by 8 give the block coordinate, e.g. tile (17,40) is in
            // block (2,5).
            int index = FindCachedTileBlock(tile/8);
            if (index != -1)
            {
                CachedTileBlocks[index].LastUsedFrame = 0;
                CachedTileBlocks[index].BlockCoord = TerrainCoord.Invalid;
            }
        }

        /// <summary>
        /// Start the thread to gather data for rendering. This is a more sensible interface for the renderer.
        /// First you call StartThreadedGather and while that's happening you gather data for other renderers.
        /// Then you call WaitForThreadedGather to make sure the threaded gather is finished, and you can call Draw.
        /// </summary>
        public void StartThreadedGather(Terrain terrain, Camera camera)
        {
            _terrain = terrain;
            _camera = camera;

            // The event has to be reset before the task is queued; otherwise the worker could set
            // it first and the reset would make WaitForThreadedGather block forever.
            _gatherFinishedEvent.Reset(); 
            GameImpl.Instance.DrawThreadPool.AddTask(_threadedGatherTaskFunc);
        }

        /// <summary>
        /// Wait for the gather thread to finish. See StartThreadedGather and UnthreadedGather.
        /// </summary>
        public void WaitForThreadedGather()
        {
            _gatherFinishedEvent.WaitOne();
            _terrain = null;
            _camera = null;
        }

        /// <summary>
        /// Gather in the current thread. This is good for debugging and if for some reason you really
        /// can't use the threaded gather.
        /// </summary>
        public void UnthreadedGather(Terrain terrain, Camera camera)
        {
            _terrain = terrain;
            _camera = camera;
            Gather();
            _terrain = null;
            _camera = null;
        }

        private void ThreadedGather()
        {
            Gather();
            _gatherFinishedEvent.Set();
        }

        private int FindCachedTileBlock(TerrainCoord tileBlock)
        {
            for (int i = 0; i < CachedTileBlocks.Length; i++)
            {
                if (CachedTileBlocks[i].BlockCoord == tileBlock)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns the slot with the smallest LastUsedFrame that is strictly below frame, or -1
        /// when every slot was already used this frame. That keeps blocks visible this frame from
        /// being overwritten mid-gather.
        /// </summary>
        private int FindLastRecentlyUsedTileBlock(int frame)
        {
            int bestIndex = -1;

            for (int i = 0; i < CachedTileBlocks.Length; i++)
            {
                if (CachedTileBlocks[i].LastUsedFrame < frame)
                {
                    // Lowering the bound means each later slot must beat the oldest one found so
                    // far.
                    frame = CachedTileBlocks[i].LastUsedFrame;
                    bestIndex = i;
                }
            }

            return bestIndex;
        }

        /// <summary>
        /// Gathers all objects and terrain that are in view, and setup 
        /// _visibleObjects/_visibleTileBlocks
        /// </summary>
        private void Gather()
        {
            // The terrain fills both lists; they are cleared and refilled on every call.
            using (var marker = new ProfileMarker(_buildVisibleTilesTimer))
            {
                _terrain.BuildVisibleTileBlocksList(_camera.Frustum, ref _visibleTileBlocks, ref _visibleObjects);
            }

            using (var marker = new ProfileMarker(_buildVertexBuffer))
            {
                int frame = Session.Instance.RenderFrame;

                _grassRenderer.ResetGrassInstanceCount();

                // go through all visible tile blocks and build grass instance
                // list
                for (int i = 0; i < _visibleTileBlocks.Count; i++)
                {
                    TerrainCoord tileBlock = _visibleTileBlocks[i];
                    int foundBlock = FindCachedTileBlock(tileBlock);
                    if (foundBlock == -1)
                    {
                        // When the cache holds fewer slots than there are visible blocks, the
                        // remaining blocks are left out for this frame.
                        foundBlock = FindLastRecentlyUsedTileBlock(frame);
                        if (foundBlock == -1)
                            break;  // no more free blocks: just continue on this frame

                        // update the vertex buffer!
                        CachedTileBlocks[foundBlock].BlockCoord = tileBlock;

                        // cache grass for this block
                        CachedTileBlocks[foundBlock].GrassOnBlock.Clear();
                        // Tiles are written column by column, six vertices each, so vertexIndex
                        // ends at 384 for a full block.
                        int vertexIndex = 0;

                        // tl and br are tile coordinates; br is exclusive, e.g. block (2,5) spans
                        // tiles 16..23 by 40..47.
                        TerrainCoord tl = (tileBlock * 8);
                        TerrainCoord br = ((tileBlock + new TerrainCoord(1,1)) * 8);
                        for (int j = tl.X; j < br.X; j++)
                        {
                            for (int k = tl.Y; k < br.Y; k++)
                            {
                                if (_terrain.IsGrass(j, k))
                                {
                                    if (GrassRenderer.DebugGrassEnabled)
                                    {
                                        CachedTileBlocks[foundBlock].GrassOnBlock.Add(_grassRenderer.CreateCachedGrassForTile(_terrain, j, k));
                                    }
                                }

                                // Centers the terrain on the origin, e.g. with _halfSize 128, tile
                                // 16 is at world x -112.
                                float xFloat = j - _terrain._halfSize;
                                float zFloat = k - _terrain._halfSize;

                                Vector3 tl1 = new Vector3(xFloat, _terrain._vertices[j, k].Height, zFloat);
                                // Reads the vertex grid at j+1 and k+1, so the grid needs one more
                                // row and column than there are tiles.
                                Vector3 tr1 = new Vector3(xFloat, _terrain._vertices[j, k + 1].Height, zFloat + 1);
                                Vector3 br1 = new Vector3(xFloat + 1, _terrain._vertices[j + 1, k + 1].Height, zFloat + 1);
                                Vector3 bl1 = new Vector3(xFloat + 1, _terrain._vertices[j + 1, k].Height, zFloat);

                                VertexData[vertexIndex + 0].Position = tl1;
                                VertexData[vertexIndex + 1].Position = tr1;
                                VertexData[vertexIndex + 3].Position = br1;
                                VertexData[vertexIndex + 4].Position = bl1;

                                // Vertices 0,1,3 and 4 are the same in both cases; only the shared
                                // corner of the two triangles moves, which picks the diagonal the
                                // quad is split along.
                                if (!_terrain.IsTriFlipped(j, k))
                                {
                                    VertexData[vertexIndex + 2].Position = br1;
                                    VertexData[vertexIndex + 5].Position = tl1;
                                }
                                else
                                {
                                    VertexData[vertexIndex + 2].Position = bl1;
                                    VertexData[vertexIndex + 5].Position = tr1;
                                }

                                vertexIndex += 6;
                            }
                        }

                        // Writes the whole scratch array; this relies on every block being a full
                        // 8x8, so no stale vertices from an earlier block are left in it.
                        CachedTileBlocks[foundBlock].VerticesForShadowMapping.SetData(VertexData);
                    }

                    // update it's last used frame
                    CachedTileBlocks[foundBlock].LastUsedFrame = frame;
                    
                    //
                    // add all cached grass from this block to the instance buffer
                    //
                    if (GrassRenderer.DebugGrassEnabled)
                    {
                        for (int k = 0; k < CachedTileBlocks[foundBlock].GrassOnBlock.Count; k++)
                        {
                            _grassRenderer.AddGrassInstance(_terrain, CachedTileBlocks[foundBlock].GrassOnBlock[k]);
                        }
                    }
                }
            }

            using (var marker = new ProfileMarker(_buildVisibleCharacters))
            {
                //
                // garbage collect invalid characters from _visibleObjects
                //
                for (int i = 0; i < _visibleObjects.Count; i++)
                {
                    TileObject obj = _visibleObjects[i];

                    Character c = obj as Character;
                    if (c != null)
                    {
                        if (!c.WantDraw(_fogOfWarEnabled))
                        {
                            // The index is stepped back because RemoveAt shifts the next item into
                            // slot i.
                            _visibleObjects.RemoveAt(i);
                            i--;
                        }
                        else
                            c.MarkVisible();
                    }
                }
            }
        }

        /// <summary>
        /// Draws all visible props, terrain into the currently bound render target, using
        /// just world/view/projection matrices. Does not draw debug information.
        /// </summary>
        public void Draw(GraphicsDevice graphicsDevice, Camera camera)
        {
            // Cleared to white, which is assumed to stand for the farthest depth in the shadow
            // map.
            graphicsDevice.Clear(Color.White);
            graphicsDevice.BlendState = BlendState.Opaque;
            graphicsDevice.DepthStencilState = DepthStencilState.Default;

            // for all visible objects that are inside the camera frustum
            // draw their shadow map
            using (var marker = new ProfileMarker(_drawObjects))
            {
                foreach (TileObject obj in _visibleObjects)
                    obj.DrawForShadowMap(graphicsDevice, camera);
            }

            //
            // draw all grass
            //
            using (var marker = new ProfileMarker(_drawGrass))
            if (GrassRenderer.DebugGrassEnabled)
            {
                _grassRenderer.DrawForShadowMap(graphicsDevice, camera);
            }

            ///
            // Draw all terrain tiles that had their vertex buffer updated this frame.
            //
            using (var marker = new ProfileMarker(_drawTerrain))
            {
                // Terrain is drawn with clockwise culling, and the default counter-clockwise state
                // is put back afterwards for later draws.
                graphicsDevice.RasterizerState = RasterizerState.CullClockwise;

                _terrainEffect.WorldViewProj.SetValue(camera.ViewProj);
                _terrainEffect.ShadowMapPass.Apply();

                int frame = Session.Instance.RenderFrame;

                for (int i = 0; i < CachedTileBlocks.Length; i++)
                {
                    // Evicted or invalidated slots still hold old vertices; this test keeps them
                    // from being drawn.
                    if (CachedTileBlocks[i].LastUsedFrame == frame)
                    {
                        graphicsDevice.SetVertexBuffer(CachedTileBlocks[i].VerticesForShadowMapping);
                        // 8*8 tiles times 2 triangles gives 128 primitives, matching the 384
                        // vertices in the buffer.
                        graphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, 8 * 8 * 2);
                    }
                }
                graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                graphicsDevice.SetVertexBuffer(null);
            }
        }

        public void Reset()
        {
            _visibleObjects.Clear();
        }
    }
}
