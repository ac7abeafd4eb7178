/*
 * Keeps a fixed pool of cached vertex buffers for square blocks of terrain tiles, and each frame
 * collects what the camera can see and draws it. Gather runs on the draw thread pool
 * (StartThreadedGather, then WaitForThreadedGather) or on the caller (UnthreadedGather). It gets
 * visible blocks and objects from the terrain, rebuilds vertex buffers for uncached blocks into
 * least-recently-used slots, and stamps each used slot with the current render frame. It also
 * collects grass, characters, special effects and objects with transparent parts. LoadContent and
 * ConstructDrawParams must run before Draw, and Reset empties the gathered lists before the next
 * Gather appends to them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Threading;
using Microsoft.Xna.Framework.Content;

namespace ZombieApocalypse
{
    public class TerrainRenderer
    {
		#region Constants

        /// <summary>
        /// Each tile is two triangles in an unindexed triangle list, so its four corners take six
        /// vertices (2 × 3).
        /// </summary>
        public const int VerticesPerTile = 6;
        /// <summary>
        /// Created in LoadContent and used without a null check in Draw, so LoadContent must run
        /// before any Draw.
        /// </summary>
        private static TerrainEffect _terrainEffect = null;

        /// <summary>
        /// Sets the length of each block's per-texture buffer and count arrays; Gather trims a
        /// block's texture list to this length.
        /// </summary>
        private const int MaxTexturesPerBlock = 16;
		#endregion Constants

		#region Internal Data

		#region Cached Terrain Data

		/// <summary>
		/// Scratch arrays shared by every cached block of this instance, each sized for one whole
		/// block; a rebuild fills one of them and then copies it to the block's GPU buffer with
		/// SetData.
		/// </summary>
		public VertexPositionNormal[] VertexData;
		public VertexPositionNormalTextureColor[] VertexDataWithTexture;

		/// <summary>
		/// A struct kept in an array, so the code writes fields through CachedTileBlocks[i].Field;
		/// copying an element to a local and changing it would only change the copy.
		/// </summary>
		private struct CachedTileBlock
        {
            public List<CachedGrass> GrassOnBlock; // These CachedGrass items can be ignored if CachedTileBlock is invalid
            public List<TerrainTex> TexturesOnBlock; // These textures can be ignored if CachedTileBlock is invalid
            public DynamicVertexBuffer TileVertices; // no texture data in this... only one buffer per block
            public DynamicVertexBuffer[] TileVerticesWithTexture; // these vertexes hold texture data, and one buffer per texture

            /// <summary>
            /// Entry j matches TexturesOnBlock[j] and TileVerticesWithTexture[j]; Draw divides it
            /// by 3 to get the triangle count for that texture's pass.
            /// </summary>
            public int[] VertexCount; // number of vertexes in each TileVerticesWithTexture buffer

            public TerrainCoord BlockCoord; // The coordinate of the block, identifies
                                            // Block Coord (root) == Invalid Means that the tile is invalid 
            public int LastUsedFrame;   // Not valid if BlockCoord is invalid
        }
        /// <summary>
        /// Fixed pool of numCachedTileBlocks slots, looked up by BlockCoord and refilled by
        /// least-recently-used frame.
        /// </summary>
        private CachedTileBlock[] CachedTileBlocks;

        #endregion Cached Terrain Data

		// Static (But may get recreated every time)
		private GrassRenderer _grassRenderer = null;

		private SpecialEffectRenderer _specialEffectRenderer = null;

		/// <summary>
		/// Indexed by the TerrainTex value cast to uint and filled by LoadContent; _bump holds the
		/// matching bump map.
		/// </summary>
		private static Texture2D[] _texture = new Texture2D[Terrain.NumTerrainTexTypes];
		private static Texture2D[] _bump = new Texture2D[Terrain.NumTerrainTexTypes];

		/// <summary>
		/// Created in LoadContent; Draw sets its global parameters once before drawing the
		/// characters.
		/// </summary>
		public static SkinnedModelEffect SkinnedModelEffect = null;

		// Settings to be remembered but set through calls
		private Terrain _terrain = null;
		private Camera _camera = null;
		private bool _mainView = false;
        private bool _fogOfWarEnabled = false;

        /// <summary>
        /// Static, so shared by all renderers; each setter below invalidates the cached tiles in
        /// the renderers after changing its flag.
        /// </summary>
        public static bool ShowImpassable;
        public static bool ShowTowns;
        public static int ShowOwnedByCommunityId;

        /// <summary>
        /// Filled by ConstructDrawParams and passed by ref to every object, character and
        /// transparent draw call in Draw.
        /// </summary>
        public DrawParams DrawParams;

		// For threading
		private TaskFunc _threadedGatherTaskFunc = null;
		
		// The objects that our gather knows about
        private List<TileObject> _visibleObjects = new List<TileObject>();
        /// <summary>
        /// Returns the live list, not a copy, so it reflects the last Gather until Reset clears it.
        /// </summary>
        public List<TileObject> VisibleObjects { get { return _visibleObjects; } }

		private List<Character> _visibleCharacters = new List<Character>();
		public List<Character> VisibleCharacters { get { return _visibleCharacters; } }

		/// <summary>
		/// One list per SpecialEffectPriority value, indexed by the priority cast to int; the
		/// constructor creates each list.
		/// </summary>
		private List<SpecialEffect>[] _visibleSpecialEffects = new List<SpecialEffect>[ (int)SpecialEffectPriority.Count ];

		/// <summary>
		/// Pairs an object with the screen depth worked out during Gather, so sorting uses a stored
		/// key and does not recompute it.
		/// </summary>
		private struct ObjectWithTransparentStuff
		{
			public TileObject	Obj;
			public float		ScreenZ;

			public ObjectWithTransparentStuff( TileObject obj, float screenZ )
			{
				Obj = obj;
				ScreenZ = screenZ;
			}
		}

		private List<ObjectWithTransparentStuff> _visibleObjectsWithTransparentStuff = new List<ObjectWithTransparentStuff>();

		private List<TerrainCoord> _visibleTileBlocks = new List<TerrainCoord>();

		private class SortObjectsWithTransparentStuff : IComparer<ObjectWithTransparentStuff>
		{
			/// <summary>
			/// Orders by descending ScreenZ: for a = 2 and b = 5 it returns 1, so a sorts after b
			/// and the list reads 5, 2. Equal values, or a NaN on either side, return 0.
			/// </summary>
			public int Compare( ObjectWithTransparentStuff a, ObjectWithTransparentStuff b )
			{
				if(a.ScreenZ < b.ScreenZ)
				{
					return 1;
				}
				else if(a.ScreenZ > b.ScreenZ)
				{
					return -1;
				}
				return 0;
			}
		}

        /// <summary>
        /// A single static comparer, reused by every Sort call in Gather.
        /// </summary>
        private static SortObjectsWithTransparentStuff TransparentStuffSorter = new SortObjectsWithTransparentStuff();
		#endregion Internal Data

        #region Profiling

        /// <summary>
        /// Static, so all renderer instances add their timings to the same named profilers; each
        /// section is timed by a ProfileMarker in a using block.
        /// </summary>
        static Profiler _buildVisibleTilesTimer = new Profiler("Draw.TerrainRenderer.Gather.BuildVisibleTilesList");
        static Profiler _buildVertexBuffer = new Profiler("Draw.TerrainRenderer.Gather.BuildVertexBuffer");
        static Profiler _buildVisibleCharacters = new Profiler("Draw.TerrainRenderer.Gather.BuildVisibleCharacters");
        static Profiler _drawCharacters = new Profiler("Draw.TerrainRenderer.Characters");
        static Profiler _drawObjects = new Profiler("Draw.TerrainRenderer.Objects");
        static Profiler _drawGrass = new Profiler("Draw.TerrainRenderer.Grass");
        static Profiler _drawTerrain = new Profiler("Draw.TerrainRenderer.Terrain");
        static Profiler _drawTransparent = new Profiler("Draw.TerrainRenderer.Transparent");

        #endregion Profiling


        /// <summary>
        /// For each cache slot, allocates one untextured buffer and MaxTexturesPerBlock textured
        /// buffers, each big enough for a whole block. GPU buffer count therefore grows as
        /// numCachedTileBlocks × (MaxTexturesPerBlock + 1).
        /// </summary>
        public TerrainRenderer(GraphicsDevice graphicsDevice, Microsoft.Xna.Framework.Content.ContentManager content, int numCachedTileBlocks, int maxGrass, bool fogOfWarEnabled, bool mainView)
        {
            _mainView = mainView;
            _fogOfWarEnabled = fogOfWarEnabled;


            // Sized for one block: with a TileSize of 16 that is 16 × 16 × 6 = 1536 vertices.
            VertexData = new VertexPositionNormal[Terrain.TileSize * Terrain.TileSize * VerticesPerTile];
            VertexDataWithTexture = new VertexPositionNormalTextureColor[Terrain.TileSize * Terrain.TileSize * VerticesPerTile];
			CachedTileBlocks = new CachedTileBlock[numCachedTileBlocks];
			for(int i = 0; i < numCachedTileBlocks; i++)
			{
				CachedTileBlocks[i].GrassOnBlock = new List<CachedGrass>();
                CachedTileBlocks[i].TexturesOnBlock = new List<TerrainTex>();

                CachedTileBlocks[i].TileVerticesWithTexture = new DynamicVertexBuffer[MaxTexturesPerBlock];
                CachedTileBlocks[i].VertexCount = new int[MaxTexturesPerBlock];
                for (int j = 0; j < CachedTileBlocks[i].TileVerticesWithTexture.Length; j++)
                {
                    CachedTileBlocks[i].TileVerticesWithTexture[j] = new DynamicVertexBuffer(graphicsDevice, typeof(VertexPositionNormalTextureColor), VertexDataWithTexture.Length, BufferUsage.WriteOnly);
                }

                CachedTileBlocks[i].TileVertices = new DynamicVertexBuffer(graphicsDevice, typeof(VertexPositionNormal), VertexData.Length, BufferUsage.WriteOnly);

                CachedTileBlocks[i].BlockCoord = TerrainCoord.Invalid;
			    // -1 is below any non-negative render frame, so FindLastRecentlyUsedTileBlock
			    // picks these empty slots before any filled one.
			    CachedTileBlocks[i].LastUsedFrame = -1; // -1 as first block will want to use this
			}

			for(int i = 0; i < _visibleSpecialEffects.Length; i++)
			{
				_visibleSpecialEffects[i] = new List<SpecialEffect>();
			}

			// Static stuff
			_grassRenderer = new GrassRenderer(graphicsDevice, maxGrass);
			_specialEffectRenderer = new SpecialEffectRenderer();


			// Kept as a single delegate so each StartThreadedGather queues the same TaskFunc
			// instead of making a new one.
			_threadedGatherTaskFunc = ThreadedGather;
		}

		/// <summary>
		/// Builds each texture path from "Textures\Terrain\" plus the lowercased texture name, and
		/// loads the bump map from the same path with "bump" appended. A name "Rock" gives
		/// "Textures\Terrain\rock" and "Textures\Terrain\rockbump".
		/// </summary>
		public static void LoadContent(GraphicsDevice graphicsDevice, Microsoft.Xna.Framework.Content.ContentManager content)
		{
			_terrainEffect = new TerrainEffect();

			for (int terrainTexIndex = 0; terrainTexIndex < Terrain.NumTerrainTexTypes; terrainTexIndex++)
			{
                string folderName = "Textures\\Terrain\\" + Terrain.TerrainTexNames[terrainTexIndex].ToLowerInvariant();

                _texture[terrainTexIndex] = content.Load<Texture2D>( folderName );
                _bump[terrainTexIndex] = content.Load<Texture2D>(folderName + "bump");
			}

            // Static loads
            GrassRenderer.LoadContent(graphicsDevice, content);

			SkinnedModelEffect = new SkinnedModelEffect();
		}

		public static void UnloadContent()
		{
        }


        /// <summary>
        /// Marks every slot invalid so FindCachedTileBlock no longer matches it. Draw skips these
        /// slots, since their frame stamp is not the current one, until a Gather refills them. A
        /// stamp of 0 still sits below any later frame, so they are picked for reuse first.
        /// </summary>
        public void InvalidateCachedTiles()
        {
            for(int i = 0; i < CachedTileBlocks.Length; i++){
                CachedTileBlocks[i].LastUsedFrame = 0;
                CachedTileBlocks[i].BlockCoord = TerrainCoord.Invalid;
            }
        }

        /// <summary>
        /// Divides the tile coordinate by Terrain.TileSize to get the block coordinate used as the
        /// cache key; nothing happens if that block is not cached.
        /// </summary>
        public void InvalidateCachedTileContaining( TerrainCoord tile )
        {
            int blockIndex = FindCachedTileBlock(tile / Terrain.TileSize);
            if (blockIndex != -1)
            {
                CachedTileBlocks[blockIndex].LastUsedFrame = 0;
                CachedTileBlocks[blockIndex].BlockCoord = TerrainCoord.Invalid;
            }
        }

		/// <summary>
		/// Resets the event before queuing the task, so WaitForThreadedGather blocks until
		/// ThreadedGather sets it. The stored terrain and camera stay set until
		/// WaitForThreadedGather clears them.
		/// </summary>
		public void StartThreadedGather(Terrain terrain, Camera camera)
		{
			_terrain = terrain;
			_camera = camera;

            _gatherFinishedEvent.Reset();
            GameImpl.Instance.DrawThreadPool.AddTask( _threadedGatherTaskFunc );
		}

		/// <summary>
		/// The event starts signalled, so calling this without a prior StartThreadedGather returns
		/// at once.
		/// </summary>
		public void WaitForThreadedGather()
		{
			_gatherFinishedEvent.WaitOne();

			_terrain = null;
			_camera = null;
		}

		/// <summary>
		/// Does the same work as the threaded path but on the calling thread, clearing the stored
		/// terrain and camera after it.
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

        /// <summary>
        /// Linear search returning the first slot whose BlockCoord matches, or -1.
        /// </summary>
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
        /// Uses frame as the starting bound and lowers it to each smaller LastUsedFrame found, so
        /// it returns the slot with the smallest stamp strictly below frame, with ties going to the
        /// first. Stamps [5, -1, 3] with frame 5 return index 1. Slots already stamped this frame
        /// are never picked, so a block used earlier in the same Gather is not evicted; when all
        /// slots carry this frame it returns -1.
        /// </summary>
        private int FindLastRecentlyUsedTileBlock(int frame)
        {
            int bestTileBlock = -1;
            for (int i = 0; i < CachedTileBlocks.Length; i++)
            {
                if (CachedTileBlocks[i].LastUsedFrame < frame)
                {
                    frame = CachedTileBlocks[i].LastUsedFrame;
                    bestTileBlock = i;
                }
            }
            return bestTileBlock;
        }

        /// <summary>
        /// Created signalled so a wait before any gather does not block.
        /// </summary>
        private ManualResetEvent _gatherFinishedEvent = new ManualResetEvent(true);

		private void Gather()
		{
            var communityManager = Session.Instance.CommunityManager;

            using (new ProfileMarker(_buildVisibleTilesTimer))
            {
                // Fills the block-coordinate list and the object list for the camera frustum;
                // later steps only read these.
                _terrain.BuildVisibleTileBlocksList(_camera.Frustum, ref _visibleTileBlocks, ref _visibleObjects);
            }

			// Clear out certain objects if we are not in main view
			if(_mainView == false)
			{
				// Look for the build anim we are performing
				TileObject buildingObject = null;

				// In the non-main view, objects whose bounding box holds the camera are dropped,
				// except the focus object of Hud.Instance.Pip and the building that object's
				// active BuildAnim goal is making.
				TileObject pipTarget = Hud.Instance.Pip.FocusObject;
                Character pipCharacter = pipTarget as Character;

                if (pipCharacter != null)
                {
                    BuildAnim buildAnim = pipCharacter.FindActiveGoal(GoalType.BuildAnim) as BuildAnim;
                    if (buildAnim != null)
                    {
                        buildingObject = buildAnim.Building;
                    }
                }

                // Walks backwards so RemoveAt does not shift the items still to be visited.
                for (int i = _visibleObjects.Count - 1; i >= 0; i--)
                {
					// Remove everything except pip target and building object being built
					if((_visibleObjects[i] != pipTarget) && (_visibleObjects[i] != buildingObject))
					{
						// Remove any objects that contain the camera and it is in focus
						if(_visibleObjects[i].GetBoundingBox().Contains(_camera.Pos) == ContainmentType.Contains)
						{
							_visibleObjects.RemoveAt(i);
						}
					}
				}
			}

			// Build tile render lists
			using(new ProfileMarker(_buildVertexBuffer))
			{
		        // Every block used in this Gather is stamped with this value, and Draw only draws
		        // slots whose stamp equals RenderFrame, so the frame must not change between
		        // Gather and Draw.
		        int frame = Session.Instance.RenderFrame;

                // The same (1, 1, 1) value is handed to every textured vertex constructor below.
                Vector3 normPivot;
                normPivot.X = 1.0f;
                normPivot.Y = 1.0f;
                normPivot.Z = 1.0f;

	            // Reset grass instances
				_grassRenderer.ResetGrassInstanceCount();

		        for (int tileBlockIndex = 0; tileBlockIndex < _visibleTileBlocks.Count; tileBlockIndex++)
		        {
		            TerrainCoord tileBlock = _visibleTileBlocks[tileBlockIndex];
                    
                    int cachedBlockIndex = FindCachedTileBlock(tileBlock);
                    // On a cache hit the rebuild is skipped and only the frame stamp and grass
                    // step run.
                    if (cachedBlockIndex == -1)
                    {
                        // Find the cached block, unloaded for the longest(smallest frame number)
                        cachedBlockIndex = FindLastRecentlyUsedTileBlock(frame);
                        // Reached when every slot is already stamped this frame, meaning there are
                        // more visible blocks than slots. The remaining blocks are neither drawn
                        // nor have their grass added this frame.
                        if (cachedBlockIndex == -1)
                        {
                            // Nothing to replace
                            break;
                        }

                        // Tile range of the block, with btmCoord one past the last tile: block (2,
                        // 3) with TileSize 16 spans tiles 32–47 in X and 48–63 in Z, giving
                        // btmCoord (48, 64).
                        TerrainCoord topCoord = tileBlock * Terrain.TileSize;
                        TerrainCoord btmCoord = (tileBlock + new TerrainCoord(1, 1)) * Terrain.TileSize;

                        CachedTileBlocks[cachedBlockIndex].BlockCoord = tileBlock;
                        
                        // Gather textures and grass on this block
                        CachedTileBlocks[cachedBlockIndex].TexturesOnBlock.Clear();
                        CachedTileBlocks[cachedBlockIndex].GrassOnBlock.Clear();
                        // Inclusive bounds because textures are read per vertex, and a block of N
                        // tiles has N + 1 vertices per side. The Contains check keeps the list
                        // unique, in first-seen order.
                        for (int x = topCoord.X; x <= btmCoord.X; x++)
				        {
					        for (int z = topCoord.Y; z <= btmCoord.Y; z++)
					        {
						        TerrainTex tex = _terrain.GetVertexTexture(x, z);
                                if (!CachedTileBlocks[cachedBlockIndex].TexturesOnBlock.Contains(tex))
                                {
                                    CachedTileBlocks[cachedBlockIndex].TexturesOnBlock.Add(tex);
                                }
                            }
				        }

                        int maxTextureVertexCount = CachedTileBlocks[cachedBlockIndex].TileVerticesWithTexture.Length;
                        // When more textures than buffers are found, only the first
                        // MaxTexturesPerBlock are kept; tiles using only the dropped ones get just
                        // the depth pass. At exactly the limit RemoveRange removes zero items.
                        if (CachedTileBlocks[cachedBlockIndex].TexturesOnBlock.Count >= maxTextureVertexCount )
                        {
                            // Remove excess textures 
                            CachedTileBlocks[cachedBlockIndex].TexturesOnBlock.RemoveRange(maxTextureVertexCount, CachedTileBlocks[cachedBlockIndex].TexturesOnBlock.Count - maxTextureVertexCount);
                        }

                        // Generate Vertex Buffer
                        int i = 0;
                        // Exclusive bounds over tiles, with z innermost; i advances six per tile,
                        // so the untextured buffer always holds every tile of the block.
                        for (int x = topCoord.X; x < btmCoord.X; x++)
                        {
                            for (int z = topCoord.Y; z < btmCoord.Y; z++)
                            {
                                // Gather grass
                                if (_terrain.IsGrass(x, z) && GrassRenderer.DebugGrassEnabled)
                                {
                                    // Grass is cached only when a block is rebuilt, so a block
                                    // cached while DebugGrassEnabled was off has no grass until it
                                    // is rebuilt.
                                    CachedTileBlocks[cachedBlockIndex].GrassOnBlock.Add(_grassRenderer.CreateCachedGrassForTile(_terrain, x, z));
                                }

                                // For performance, vertex drawing in the editor is inlined here

                                float minX = (float)x - _terrain._halfSize;
                                float minZ = (float)z - _terrain._halfSize;
                                // Corners are v1 (x, z), v2 (x, z + 1), v3 (x + 1, z + 1) and v4
                                // (x + 1, z); reading x + 1 and z + 1 needs the vertex grid to be
                                // one larger than the tile grid.
                                Vector3 v1 = new Vector3(minX, _terrain._vertices[x, z].Height, minZ);
                                Vector3 v2 = new Vector3(minX, _terrain._vertices[x, z + 1].Height, minZ + 1.0f);
                                Vector3 v3 = new Vector3(minX + 1.0f, _terrain._vertices[x + 1, z + 1].Height, minZ + 1.0f);
                                Vector3 v4 = new Vector3(minX + 1.0f, _terrain._vertices[x + 1, z].Height, minZ);

                                Vector3 n1 = _terrain._vertices[x, z].Normal;
                                Vector3 n2 = _terrain._vertices[x, z + 1].Normal;
                                Vector3 n3 = _terrain._vertices[x + 1, z + 1].Normal;
                                Vector3 n4 = _terrain._vertices[x + 1, z].Normal;

                                // Slots 0, 1, 3 and 4 are fixed, and slots 2 and 5 choose the
                                // diagonal. Unflipped gives triangles (v1, v2, v3) and (v3, v4,
                                // v1), split along v1–v3. Flipped gives (v1, v2, v4) and (v3, v4,
                                // v2), split along v2–v4.
                                VertexData[i].Position      = v1;
                                VertexData[i].Normal        = n1;
                                VertexData[i + 1].Position  = v2;
                                VertexData[i + 1].Normal    = n2;
                                VertexData[i + 3].Position  = v3;
                                VertexData[i + 3].Normal    = n3;
                                VertexData[i + 4].Position  = v4;
                                VertexData[i + 4].Normal    = n4;

                                if (!_terrain.IsTriFlipped(x, z))
                                {
                                    VertexData[i + 2].Position  = v3;
                                    VertexData[i + 2].Normal    = n3;
                                    VertexData[i + 5].Position  = v1;
                                    VertexData[i + 5].Normal    = n1;
                                }
                                else
                                {
                                    VertexData[i + 2].Position  = v4;
                                    VertexData[i + 2].Normal    = n4;
                                    VertexData[i + 5].Position  = v2;
                                    VertexData[i + 5].Normal    = n2;
                                }
                                i += 6;
                            }
                        }
                        // The whole array is uploaded, matching Draw's fixed TileSize × TileSize ×
                        // 2 triangle count for the depth pass.
                        CachedTileBlocks[cachedBlockIndex].TileVertices.SetData<VertexPositionNormal>(VertexData);

                        // generate another buffer with textures for each texture used
                        for (int j = 0; j < CachedTileBlocks[cachedBlockIndex].TexturesOnBlock.Count; j++)
                        {
                            TerrainTex texture = CachedTileBlocks[cachedBlockIndex].TexturesOnBlock[j];

                            int vertexCount = 0;

                            for (int x = topCoord.X; x < btmCoord.X; x++)
                            {
                                for (int z = topCoord.Y; z < btmCoord.Y; z++)
                                {
                                    TerrainTex tl = _terrain.GetVertexTexture(x, z);
                                    TerrainTex bl = _terrain.GetVertexTexture(x, z + 1);
                                    TerrainTex br = _terrain.GetVertexTexture(x + 1, z + 1);
                                    TerrainTex tr = _terrain.GetVertexTexture(x + 1, z);

                                    if (tl == texture || bl == texture || br == texture || tr == texture)
                                    {
                                        Vector3 normPivot2 = normPivot;

                                        VertexPositionNormalTextureColor vertexA = new VertexPositionNormalTextureColor(_terrain, x, z, (texture == tl) ? 1.0f : 0.0f, normPivot2);
                                        VertexPositionNormalTextureColor vertexB = new VertexPositionNormalTextureColor(_terrain, x, z + 1, (texture == bl) ? 1.0f : 0.0f, normPivot2);
                                        VertexPositionNormalTextureColor vertexC = new VertexPositionNormalTextureColor(_terrain, x + 1, z + 1, (texture == br) ? 1.0f : 0.0f, normPivot2);
                                        VertexPositionNormalTextureColor vertexD = new VertexPositionNormalTextureColor(_terrain, x + 1, z, (texture == tr) ? 1.0f : 0.0f, normPivot2);
                                        VertexDataWithTexture[vertexCount + 0] = vertexA;
                                        VertexDataWithTexture[vertexCount + 1] = vertexB;
                                        VertexDataWithTexture[vertexCount + 3] = vertexC;
                                        VertexDataWithTexture[vertexCount + 4] = vertexD;

                                        // Uses the same diagonal choice as the untextured buffer,
                                        // so both passes cover identical triangles.
                                        if (!_terrain.IsTriFlipped(x, z))
                                        {
                                            VertexDataWithTexture[vertexCount + 2] = vertexC;
                                            VertexDataWithTexture[vertexCount + 5] = vertexA;
                                        }
                                        else
                                        {
                                            VertexDataWithTexture[vertexCount + 2] = vertexD;
                                            VertexDataWithTexture[vertexCount + 5] = vertexB;
                                        }

                                        vertexCount += VerticesPerTile;
                                    }
                                }
                            }

                            // Uploads only the vertexCount vertices written for this texture and
                            // stores the count for Draw.
                            CachedTileBlocks[cachedBlockIndex].TileVerticesWithTexture[j].SetData<VertexPositionNormalTextureColor>(VertexDataWithTexture, 0, vertexCount);
                            CachedTileBlocks[cachedBlockIndex].VertexCount[j] = vertexCount;
                        }
                    }

                    // Stamped on hits and rebuilds alike, so Draw draws the slot and
                    // FindLastRecentlyUsedTileBlock will not evict it later in this Gather.
                    CachedTileBlocks[cachedBlockIndex].LastUsedFrame = frame;

					// Use up local grass 
					if(GrassRenderer.DebugGrassEnabled)
					{
						// Grass instances are re-added from the cache on every gather;
						// ResetGrassInstanceCount above cleared the previous frame's instances.
						for(int i = 0; i < CachedTileBlocks[cachedBlockIndex].GrassOnBlock.Count; i++)
						{
							_grassRenderer.AddGrassInstance(_terrain, CachedTileBlocks[cachedBlockIndex].GrassOnBlock[i]);
						}
					}
                }
			}

			// Set our pip target
			Character controlChar = Session.Instance.ControlledCharacter;
			// Read here so the main view's target can be added to the transparent list below.
			TileObject targetObject = Hud.Instance.TargetObject;

			// Now build render lists for our objects
			using(new ProfileMarker(_buildVisibleCharacters))
			{
				// Reset our arrays
				_specialEffectRenderer.ResetGatheredParticles();

				foreach(TileObject obj in _visibleObjects)
				{
					Character visChar = obj as Character;
					if(visChar != null)
					{
						// A character failing WantDraw skips the rest of this iteration, including
						// the special effect and transparent checks.
						if(visChar.WantDraw(_fogOfWarEnabled) == false)
							continue;

						_visibleCharacters.Add(visChar);

						// Only players can have facial expressions changed
						if(_mainView == false)
						{
							visChar.UpdateFacialExpression();
						}

						// Mark as visible
						visChar.MarkVisible();
					}

					SpecialEffect specialEffect = obj as SpecialEffect;
					if(specialEffect != null)
					{
						// Add to list
						_visibleSpecialEffects[ (int)specialEffect.GetPriority() ].Add(specialEffect);
					}

					// Do we have transparent stuff to draw...
					if(obj.HasTransparentStuff() || _mainView && (obj == targetObject))
					{
						float screenZ = 0;

						screenZ = _camera.GetScreenZ(obj.GetBoundingBoxCentre());

						_visibleObjectsWithTransparentStuff.Add( new ObjectWithTransparentStuff(obj, screenZ) );
					}
				}

				// Gather SpecialEffects
				for(int i = _visibleSpecialEffects.Length - 1; i >= 0; i--)
				{
					foreach(SpecialEffect specialEffect in _visibleSpecialEffects[i])
					{
						specialEffect.Gather(_specialEffectRenderer, _camera);

						if(_specialEffectRenderer.HasReachedLimit())
						{
							break;
						}
					}

					if(_specialEffectRenderer.HasReachedLimit())

					{
						break;
					}
				}

				// Sorted by descending screen depth, the order in which DrawTransparentStuff draws
				// them.
				_visibleObjectsWithTransparentStuff.Sort(TransparentStuffSorter);
			}
		}

		public static bool GetShowImpassable()
        {
            return ShowImpassable;
        }

        public static bool GetShowTowns()
        {
            return ShowTowns;
        }

        public static int GetShowOwnedByCommunityId()
        {
            return ShowOwnedByCommunityId;
        }

        public static void SetShowImpassable(bool on)
        {
            ShowImpassable = on;
            Terrain.InvalidateCachedTilesInRenderers();
            // Unlike the other setters, this one also rebuilds the whole minimap.
            Terrain.Instance.BuildEntireMinimap();
        }

        public static void SetShowTowns( bool on )
        {
            ShowTowns = on;
            Terrain.InvalidateCachedTilesInRenderers();
        }

        public static void SetShowOwnedByCommunityId(int communityId)
        {
            ShowOwnedByCommunityId = communityId;
            Terrain.InvalidateCachedTilesInRenderers();
        }

        /// <summary>
        /// Must run before Draw, which passes DrawParams to every object. CamParams packs near and
        /// 1 / (far − near): near 1, far 101 gives (1, 0.01).
        /// </summary>
        public void ConstructDrawParams(GraphicsDevice graphicsDevice, Camera camera, Camera sun_camera, Texture2D sun_shadow_map, int sun_shadow_map_size)
        {
            Session session = Session.Instance;

            DrawParams.ViewType = _mainView ? ViewType.Main : ViewType.Pip;
            DrawParams.MeshId = 0;
            DrawParams.SetPassId();

            DrawParams.GraphicsDevice = graphicsDevice;
            DrawParams.Cam = camera;
            DrawParams.CamParams = new Vector2(camera.Near, 1.0f / (camera.Far - camera.Near));

            DrawParams.SunCam = sun_camera;
            DrawParams.SunShadowMap = sun_shadow_map;
            DrawParams.SunShadowMapParams = new Vector4((float)sun_shadow_map_size, Sun.ShadowMapVarianceClamp, Sun.ShadowMapLightBleedRescale, session.Sun.ShadowMapMultiplier);

            DrawParams.AmbientCol = session.Sun.LightingSettings.Ambient.ToVector3();
            DrawParams.DiffuseCol = session.Sun.LightingSettings.Diffuse.ToVector3();
            DrawParams.FillCol = session.Sun.LightingSettings.Fill.ToVector3();
            // The fill light lies at right angles to both the sun's forward vector and world up,
            // and the back light points against the camera's forward vector.
            DrawParams.FillLightDir = Vector3.Normalize(Vector3.Cross(sun_camera.Forward, Vector3.Up));
            DrawParams.BackCol = session.Sun.LightingSettings.Back.ToVector3();
            DrawParams.BackLightDir = -camera.Forward;

            DrawParams.SfxRenderer = this._specialEffectRenderer;

            DrawParams.FogOfWarEnabled = this._fogOfWarEnabled;
        }

		/// <summary>
		/// Draws characters and other objects, then grass, then the terrain, then transparent parts
		/// if asked. The terrain is drawn only from slots stamped with the current RenderFrame, so
		/// Gather must have run for this frame first.
		/// </summary>
		public void Draw(GraphicsDevice graphicsDevice, Camera camera, Camera sun_camera, Texture2D sun_shadow_map, int sun_shadow_map_size, bool draw_transparent_stuff)
		{
			Session session = Session.Instance;
			Terrain terrain = Terrain.Instance;
			

			graphicsDevice.BlendState = BlendState.Opaque;
			graphicsDevice.DepthStencilState = DepthStencilState.Default;

			// Draw our characters
			using(new ProfileMarker(_drawCharacters))
			{
				SkinnedModelEffect.SetGlobalParams(ref DrawParams);
				foreach(Character visChar in _visibleCharacters)
				{
					visChar.Draw(ref DrawParams);
				}
			}

			// Draw objects
			using(new ProfileMarker(_drawObjects))
			{
				foreach(TileObject obj in _visibleObjects)
				{
                    // Characters are also in _visibleObjects but were drawn above, so they are
                    // skipped here.
                    if (!(obj is Character))
					    obj.Draw(ref DrawParams);
				}
			}

			// Draw grass
			using(new ProfileMarker(_drawGrass))
			{
				if(GrassRenderer.DebugGrassEnabled)
				{
					_grassRenderer.Draw(graphicsDevice, camera, sun_camera, sun_shadow_map, sun_shadow_map_size, _fogOfWarEnabled);
				}
			}


			// Drawing of the terrain mesh here
			using (new ProfileMarker(_drawTerrain))
			{
                // Terrain uses clockwise culling, and the original CullCounterClockwise state is
                // set back after the terrain block.
                graphicsDevice.RasterizerState = RasterizerState.CullClockwise;

				_terrainEffect.WorldViewProj.SetValue(camera.ViewProj);
				_terrainEffect.ShadowWorldViewProj.SetValue(sun_camera.ViewProj);
				_terrainEffect.LightDirection.SetValue(sun_camera.Forward);
				_terrainEffect.LightAmbientColour.SetValue(session.Sun.LightingSettings.Ambient.ToVector3());
				_terrainEffect.LightDiffuseColour.SetValue(session.Sun.LightingSettings.Diffuse.ToVector3());
				_terrainEffect.ViewDirection.SetValue(camera.Forward);
				if (_terrainEffect.ShadowMap != null) _terrainEffect.ShadowMap.SetValue(sun_shadow_map);
				if (_terrainEffect.ShadowMapParams != null) _terrainEffect.ShadowMapParams.SetValue(DrawParams.SunShadowMapParams);
                // Uses the real fog texture only when fog of war is on for this renderer and the
                // debug switch is on; otherwise uses the all-visible texture.
                if (_terrainEffect.FogOfWar != null) _terrainEffect.FogOfWar.SetValue((_fogOfWarEnabled && FogOfWar.DebugFogOfWarEnabled) ? terrain.FogOfWar.Tex : terrain.FogOfWar.AllVisibleTex);
				// Packs terrain size, half size and the reciprocal of the size into one vector.
				if (_terrainEffect.TerrainSize != null) _terrainEffect.TerrainSize.SetValue(new Vector3((float)terrain.Size, terrain.HalfSize, 1.0f / terrain.Size));
				_terrainEffect.CamPos.SetValue(camera.Pos);
				_terrainEffect.CamParams.SetValue(DrawParams.CamParams);
		
				int currFrame = Session.Instance.RenderFrame;

				// draw buffers we got
				for (int blockIndex = 0; blockIndex < CachedTileBlocks.Length; blockIndex++)
				{
					if (CachedTileBlocks[blockIndex].LastUsedFrame == currFrame)
					{
						graphicsDevice.BlendState = BlendState.Opaque;
						// The depth pass draws the whole block opaque first; the texture passes
						// then add their colour on top with additive blending.
						_terrainEffect.DepthPass.Apply();
						graphicsDevice.SetVertexBuffer(CachedTileBlocks[blockIndex].TileVertices); // draw whole block
						graphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, Terrain.TileSize * Terrain.TileSize * 2);

						// draw with textures, blending added to screen
						graphicsDevice.BlendState = MyStateObjects.AdditiveColState;

						for (int texIndex = 0; texIndex < CachedTileBlocks[blockIndex].TexturesOnBlock.Count; texIndex++)
						{
							TerrainTex tex = CachedTileBlocks[blockIndex].TexturesOnBlock[texIndex];
							if (_terrainEffect.Tex != null) _terrainEffect.Tex.SetValue(_texture[(uint)tex]);
							if (_terrainEffect.Bump != null) _terrainEffect.Bump.SetValue(_bump[(uint)tex]);
							_terrainEffect.TexturePass.Apply();
							graphicsDevice.SetVertexBuffer(CachedTileBlocks[blockIndex].TileVerticesWithTexture[texIndex]);
							// Vertices per texture buffer are a multiple of six, so dividing by 3
							// is exact: 10 tiles give 60 vertices and 20 triangles.
							graphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, CachedTileBlocks[blockIndex].VertexCount[texIndex] / 3);
						}
					}
				}

				_terrainEffect.TexturePass.Apply();
				// Leaves the effect holding the all-visible fog texture after the terrain is
				// drawn.
				if (_terrainEffect.FogOfWar != null) _terrainEffect.FogOfWar.SetValue(terrain.FogOfWar.AllVisibleTex);

                graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
			}

			if (draw_transparent_stuff)
				DrawTransparentStuff(ref DrawParams);

			// Unbinds the last terrain vertex buffer from the device.
			graphicsDevice.SetVertexBuffer(null);
		}

		/// <summary>
		/// Walks the list in its sorted order. For the main view's target the targeting HUD is
		/// drawn just before that object's own transparent parts.
		/// </summary>
		public void DrawTransparentStuff(ref DrawParams drawParams)
		{
			Hud hud = Hud.Instance;
            TileObject targetObject = Hud.Instance.TargetObject;

			using(new ProfileMarker(_drawTransparent))
			{
				for(int i = 0; i < _visibleObjectsWithTransparentStuff.Count; i++)
				{
					TileObject obj = _visibleObjectsWithTransparentStuff[i].Obj;

					if(_mainView && (obj == targetObject))
					{
						hud.DrawTargetingHud(ref drawParams);
					}

					obj.DrawTransparentStuff(ref drawParams);
				}
			}
		}

        /// <summary>
        /// Clears only the gathered lists; the cached tile blocks and their frame stamps are kept.
        /// </summary>
        public void Reset()
        {
            _visibleObjects.Clear();
            _visibleCharacters.Clear();
            _visibleObjectsWithTransparentStuff.Clear();

            for (int i = 0; i < _visibleSpecialEffects.Length; i++)
            {
                _visibleSpecialEffects[i].Clear();
            }
        }

        public void DebugDraw(GraphicsDevice graphicsDevice, Camera camera)
        {
            Character.DebugDraw(graphicsDevice, camera, _visibleCharacters);
        }
    }
}
