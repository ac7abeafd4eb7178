/*
 * Stores a square heightfield and answers every spatial question the game asks of it. It keeps
 * (size+1)² vertices (height, texture, normal), size² tiles (bit flags) and (size/8)² lookup
 * squares (tile objects and an owner community id). World coordinates are centred, so world x
 * equals tile x minus half the size. Editing brushes lock the instance, change vertices, then call
 * OnHeightChanged, which recomputes normals, triangle splits and impassable flags, notifies
 * objects, the quad tree and the minimap, and drops renderer caches. Reflect loads the fixed map
 * and replays destroyed patches; CalcEnclosedAreas flood-fills tile flags; reusable tracer objects
 * answer ray queries.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace ZombieApocalypse
{
	/// <summary>
	/// The constructor publishes each new terrain as the static Instance. A usable terrain comes
	/// from Spawn, or from deserialisation followed by Init.
	/// </summary>
	public class Terrain : GameObject
	{
		/// <summary>
		/// Side length of the minimap texture allocated in LoadContent.
		/// </summary>
		public const int DefaultSize = 1024;
		/// <summary>
		/// Two raised to this power is LookupSquareSize (2³ = 8).
		/// </summary>
		public const int LookupSquareBlockLevel = 3;
		/// <summary>
		/// Tiles per lookup-square side. Tile (x, y) lives in square (x / 8, y / 8), so tile (17,
		/// 3) is in square (2, 0). The lookup array has size / 8 squares per side, so every tile
		/// maps to a square in range only when size is a multiple of 8.
		/// </summary>
		public const int LookupSquareSize = 8;
		// Renderers cache and draw the terrain in square blocks of this many tiles, one lookup square each.
		public const int TileSize = LookupSquareSize;
		/// <summary>
		/// Number of TerrainTex values, read from the enum's Count member.
		/// </summary>
		public const int NumTerrainTexTypes = (int)TerrainTex.Count;
		/// <summary>
		/// Converts between heights and 8-bit image intensity. A red value of 255 becomes height
		/// 30, and 128 becomes about 15.06.
		/// </summary>
		const float TexHeightScale = 30.0f;
		
		/// <summary>
		/// Tiles per side. Vertices run 0..size inclusive and tiles run 0..size-1.
		/// </summary>
		int _size;

		/// <summary>
		/// Offset from grid to world coordinates. With size 1024 this is 512, so vertex 0 sits at
		/// world x = -512. It is computed with integer division, so an odd size of 1025 also gives
		/// 512.
		/// </summary>
		public float _halfSize;
		/// <summary>
		/// Indexed [x, y] with size+1 entries per side. Tile (x, y) has vertices (x, y), (x+1, y),
		/// (x, y+1) and (x+1, y+1) as its corners.
		/// </summary>
		public TerrainVertex[,] _vertices;
		/// <summary>
		/// Indexed [x, y] with size entries per side. Each entry holds a byte of TileFlags.
		/// </summary>
		public TerrainTile[,] _tiles;
		/// <summary>
		/// Coarse spatial buckets of 8×8 tiles. Each holds the tile objects that overlap it and an
		/// owner community id whose bit 31 marks a manual assignment.
		/// </summary>
		public TerrainLookupSquare[,] _lookupSquares;

		public TileContentsManager TileContentsManager;

		QuadTree _quadTree;
		AStar _aStar;
		FogOfWar _fogOfWar;
		/// <summary>
		/// Shared by all instances. LoadContent allocates it, and BuildMinimap writes one colour
		/// per tile at index x + y * size.
		/// </summary>
		static Color[] _minimap = null;
		/// <summary>
		/// GPU copy of _minimap. It is refreshed only by UpdateMinimapTexIfNeeded.
		/// </summary>
		static Texture2D _minimapTex = null;
		/// <summary>
		/// Set by BuildMinimap and cleared once the texture upload happens, so many edits within a
		/// frame cost one upload.
		/// </summary>
		bool _minimapTexDirty;
		/// <summary>
		/// Updated by SetDebris and saved with the terrain in Reflect.
		/// </summary>
		public TimeSpan LastChangedTime;

		/// <summary>
		/// The most recently constructed terrain. Dispose resets it to null.
		/// </summary>
		public static Terrain Instance;

		// enums must be in the same order as the textures
		public static string[] TerrainTexNames = CoreLib.StringUtil.GetEnumNames<TerrainTex>();
		// anything higher than this is considered impassable
		public static float ImpassableHeight = 0.5f;

		// for AutoApplyTexture. The texture index of each texture is mapped to the terrain type
		public TerrainType[] TexToType = new TerrainType[]
		{
			TerrainType.Sand,
			TerrainType.Rock,
			TerrainType.Rock,
			TerrainType.Sand,
			TerrainType.Sand,
			TerrainType.Rock,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Road,
			TerrainType.Debris,
		};

		/// <summary>
		/// Minimap colour for passable tiles, indexed by the numeric TerrainType value from
		/// GetTerrainTypeForTile. The array has four entries, so that value must stay below 4.
		/// </summary>
		public Color[] PassableCol = new Color[]
		{
			new Color(229, 218, 188),
			new Color(191, 130, 107),
			new Color(192, 192, 192),
			new Color(192, 192, 192)
		};

		/// <summary>
		/// Minimap colours for impassable tiles, indexed the same way as PassableCol.
		/// </summary>
		public Color[] ImpassableCol = new Color[]
		{
			new Color(145, 114, 101),
			new Color(101, 76, 68),
			new Color(128, 128, 128),
			new Color(128, 128, 128)
		};

		/// <summary>
		/// List of destroyed patches, to get around the problem of Destroyed Tiles being applied to every tile sharing the same Quad
		/// </summary>
		public List<DestroyedPatch> DestroyedPatches = new List<DestroyedPatch>();

		#region Create
		/// <summary>
		/// Overwrites any previous Instance, so only the newest terrain is reachable statically.
		/// </summary>
		public Terrain()
			: base()
		{
			Terrain.Instance = this;
		}

		/// <summary>
		/// InitSize must run before Init, because Init computes normals, builds the quad tree and
		/// creates helpers over the arrays that InitSize allocates.
		/// </summary>
		static public Terrain Spawn(int size)
		{
			Terrain terrain = new Terrain();
			terrain.InitSize(size);
			terrain.Init();
			return terrain;
		}
		#endregion

		#region Reflection
		/// <summary>
		/// The same method both writes and reads, so the order of fields here is the file format.
		/// Vertex loops run to size inclusive because there is one more vertex than tiles per side.
		/// When reading, InitSize reallocates all arrays to the stored size before anything is
		/// filled in.
		/// </summary>
		public void ReflectFixedTerrain(Reflector reflector)
		{
			reflector.Add(ref _size);

			if (reflector.IsDeserialising)
				InitSize(_size);

			// save the terrain data - only what's changed in the editor
			for (int x = 0; x <= _size; ++x)
			{
				for (int y = 0; y <= _size; ++y)
				{
					reflector.Add(ref _vertices[x, y].Height);
					reflector.Add(ref _vertices[x, y].Tex);
				}
			}

			for (int x = 0; x < _size; ++x)
				for (int y = 0; y < _size; ++y)
					reflector.Add(ref _tiles[x, y].Flags);

			// Runs only when saving. Owner ids without bit 31 are cleared, then recomputed from
			// the objects on the map. Ids with bit 31 set came from
			// SetOwnerCommunityIdForLookupTileManually and survive both steps.
			if (reflector.IsSerialising)
			{
				// reset any owners that are standalone (i.e. didn't come from a community building)
				for (int i = 0; i < _size / LookupSquareSize; ++i)
					for (int j = 0; j < _size / LookupSquareSize; ++j)
						if ((_lookupSquares[i, j].OwnerCommunityId & 0x80000000L) == 0)
							_lookupSquares[i, j].OwnerCommunityId = 0;

				// spread the owner to nearby lookup squares (so that it'll build a quad tree that's as reusable as possible)
				for (int i = 0; i < _size / LookupSquareSize; ++i)
				{
					for (int j = 0; j < _size / LookupSquareSize; ++j)
					{
						// find an owner for this lookup square's objects
						Community owner = null;
						// The owner is the community of the last non-character object in the
						// square that has one. Characters are ignored.
						List<TileObject> objects = _lookupSquares[i, j].Objects;
						if (objects != null)
						{
							foreach (TileObject o in objects)
							{
								if (o.GetGameObjectType() != GameObjectType.Character)
								{
									Community community = o.GetCommunity();
									if (community != null)
										owner = community;
								}
							}
						}

						// if theres a valid owner, mark all nearby lookup squares with that owner
						if (owner != null)
						{
							// The owner is copied into the 3×3 block of squares around this one,
							// clipped at the map edge. For example, an owner found in square (4,
							// 4) marks squares (3..5, 3..5). Squares are visited in order, so a
							// later square's owner overwrites an earlier neighbour's non-manual
							// id.
							for (int i2 = Math.Max(0, i - 1); i2 <= i + 1 && i2 < _size / LookupSquareSize; ++i2)
							{
								for (int j2 = Math.Max(0, j - 1); j2 <= j + 1 && j2 < _size / LookupSquareSize; ++j2)
								{
									if ((_lookupSquares[i2, j2].OwnerCommunityId & 0x80000000L) == 0)
										_lookupSquares[i2, j2].OwnerCommunityId = owner.Id;
								}
							}
						}
					}
				}
			}

			// Written after the spreading pass, so a saved file holds the spread ids. On load this
			// reads them back directly.
			for (int i = 0; i < _size / LookupSquareSize; ++i)
				for (int j = 0; j < _size / LookupSquareSize; ++j)
					reflector.Add(ref _lookupSquares[i, j].OwnerCommunityId);

			// On load a fresh quad tree is needed before it can read its own data. On save the
			// existing tree writes itself.
			if (reflector.IsDeserialising)
				_quadTree = new QuadTree(this);
			_quadTree.Reflect(reflector);
		}

		/// <summary>
		/// Saves and loads the changeable terrain state. Fog of war is only included once the
		/// session has run at least one frame.
		/// </summary>
		override public void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);

			// For readers at version 202 or later, vertex, tile and ownership data always come
			// from the FixedTerrain.map content file. The save stream then carries only destroyed
			// patches, fog and the change time. Older data holds the fixed terrain inline, which
			// is read through a cast to CustomBinaryReader.
			if (reflector.Version >= 202)
			{
				// in a new game, load the fixed terrain file
				if (reflector.IsDeserialising)
				{
					// load the whole terrain - never save this out
					using (Stream stream = TitleContainer.OpenStream("FixedTerrain.map"))
					{
						// previously, loading the wbd version of FixedTerrain.map went horribly wrong because
						// the containing wbd was getting loaded into the main CustomBinaryReader, so 
						// ReflectInitialValues was getting called from both Reflect_v20 and again from ReflectFixedTerrain
						// So now FixedTerrain v20 is specifically loaded into its own reader
						using (CustomBinaryReader fixedReader = new CustomBinaryReader(stream))
						{
							// The map file gets its own reader, made current for the game only
							// while the fixed terrain is read and cleared straight afterwards. Its
							// version is read first, because ReflectFixedTerrain branches on
							// IsDeserialising and nested reflects may check Version.
							GameImpl.Instance.SetCurrentReader2(fixedReader);
							fixedReader.Read(out fixedReader.Version);
							ReflectFixedTerrain(fixedReader);
							GameImpl.Instance.SetCurrentReader2(null);
						}
						stream.Close();
					}
				}

				// The patch list is saved and restored with the game, on top of the fixed terrain
				// loaded above.
				reflector.Add<DestroyedPatch>(ref DestroyedPatches);

				if (reflector.IsDeserialising)
				{
					// Each loaded patch is re-applied without invalidating renderer caches.
					// OnDestroyedPatchAdded seeds its random generator from the patch's min tile,
					// so the replay gives the same debris layout that was first drawn.
					for (int scarIndex = 0; scarIndex < DestroyedPatches.Count; ++scarIndex)
						OnDestroyedPatchAdded(DestroyedPatches[scarIndex].MinTile, DestroyedPatches[scarIndex].MaxTile, false);
				}
			}
			else
			{
				ReflectFixedTerrain(reflector as CustomBinaryReader);
			}

			if (Session.Instance.Frame > 0)
				reflector.Add<FogOfWar>(_fogOfWar);

			reflector.Add(ref LastChangedTime);
		}
		#endregion

		#region Terrain Init
		/// <summary>
		/// Allocates empty tile, lookup-square and vertex arrays and replaces the
		/// TileContentsManager and FogOfWar. Anything held in the old arrays is discarded. Example:
		/// size 1024 gives 1024² tiles, 128² lookup squares and 1025² vertices.
		/// </summary>
		public void InitSize(int size)
		{
			_size = size;
			_tiles = new TerrainTile[size, size];
			_lookupSquares = new TerrainLookupSquare[size / LookupSquareSize, size / LookupSquareSize];

			int sizeInVerts = size + 1;
			// Integer division happens before conversion to float, so the offset is always a whole
			// number. GetTerrainTexAtPos relies on this when it takes world fractions.
			_halfSize = size / 2;
			_vertices = new TerrainVertex[sizeInVerts, sizeInVerts];

			TileContentsManager = new TileContentsManager();

			_fogOfWar = new FogOfWar(this);
		}

		/// <summary>
		/// The order matters: normals first, then the quad tree, pathfinding, fog and minimap, and
		/// the tracers last. Every RayCast, IsPassable and TraceCollisions call needs Init to have
		/// run, because that is the only place the tracers are created.
		/// </summary>
		override public void Init()
		{
			base.Init();

			// The tile range 0..size-1 makes CalcNormals cover every vertex 0..size.
			using (new StopWatchMarker("CalcNormals"))
				CalcNormals(new TerrainCoord(0, 0), new TerrainCoord(_size - 1, _size - 1));

			// A tree read by ReflectFixedTerrain is kept. The editor always rebuilds, so edits
			// since the data was written are reflected.
			if (_quadTree == null || Session.Instance.Editor)
			{
				_quadTree = new QuadTree(this);
				_quadTree.BuildAll();
			}

			using (new StopWatchMarker("Init A-star"))
				_aStar = new AStar(this);

			using (new StopWatchMarker("Init Fog of War"))
				_fogOfWar.Init();

			using (new StopWatchMarker("Init Minimap"))
				Hud.Instance.InitMiniMap();

			// Each thread gets its own raycast tracer, because a tracer keeps its settings and
			// result as fields between configuring and reading. The main thread, the A* thread and
			// the visible-tiles thread therefore never share one.
			_raycastTracer = new TerrainRayCastTracer(this, false);
			_raycastTracerForAStarThread = new TerrainRayCastTracer(this, true);
			_raycastTracerForVisibleTilesThread = new TerrainRayCastTracer(this, true);
			_maxHeightTracer = new TerrainMaxHeightTracer(this);
			_isPassableTracer = new TerrainIsPassableTracer(this);
			_collisionTracer = new TerrainCollisionTracer(this);
		}
		#endregion

		#region Dispose / commit suicide
		/// <summary>
		/// Releases pathfinding and fog resources and clears the static Instance. The static
		/// minimap stays until UnloadContent.
		/// </summary>
		public void Dispose()
		{
			if (_aStar != null)
				_aStar.Dispose();

			if (_fogOfWar != null)
				_fogOfWar.Dispose();

			Terrain.Instance = null;
		}
		#endregion

		#region Content
		/// <summary>
		/// Allocates the shared minimap buffer and its DefaultSize-square texture once per content
		/// load, independent of any terrain instance.
		/// </summary>
		static public void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
		{
			FogOfWar.LoadContent(graphicsDevice, content);

			_minimap = new Color[1024 * 1024];
			_minimapTex = new Texture2D(graphicsDevice, DefaultSize, DefaultSize);
		}

		/// <summary>
		/// The minimap buffer itself is left allocated; only the texture is disposed.
		/// </summary>
		static public void UnloadContent()
		{
			if (_minimapTex != null)
				_minimapTex.Dispose();

			FogOfWar.UnloadContent();
		}
		#endregion

		#region Properties
		override public GameObjectType GetGameObjectType()
		{
			return GameObjectType.Terrain;
		}

		public int Size
		{
			get { return _size; }
		}

		public float HalfSize
		{
			get { return _halfSize; }
		}

		public QuadTree QuadTree
		{
			get { return _quadTree; }
		}

		public AStar AStar
		{
			get { return _aStar; }
		}

		public FogOfWar FogOfWar
		{
			get { return _fogOfWar; }
		}

		public Texture2D MiniMapTex
		{
			get { return _minimapTex; }
		}
		#endregion

		#region Simple Utility Functions

#region Bounds Checking
		//! Check whether the given vertex is out of bounds.
		public bool IsVertexOutsideBounds(int x, int y)
		{
			// Vertex indices are valid from 0 to size inclusive, one more than tiles.
			return x < 0 || x > _size ||
				y < 0 || y > _size;
		}

		//! Check whether the given tile is out of bounds.
		public bool IsTileOutsideBounds(int x, int y)
		{
			// Tile indices are valid from 0 to size-1.
			return x < 0 || x >= _size ||
				y < 0 || y >= _size;
		}

		public bool IsLookupSquareOutsideBounds(int x, int y)
		{
			// Lookup-square indices are valid from 0 to size/8 - 1.
			return x < 0 || x >= _size / LookupSquareSize ||
				y < 0 || y >= _size / LookupSquareSize;
		}
#endregion

#region Vertices
		//! Get the position for the given vertex.
		public Vector3 GetVertexPos(int x, int y)
		{
			// Example with size 1024: vertex (0, 0) at height 2 is at world (-512, 2, -512).
			return new Vector3(x - _halfSize, _vertices[x, y].Height, y - _halfSize);
		}

		public void GetVertexPos(int x, int y, out Vector3 result)
		{
			result = new Vector3(x - _halfSize, _vertices[x, y].Height, y - _halfSize);
		}

		//! Returns the normal for the given vertex.
		public Vector3 GetVertexNormal(int x, int y)
		{
			return _vertices[x, y].Normal;
		}

		public void GetVertexNormal(int x, int y, out Vector3 result)
		{
			result = _vertices[x, y].Normal;
		}

		//! Calculates the normal for the given vertex.
		public Vector3 CalcVertexNormal(int x, int y)
		{
			// clamp x to the nearest boundary
			float hL = x > 0 ? _vertices[x - 1, y].Height : _vertices[x, y].Height;
			float hR = x < _size ? _vertices[x + 1, y].Height : _vertices[x, y].Height;

			// clamp y to the nearest boundary
			float hD = y > 0 ? _vertices[x, y - 1].Height : _vertices[x, y].Height;
			float hU = y < _size ? _vertices[x, y + 1].Height : _vertices[x, y].Height;

			Vector3 n = new Vector3(hL - hR, 2.0f, hD - hU);
			n.Normalize();
			return n;
		}

		//! Return the texture value for the given vertex.
		public TerrainTex GetVertexTexture(int x, int y)
		{
			return _vertices[x, y].Tex;
		}
#endregion

		#region Tiles
		//! Returns whether or not the given tile is flipped in the 'v' direction.
		public bool IsTriFlipped(int x, int y)
		{
			// OnHeightChanged sets this flag. When it is set, the tile is split along the (x,
			// y+1)–(x+1, y) diagonal instead of (x, y)–(x+1, y+1), and GetPlaneAtPos and
			// RayCastAgainstTile follow the same split.
			return (_tiles[x, y].Flags & (int)TileFlags.TriFlipped) != 0;
		}

		//! Returns whether or not the given tile is impassable.
		public bool IsImpassable(int x, int y, int options = 0, Character requester = null, TileObject ignore = null)
		{
			// Convenience overload with no origin tile.
			return IsImpassable(x, y, options, requester, ignore, CompressedTerrainCoord.Invalid);
		}

		public bool IsImpassable(int x, int y, int options, Character requester, TileObject ignore, CompressedTerrainCoord from)
		{
			// Tiles off the map always count as blocked.
			if (IsTileOutsideBounds(x, y))
				return true;

			// Only the tile's own lookup square is searched. This is enough because
			// AddMultiTileObject registers an object in every square it overlaps.
			List<TileObject> objects = _lookupSquares[x / LookupSquareSize, y / LookupSquareSize].Objects;
			if (objects != null)
			{
				TerrainCoord tile = new TerrainCoord(x, y);
				foreach (TileObject o in objects)
				{
					// The requester and the ignored object never block. Every other object must
					// cover the tile and then decide for itself, given the requester, options,
					// tile and origin.
					if (o != requester && o != ignore && tile.IsWithinBounds(o.GetMinTile(), o.GetMaxTile()) && o.IsImpassable(requester, options, tile, from))
						return true;
				}
			}

			// If no object blocks, the terrain's own Impassable flag decides.
			return (_tiles[x, y].Flags & (int)TileFlags.Impassable) != 0;
		}

		/// <summary>
		/// Reads only the terrain flag: no bounds check and no objects. Callers must pass an
		/// in-range tile.
		/// </summary>
		public bool IsImpassableRaw(int x, int y)
		{
			return (_tiles[x, y].Flags & (int)TileFlags.Impassable) != 0;
		}

		/// <summary>
		/// Returns the first fence anchored exactly on the tile, or null. Fences that only overlap
		/// the tile are not matched.
		/// </summary>
		public BaseFence GetFence(int x, int y)
		{
			List<TileObject> objects = _lookupSquares[x / LookupSquareSize, y / LookupSquareSize].Objects;
			if (objects != null)
			{
				TerrainCoord tile = new TerrainCoord(x, y);
				foreach (TileObject o in objects)
				{
					BaseFence fence = o as BaseFence;
					if (fence != null && fence.Tile == tile)
						return fence;
				}
			}

			return null;
		}

		/// <summary>
		/// Objects whose type equals fenceType are cast to BaseFence, and the one anchored on the
		/// tile is returned.
		/// </summary>
		public BaseFence GetFence(int x, int y, GameObjectType fenceType)
		{
			List<TileObject> objects = _lookupSquares[x / LookupSquareSize, y / LookupSquareSize].Objects;
			if (objects != null)
			{
				TerrainCoord tile = new TerrainCoord(x, y);
				foreach (TileObject o in objects)
				{
					if (o.GetGameObjectType() == fenceType)
					{
						BaseFence fence = o as BaseFence;
						if (fence.Tile == tile)
							return fence;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Reports whether a finished fence or gate of the given type and level occupies the tile.
		/// Objects under construction are skipped. The first fence of that type anchored on the
		/// tile settles the answer by exact float comparison of levels. A gate counts when it
		/// covers the tile and its orientation matches the requested direction.
		/// </summary>
		public bool IsFence(int x, int y, float level, GameObjectType fenceType, bool vert)
		{
			if (IsTileOutsideBounds(x, y))
				return false;

			List<TileObject> objects = _lookupSquares[x / LookupSquareSize, y / LookupSquareSize].Objects;
			if (objects != null)
			{
				TerrainCoord tile = new TerrainCoord(x, y);
				foreach (TileObject o in objects)
				{
					if (o.GetUnderConstructionInfo() == null)
					{
						if (o.GetGameObjectType() == fenceType)
						{
							BaseFence fence = o as BaseFence;
							if (fence.Tile != tile)
								continue;

							return fence.CalcLevel() == level;
						}
						else
						{
							Gate gate = o as Gate;
							if (gate != null && gate.GetFenceType() == fenceType && tile.IsWithinBounds(gate.GetMinTile(), gate.GetMaxTile()) && BaseFence.CalcLevel(gate.Tile) == level)
							{
								// For vertical runs, Deg0 and Deg180 gates match. Otherwise Deg90
								// and Deg270 match.
								if (vert)
									return gate.Orientation == Prop.OrientationType.Deg0 || gate.Orientation == Prop.OrientationType.Deg180;
								else
									return gate.Orientation == Prop.OrientationType.Deg90 || gate.Orientation == Prop.OrientationType.Deg270;
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Each fence of the type anchored on the tile rebuilds its model and angle, typically
		/// after a neighbour changed.
		/// </summary>
		public void RecalcFence(int x, int y, GameObjectType fenceType)
		{
			List<TileObject> objects = _lookupSquares[x / LookupSquareSize, y / LookupSquareSize].Objects;
			if (objects != null)
			{
				TerrainCoord tile = new TerrainCoord(x, y);
				foreach (TileObject o in objects)
				{
					if (o.GetGameObjectType() == fenceType)
					{
						BaseFence fence = o as BaseFence;
						if (fence.Tile == tile)
							fence.UpdateModelAndAngle();
					}
				}
			}
		}

		/// <summary>
		/// Returns the first Prop in the lookup square whose tile rectangle covers the tile, or
		/// null.
		/// </summary>
		public Prop GetProp(int x, int y)
		{
			TerrainCoord tile = new TerrainCoord(x, y);
			List<TileObject> objects = _lookupSquares[x / LookupSquareSize, y / LookupSquareSize].Objects;
			if (objects != null)
			{
				foreach (TileObject o in objects)
				{
					Prop prop = o as Prop;
					if (prop != null && tile.IsWithinBounds(prop.GetMinTile(), prop.GetMaxTile()))
						return prop;
				}
			}

			return null;
		}

		/// <summary>
		/// Same search as GetProp, for buildings.
		/// </summary>
		public Building GetBuilding(int x, int y)
		{
			TerrainCoord tile = new TerrainCoord(x, y);
			List<TileObject> objects = _lookupSquares[x / LookupSquareSize, y / LookupSquareSize].Objects;
			if (objects != null)
			{
				foreach (TileObject o in objects)
				{
					Building building = o as Building;
					if (building != null && tile.IsWithinBounds(building.GetMinTile(), building.GetMaxTile()))
						return building;
				}
			}

			return null;
		}

		/// <summary>
		/// Unlike GetProp, this matches only a Maize whose anchor tile is exactly the given one.
		/// </summary>
		public Maize GetPlant(int x, int y)
		{
			TerrainCoord tile = new TerrainCoord(x, y);
			List<TileObject> objects = _lookupSquares[x / LookupSquareSize, y / LookupSquareSize].Objects;
			if (objects != null)
			{
				foreach (TileObject o in objects)
				{
					Maize plant = o as Maize;
					if (plant != null && plant.Tile == tile)
						return plant;
				}
			}

			return null;
		}

		/// <summary>
		/// Appends to the caller's list without clearing it, so results from several tiles can be
		/// gathered into one list.
		/// </summary>
		public void GetTriggerZonesOnTile(TerrainCoord tile, List<TriggerZone> triggerZones)
		{
			List<TileObject> objects = _lookupSquares[tile.X / LookupSquareSize, tile.Y / LookupSquareSize].Objects;
			if (objects != null)
			{
				for (int i = 0; i < objects.Count; ++i)
				{
					TriggerZone triggerZone = objects[i] as TriggerZone;
					if (triggerZone != null && tile.IsWithinBounds(triggerZone.GetMinTile(), triggerZone.GetMaxTile()))
						triggerZones.Add(triggerZone);
				}
			}
		}

		/// <summary>
		/// Reads vertex x+1 and y+1, so x and y must be valid tile indices.
		/// </summary>
		public float GetTileMaxHeight(int x, int y)
		{
			return MathUtil.Max(_vertices[x, y].Height, _vertices[x + 1, y].Height, _vertices[x, y + 1].Height, _vertices[x + 1, y + 1].Height);
		}

		public float GetTileMinHeight(int x, int y)
		{
			return MathUtil.Min(_vertices[x, y].Height, _vertices[x + 1, y].Height, _vertices[x, y + 1].Height, _vertices[x + 1, y + 1].Height);
		}

		/// <summary>
		/// The maximum is padded by a fixed 6 units; the objects on the tile are not inspected.
		/// </summary>
		public void GetTileMinMaxHeightIncludingObjects(int x, int y, out float min_height, out float max_height)
		{
			min_height = GetTileMinHeight(x, y);
			max_height = GetTileMaxHeight(x, y);
			const float tallestObjectInTheGame = 6;
			max_height += tallestObjectInTheGame;
		}

		//! Get the tile corresponding to the given position.
		public TerrainCoord GetTileCoordForPos(Vector3 pos)
		{
			// The cast truncates toward zero. With halfSize 512, world x = -512.3 gives -0.3,
			// which becomes tile 0 rather than -1, so points just outside the low edge map onto
			// the edge tile.
			return new TerrainCoord(
				(int)(_halfSize + pos.X),
				(int)(_halfSize + pos.Z));
		}

		//! Get the tile corresponding to the given position.
		public TerrainCoord GetTileCoordForPosXZ(Vector2 pos)
		{
			return new TerrainCoord(
				(int)(_halfSize + pos.X),
				(int)(_halfSize + pos.Y));
		}

		//! Get the vertex coordinate corresponding to the given position.
		public TerrainCoord GetVertexCoordForPos(Vector3 pos)
		{
			// Adding 0.5 before truncating rounds to the nearest vertex for non-negative grid
			// values. Example: grid x 10.6 gives 11.1, which becomes vertex 11.
			return new TerrainCoord(
				(int)(_halfSize + pos.X + 0.5f),
				(int)(_halfSize + pos.Z + 0.5f));
		}

		//! Get the rect that the given tile occupies. 
		public void GetTileRectXZ(int x, int y, out Vector2 minXZ, out Vector2 maxXZ)
		{
			// A tile spans one world unit each way from its min corner.
			minXZ = new Vector2(x - _halfSize, y - _halfSize);
			maxXZ = new Vector2(x + 1 - _halfSize, y + 1 - _halfSize);
		}

		//! Get the bounding box that the given tile occupies. 
		public BoundingBox GetTileBoundingBox(int x, int y)
		{
			// The vertical extent is taken from the tile's lowest and highest corners.
			float min_height = GetTileMinHeight(x, y);
			float max_height = GetTileMaxHeight(x, y);
			Vector3 minXYZ = new Vector3(x - _halfSize, min_height, y - _halfSize);
			Vector3 maxXYZ = new Vector3(x + 1 - _halfSize, max_height, y + 1 - _halfSize);
			return new BoundingBox(minXYZ, maxXYZ);
		}

		//! Get the type of the terrain at a position
		public TerrainTex GetTerrainTexAtPos(float x, float z)
		{
			// get the tile coordinate
			TerrainCoord tile = new TerrainCoord((int)(_halfSize + x), (int)(_halfSize + z));

			// calculate the relative vertex position
			float bilateralX = x - (float)Math.Floor(x);
			float bilateralZ = z - (float)Math.Floor(z);
			if (bilateralX > 0.5)
				tile.X += 1;
			if (bilateralZ > 0.5)
				tile.Y += 1;

			return _vertices[tile.X, tile.Y].Tex;
		}

		public TerrainType GetTerrainTypeAtPos(float x, float z)
		{
			// Maps the nearest vertex's texture through TexToType, so the texture value must be a
			// valid index into that table.
			TerrainTex tex = GetTerrainTexAtPos(x, z);
			return TexToType[(int)tex];
		}

		//! Get the plane for the given terrain position.
		public Plane GetPlaneAtPos(float x, float z)
		{
			// get the tile coordinate
			TerrainCoord tile = new TerrainCoord(
				(int)(_halfSize + x),
				(int)(_halfSize + z));

			// Off the map the surface is treated as the flat plane y = 0.
			if (IsTileOutsideBounds(tile.X, tile.Y))
				return new Plane(Vector3.UnitY, 0);

			Vector3 p0 = GetVertexPos(tile.X, tile.Y);
			Vector3 p1 = GetVertexPos(tile.X, tile.Y + 1);
			Vector3 p2 = GetVertexPos(tile.X + 1, tile.Y + 1);
			Vector3 p3 = GetVertexPos(tile.X + 1, tile.Y);

			// dx and dz are offsets within the tile, each in [0, 1).
			float dx = x - p0.X;
			float dz = z - p0.Z;
			if (!IsTriFlipped(tile.X, tile.Y))
			{
				// Unflipped tiles split along p0–p2, where dz equals dx. Example: dx = 0.2 and dz
				// = 0.6 falls in triangle p0, p1, p2.
				if (dz > dx)
					return new Plane(p0, p1, p2);
				else
					return new Plane(p2, p3, p0);
			}
			else
			{
				// Flipped tiles split along p1–p3, where dz equals 1 - dx.
				if (dz < 1.0f - dx)
					return new Plane(p0, p1, p3);
				else
					return new Plane(p2, p3, p1);
			}
		}

		//! Returns the terrain height at the given position.
		public float GetTileHeightAtPos(float x, float z)
		{
			Plane plane = GetPlaneAtPos(x, z);
			// Solves the plane equation n·p + D = 0 for y. Example: the plane y = 2 has normal (0,
			// 1, 0) and D = -2, so the result is (2 - 0 - 0) / 1 = 2.
			return (-plane.D - plane.Normal.X * x - plane.Normal.Z * z) / plane.Normal.Y;
		}

		//! Clamps the position specified to the terrain surface.
		public Vector3 ClampPosToSurface(Vector3 pos)
		{
			pos.Y = GetTileHeightAtPos(pos.X, pos.Z);
			return pos;
		}

		public Vector3 GetTileCentrePos(TerrainCoord tile)
		{
			// The centre is half a unit in from the tile's min corner, and its height comes from
			// the triangle under that point.
			float x = tile.X - _halfSize + 0.5f;
			float z = tile.Y - _halfSize + 0.5f;
			float y = GetTileHeightAtPos(x, z);
			return new Vector3(x, y, z);
		}

		public Vector2 GetTileCentreXZ(TerrainCoord tile)
		{
			float x = tile.X - _halfSize + 0.5f;
			float z = tile.Y - _halfSize + 0.5f;
			return new Vector2(x, z);
		}

		//! Adjust the height of the terrain.
		public void AdjustHeight(TerrainCoord tile, float radius, float amount)
		{
			// Adds amount to every vertex within radius of the tile centre (x + 0.5, y + 0.5).
			// Example: radius 1 raises only the tile's four corners, each about 0.707 away; vertex
			// (x-1, y) is about 1.58 away and stays put. The unclamped rectangle goes to
			// OnHeightChanged, which clamps it.
			lock (this)
			{
				int rad = (int)Math.Ceiling(radius);
				TerrainCoord tl = new TerrainCoord(tile.X - rad, tile.Y - rad);
				TerrainCoord br = new TerrainCoord(tile.X + rad + 1, tile.Y + rad + 1);

				for (int i = tl.X; i <= br.X; ++i)
				{
					for (int j = tl.Y; j <= br.Y; ++j)
					{
						if (!IsVertexOutsideBounds(i, j))
						{
							Vector2 diff = new Vector2(i - (tile.X + 0.5f), j - (tile.Y + 0.5f));
							float diffLength = diff.Length();
							if (diffLength <= radius)
							{
								_vertices[i, j].Height += amount;
							}
						}
					}
				}

				OnHeightChanged(tl, br);
			}
		}

		//! Sets the texture for the given vertex.
		public void SetTextureForVertex(TerrainCoord vert, TerrainTex tex, bool build_minimap)
		{
			if (IsVertexOutsideBounds(vert.X, vert.Y))
				return;

			lock (this)
			{
				_vertices[vert.X, vert.Y].Tex = tex;
				AutoGrass(vert - new TerrainCoord(1, 1), vert);
			}

			if (build_minimap)
				BuildMinimap(vert - new TerrainCoord(1, 1), vert);
		}

		//! Sets the texture for the given rectangular area.
		public void SetTexture(TerrainCoord tile, TerrainTex tex)
		{
			if (IsTileOutsideBounds(tile.X, tile.Y))
				return;

			lock (this)
			{
				_vertices[tile.X, tile.Y].Tex = tex;
				_vertices[tile.X + 1, tile.Y].Tex = tex;
				_vertices[tile.X, tile.Y + 1].Tex = tex;
				_vertices[tile.X + 1, tile.Y + 1].Tex = tex;
				AutoGrass(tile - new TerrainCoord(1, 1), tile + new TerrainCoord(1, 1));
			}

			BuildMinimap(tile - new TerrainCoord(1, 1), tile + new TerrainCoord(1, 1));
		}

		/// <summary>
		/// The patch is recorded so Reflect can save it and replay it on load, then applied now.
		/// </summary>
		public void AddDestroyedPatch(TerrainCoord minTile, TerrainCoord maxTile, bool invalidateCache)
		{
			DestroyedPatch scar;
			scar.MinTile = minTile;
			scar.MaxTile = maxTile;
			DestroyedPatches.Add(scar);

			OnDestroyedPatchAdded(minTile, maxTile, invalidateCache);
		}

		void OnDestroyedPatchAdded(TerrainCoord minTile, TerrainCoord maxTile, bool invalidateCache)
		{
			// set each tile in the given rect to debris
			Random rand = new Random(minTile.X | (minTile.Y << 16));
			// The vertex range runs to maxTile + 1 so every corner of every tile in the rectangle
			// is included. Each vertex becomes Debris unless rand.Next(8) returns 0, which is
			// about 7 vertices in 8.
			for (int x = minTile.X; x <= maxTile.X + 1; ++x)
			{
				for (int y = minTile.Y; y <= maxTile.Y + 1; ++y)
				{
					if (!IsVertexOutsideBounds(x, y))
					{
						int specialDebrisProb = 8;
						if (rand.Next(specialDebrisProb) != 0)
							_vertices[x, y].Tex = TerrainTex.Debris;
					}
				}
			}

			// kill any grass in the destroyed area and also around the edges (so the debris texture blends into grass)
			for (int x = minTile.X - 1; x <= maxTile.X + 1; ++x)
			{
				for (int y = minTile.Y - 1; y <= maxTile.Y + 1; ++y)
				{
					if (!IsTileOutsideBounds(x, y))
					{
						// I don't want to run ClearGrass on every tile of the destroyed patch, because the corner tiles won't get auto grass
						_tiles[x, y].SetFlag(TileFlags.Grass, false);

						// False during load replay, when renderer caches are rebuilt anyway.
						if (invalidateCache)
							InvalidateCachedTilesInRenderersContaining(new TerrainCoord(x, y));
					}
				}
			}
		}

		/// <summary>
		/// The patch is added under the terrain lock, while the minimap rebuild (one tile wider)
		/// runs outside it.
		/// </summary>
		public void SetDebris(TerrainCoord minTile, TerrainCoord maxTile)
		{
			lock (this)
			{
				AddDestroyedPatch(minTile, maxTile, true);
			}

			BuildMinimap(minTile - new TerrainCoord(1, 1), maxTile + new TerrainCoord(1, 1));

			LastChangedTime = Session.Instance.Time;
		}

		public bool IsGrass(int x, int y)
		{
			return (_tiles[x, y].Flags & (int)TileFlags.Grass) != 0;
		}

		/// <summary>
		/// Only the flag write is locked. The renderer caches for the tile are invalidated
		/// afterwards.
		/// </summary>
		public void SetGrass(TerrainCoord tile, bool on)
		{
			if (IsTileOutsideBounds(tile.X, tile.Y))
				return;

			lock (this)
			{
				_tiles[tile.X, tile.Y].SetFlag(TileFlags.Grass, on);
			}

			InvalidateCachedTilesInRenderersContaining(tile);
		}

		/// <summary>
		/// Clamps to the map and clears grass flags without locking or touching renderer caches.
		/// The caller is responsible for both.
		/// </summary>
		public void ClearGrass_Unsafe(TerrainCoord tl, TerrainCoord br)
		{
			tl.X = Math.Max(tl.X, 0);
			tl.Y = Math.Max(tl.Y, 0);
			br.X = Math.Min(br.X, _size - 1);
			br.Y = Math.Min(br.Y, _size - 1);

			for (int i = tl.X; i <= br.X; ++i)
				for (int j = tl.Y; j <= br.Y; ++j)
					_tiles[i, j].SetFlag(TileFlags.Grass, false);
		}

		/// <summary>
		/// SetGrass takes the same lock again. C# locks are re-entrant for the owning thread, so
		/// the nested lock does not block.
		/// </summary>
		public void ClearGrass(TerrainCoord tl, TerrainCoord br)
		{
			lock (this)
			{
				tl.X = Math.Max(tl.X, 0);
				tl.Y = Math.Max(tl.Y, 0);
				br.X = Math.Min(br.X, _size - 1);
				br.Y = Math.Min(br.Y, _size - 1);

				for (int i = tl.X; i <= br.X; ++i)
				{
					for (int j = tl.Y; j <= br.Y; ++j)
					{
						SetGrass(new TerrainCoord(i, j), false);
					}
				}
			}
		}

		/// <summary>
		/// Non-sand textures return -10, so a single non-sand corner drives a tile's sum below
		/// zero. Example: three Sand3 corners (2.25) plus one rock corner (-10) give -7.75, which
		/// GetProbabilityOfGrassForTile clamps to 0.
		/// </summary>
		float GetProbabilityOfGrass(TerrainTex tex)
		{
			switch (tex)
			{
				case TerrainTex.Sand1:
					return 0.5f;
				case TerrainTex.Sand2:
					return 0.25f;
				case TerrainTex.Sand3:
					return 0.75f;

				default:
					return -10;
			}
		}

		/// <summary>
		/// Returns 0 when a Prop, BaseFence or SingleTileProp covers the tile. Otherwise returns
		/// the average of the four corner values: four Sand1 corners give 4 × 0.5 × 0.25 = 0.5.
		/// </summary>
		float GetProbabilityOfGrassForTile(int x, int y)
		{
			TerrainCoord tile = new TerrainCoord(x, y);
			List<TileObject> objects = _lookupSquares[x / LookupSquareSize, y / LookupSquareSize].Objects;
			if (objects != null)
			{
				foreach (TileObject o in objects)
				{
					if (tile.IsWithinBounds(o.GetMinTile(), o.GetMaxTile()))
					{
						if (o is Prop)
							return 0;
						else if (o is BaseFence)
							return 0;
						else if (o is SingleTileProp)
							return 0;
					}
				}
			}

			float probabilityOfGrass = GetProbabilityOfGrass(_vertices[x, y].Tex);
			probabilityOfGrass += GetProbabilityOfGrass(_vertices[x + 1, y].Tex);
			probabilityOfGrass += GetProbabilityOfGrass(_vertices[x, y + 1].Tex);
			probabilityOfGrass += GetProbabilityOfGrass(_vertices[x + 1, y + 1].Tex);
			return Math.Max(probabilityOfGrass, 0) * 0.25f;
		}

		/// <summary>
		/// Clamps the rectangle to the map and rerolls grass on each tile under the lock.
		/// </summary>
		public void AutoGrass(TerrainCoord tl, TerrainCoord br)
		{
			lock (this)
			{
				tl.X = Math.Max(tl.X, 0);
				tl.Y = Math.Max(tl.Y, 0);
				br.X = Math.Min(br.X, _size - 1);
				br.Y = Math.Min(br.Y, _size - 1);

				for (int i = tl.X; i <= br.X; ++i)
					for (int j = tl.Y; j <= br.Y; ++j)
						AutoGrass(i, j);
			}
		}

		/// <summary>
		/// Grass is switched on when a uniform random draw falls below the tile's probability, so a
		/// probability of 0 always clears it. Renderer caches are invalidated outside the lock.
		/// </summary>
		public void AutoGrass(int x, int y)
		{
			if (IsTileOutsideBounds(x, y))
				return;

			float probabilityOfGrass;
			lock (this)
			{
				probabilityOfGrass = GetProbabilityOfGrassForTile(x, y);
				_tiles[x, y].SetFlag(TileFlags.Grass, MathUtil.RandomFloat() < probabilityOfGrass);
			}

			InvalidateCachedTilesInRenderersContaining(new TerrainCoord(x, y));
		}

		/// <summary>
		/// Clamps both corners into 0..size-1 but does not reorder them, so an inverted rectangle
		/// stays empty.
		/// </summary>
		public void ClampMinMaxTileWithinBounds(ref TerrainCoord minTile, ref TerrainCoord maxTile)
		{
			minTile.X = Math.Max(minTile.X, 0);
			minTile.Y = Math.Max(minTile.Y, 0);
			maxTile.X = Math.Min(maxTile.X, _size - 1);
			maxTile.Y = Math.Min(maxTile.Y, _size - 1);
		}

		public void AddSingleTileObject(int x, int y, TileObject obj)
		{
			// A single-tile object goes into just the lookup square holding its tile.
			_lookupSquares[x / LookupSquareSize, y / LookupSquareSize].AddObject(obj);

			// Objects that can enclose an area mark their tile and bump the change frame, which
			// makes the next CalcEnclosedAreas recompute.
			if (obj.CanEncloseAnArea())
			{
				_tiles[x, y].Flags |= (byte)TileFlags.HasEncloseAreaObject;
				LastEnclosedAreasChangedFrame = Session.Instance.Frame;
			}
		}

		public void AddMultiTileObject(TerrainCoord minTile, TerrainCoord maxTile, TileObject obj)
		{
			ClampMinMaxTileWithinBounds(ref minTile, ref maxTile);

			// The object is registered in every lookup square the clamped rectangle overlaps.
			// Example: tiles (6, 6)–(9, 9) touch squares (0..1, 0..1), so the object is added to
			// four lists. Point queries then only need to check one square.
			for (int x = minTile.X / LookupSquareSize; x <= maxTile.X / LookupSquareSize; ++x)
				for (int y = minTile.Y / LookupSquareSize; y <= maxTile.Y / LookupSquareSize; ++y)
					_lookupSquares[x, y].AddObject(obj);

			if (obj.CanEncloseAnArea())
			{
				for (int x = minTile.X; x <= maxTile.X; ++x)
					for (int y = minTile.Y; y <= maxTile.Y; ++y)
						_tiles[x, y].Flags |= (byte)TileFlags.HasEncloseAreaObject;
				LastEnclosedAreasChangedFrame = Session.Instance.Frame;
			}
		}

		/// <summary>
		/// Mirror of AddSingleTileObject. The HasEncloseAreaObject bit is cleared with a byte-wide
		/// mask.
		/// </summary>
		public void RemoveSingleTileObject(int x, int y, TileObject obj)
		{
			_lookupSquares[x / LookupSquareSize, y / LookupSquareSize].RemoveObject(obj);

			if (obj.CanEncloseAnArea())
			{
				_tiles[x, y].Flags &= unchecked((byte)~(byte)TileFlags.HasEncloseAreaObject);
				LastEnclosedAreasChangedFrame = Session.Instance.Frame;
			}
		}

		/// <summary>
		/// Mirror of AddMultiTileObject. It must receive the same rectangle so every square that
		/// got the object loses it.
		/// </summary>
		public void RemoveMultiTileObject(TerrainCoord minTile, TerrainCoord maxTile, TileObject obj)
		{
			ClampMinMaxTileWithinBounds(ref minTile, ref maxTile);

			for (int x = minTile.X / LookupSquareSize; x <= maxTile.X / LookupSquareSize; ++x)
				for (int y = minTile.Y / LookupSquareSize; y <= maxTile.Y / LookupSquareSize; ++y)
					_lookupSquares[x, y].RemoveObject(obj);

			if (obj.CanEncloseAnArea())
			{
				for (int x = minTile.X; x <= maxTile.X; ++x)
					for (int y = minTile.Y; y <= maxTile.Y; ++y)
						_tiles[x, y].Flags &= unchecked((byte)~(byte)TileFlags.HasEncloseAreaObject);
				LastEnclosedAreasChangedFrame = Session.Instance.Frame;
			}
		}

		/// <summary>
		/// Takes tile coordinates and divides them down. It may return null for a square that has
		/// never held an object.
		/// </summary>
		public List<TileObject> GetObjectsInLookupSquare(int x, int y)
		{
			return _lookupSquares[x / LookupSquareSize, y / LookupSquareSize].Objects;
		}

		/// <summary>
		/// Takes lookup-square coordinates directly.
		/// </summary>
		public List<TileObject> GetObjectsInLookupSquareUsingLookupCoords(int x, int y)
		{
			return _lookupSquares[x, y].Objects;
		}

		public int GetOwnerCommunityIdForTile(int x, int y)
		{
			// Bit 31 only marks a manual assignment, so it is masked off to give the plain
			// community id.
			return _lookupSquares[x / LookupSquareSize, y / LookupSquareSize].OwnerCommunityId & ~(1 << 31);
		}

		public int GetOwnerCommunityIdForLookupSquare(int x, int y)
		{
			return _lookupSquares[x, y].OwnerCommunityId & ~(1 << 31);
		}

		public void SetOwnerCommunityIdForLookupTileManually(int x, int y, int id)
		{
			// Takes tile coordinates. Bit 31 is set so that the save pass in ReflectFixedTerrain
			// neither resets nor overwrites this square's owner. Every renderer cache is then
			// dropped.
			_lookupSquares[x / LookupSquareSize, y / LookupSquareSize].OwnerCommunityId = (id | (1 << 31));
			InvalidateCachedTilesInRenderers();
		}

		/// <summary>
		/// Fills the caller's list with every object registered in the lookup squares the clamped
		/// rectangle overlaps. These are candidates: an object may sit in the same square without
		/// touching the rectangle.
		/// </summary>
		public void GetObjectsInRect(TerrainCoord minTile, TerrainCoord maxTile, List<TileObject> objectsInArea)
		{
			objectsInArea.Clear();

			ClampMinMaxTileWithinBounds(ref minTile, ref maxTile);
			for (int x = minTile.X / LookupSquareSize; x <= maxTile.X / LookupSquareSize; ++x)
			{
				for (int y = minTile.Y / LookupSquareSize; y <= maxTile.Y / LookupSquareSize; ++y)
				{
					List<TileObject> objects = _lookupSquares[x, y].Objects;
					if (objects != null)
					{
						for (int i = 0; i < objects.Count; ++i)
							objectsInArea.Add(objects[i]);
					}
				}
			}

			// Multi-tile objects appear in each square they overlap, so duplicates are removed.
			TileObjectsSorter.RemoveDuplicates(objectsInArea);
		}

		public void GetObjectsInSphere(BoundingSphere sphere, List<TileObject> objectsInArea)
		{
			TerrainCoord tileContainingSphereCentre = GetTileCoordForPos(sphere.Center);
			// The search margin is ceil(radius) tiles on each side of the tile holding the centre.
			int lookupSquaresToCheck = (int)Math.Ceiling(sphere.Radius);
			TerrainCoord minTile = tileContainingSphereCentre - new TerrainCoord(lookupSquaresToCheck, lookupSquaresToCheck);
			TerrainCoord maxTile = tileContainingSphereCentre + new TerrainCoord(lookupSquaresToCheck, lookupSquaresToCheck);
			GetObjectsInRect(minTile, maxTile, objectsInArea);

			// remove objects in the list that arn't in the sphere
			int newIndex = 0;
			for (int i = 0; i < objectsInArea.Count; ++i)
			{
				TileObject obj = objectsInArea[i];
				if (obj.GetBoundingBox().Intersects(sphere))
				{
					objectsInArea[newIndex] = obj;
					++newIndex;
				}
			}

			objectsInArea.RemoveRange(newIndex, objectsInArea.Count - newIndex);
		}

		/// <summary>
		/// Unlike GetObjectsInRect, the rectangle is not clamped. Each lookup square is
		/// bounds-checked instead, and only objects of the requested type are collected.
		/// </summary>
		public void GetObjectsOfTypeInRect(TerrainCoord minTile, TerrainCoord maxTile, List<TileObject> objectsInArea, GameObjectType type)
		{
			objectsInArea.Clear();

			for (int x = minTile.X / LookupSquareSize; x <= maxTile.X / LookupSquareSize; ++x)
			{
				for (int y = minTile.Y / LookupSquareSize; y <= maxTile.Y / LookupSquareSize; ++y)
				{
					if (!IsLookupSquareOutsideBounds(x, y))
					{
						List<TileObject> objects = _lookupSquares[x, y].Objects;
						if (objects != null)
						{
							for (int i = 0; i < objects.Count; ++i)
								if (objects[i].GetGameObjectType() == type)
									objectsInArea.Add(objects[i]);
						}
					}
				}
			}

			TileObjectsSorter.RemoveDuplicates(objectsInArea);
		}

		public bool AreAnyPlayerBuildingsInArea(TerrainCoord tile, int rangeInLookUpSquares)
		{
			// Scans lookup squares within the given range around the tile's square, clipped at the
			// map edge. Example: range 1 covers a 3×3 block, or 24×24 tiles. It returns true on
			// the first non-character object owned by the player community.
			TerrainCoord lookupSquare = tile / Terrain.LookupSquareSize;
			for (int x = Math.Max(0, lookupSquare.X - rangeInLookUpSquares); x <= Math.Min(_size / Terrain.LookupSquareSize - 1, lookupSquare.X + rangeInLookUpSquares); ++x)
			{
				for (int y = Math.Max(0, lookupSquare.Y - rangeInLookUpSquares); y <= Math.Min(_size / Terrain.LookupSquareSize - 1, lookupSquare.Y + rangeInLookUpSquares); ++y)
				{
					List<TileObject> objects = GetObjectsInLookupSquareUsingLookupCoords(x, y);
					if (objects != null)
					{
						foreach (TileObject obj in objects)
						{
							if (obj.GetGameObjectType() != GameObjectType.Character && obj.GetCommunityId() == Session.Instance.CommunityManager.PlayerCommunity.Id)
								return true;
						}
					}
				}
			}

			return false;
		}

		public bool GetForceFromOverlappingVisibleCharacter(TerrainCoord myTile, Vector3 myPos, out Vector2 normalisedDir, out float amount)
		{
			// Only characters in the caller's lookup square are considered. The first one within
			// 0.35 horizontal units produces the push.
			List<TileObject> objects = GetObjectsInLookupSquare(myTile.X, myTile.Y);
			if (objects != null)
			{
				foreach (TileObject o in objects)
				{
					Character c = o as Character;
					if (c != null)
					{
						Vector3 pos = c.Position;
						Vector2 diff = new Vector2(myPos.X, myPos.Z) - new Vector2(pos.X, pos.Z);
						float lengthSquared = diff.LengthSquared();
						float radius = 0.35f;
						if (lengthSquared <= radius * radius)
						{
							// When fog debugging is off, the visibility test is skipped and any
							// overlap counts.
							if (!FogOfWar.DebugFogOfWarEnabled || Instance.FogOfWar.IsTileVisible(myTile.X, myTile.Y))
							{
								float length = (float)Math.Sqrt(lengthSquared);
								// A zero-length offset would divide by zero, so +X is used as the
								// direction.
								normalisedDir = length > 0.00001f ? diff / length : Vector2.UnitX;
								// The strength falls linearly from 1 when touching to 0 at the
								// radius. Example: distance 0.175 gives 1 - 0.175 / 0.35 = 0.5.
								amount = 1.0f - (length / radius);

								return true;
							}
						}
					}
				}
			}

			normalisedDir = Vector2.Zero;
			amount = 0;
			return false;
		}
		#endregion

		#endregion

		#region Updating / Manipulating The Terrain
		//! Calculates the normals for the given tiles.
		void CalcNormals(TerrainCoord tl, TerrainCoord br)
		{
			// Covers the corners of every tile in the range, so br + 1 must not exceed size.
			for (int i = tl.X; i <= br.X + 1; ++i)
			{
				for (int j = tl.Y; j <= br.Y + 1; ++j)
				{
					_vertices[i, j].Normal = CalcVertexNormal(i, j);
				}
			}
		}

		public void OnHeightChanged(TerrainCoord tl, TerrainCoord br)
		{
			// Clamps to valid tiles. An empty rectangle after clamping does nothing.
			tl.X = Math.Max(tl.X, 0);
			tl.Y = Math.Max(tl.Y, 0);
			br.X = Math.Min(br.X, _size - 1);
			br.Y = Math.Min(br.Y, _size - 1);

			if (br.X < tl.X || br.Y < tl.Y)
				return;

			//
			// Calculate the normals for every vertex around the given area.
			//
			CalcNormals(tl, br);

			//
			// Recalculate the triangle orientations.
			//
			for (int i = tl.X; i <= br.X + 1; ++i)
			{
				if (i < _size)
				{
					for (int j = tl.Y; j <= br.Y + 1; ++j)
					{
						if (j < _size)
						{
							float h0 = _vertices[i, j].Height;
							float h1 = _vertices[i, j + 1].Height;
							float h2 = _vertices[i + 1, j + 1].Height;
							float h3 = _vertices[i + 1, j].Height;

							// Tiles are flipped (split along p1–p3) when the p0–p2 height
							// difference is no greater than the p1–p3 difference. Example: h0 = 0,
							// h2 = 0, h1 = 1, h3 = 0 gives 0 ≤ 1, so the tile is flipped.
							_tiles[i, j].SetFlag(TileFlags.TriFlipped, Math.Abs(h0 - h2) <= Math.Abs(h1 - h3));

							float maxHeight = MathUtil.Max(h0, h1, h2, h3);
							float minHeight = MathUtil.Min(h0, h1, h2, h3);
							// A tile becomes impassable when its corner heights span more than
							// ImpassableHeight. Example: corners 0, 0.2, 0.7 and 0.1 span 0.7,
							// above 0.5. This overwrites any Impassable flag set earlier, such as
							// by FillImpassable, inside the range.
							_tiles[i, j].SetFlag(TileFlags.Impassable, maxHeight - minHeight > ImpassableHeight);
						}
					}
				}
			}

			//
			// Inform objects on this area if the terrain they are on changed height.
			//
			for (int i = tl.X / LookupSquareSize; i <= br.X / LookupSquareSize; ++i)
			{
				for (int j = tl.Y / LookupSquareSize; j <= br.Y / LookupSquareSize; ++j)
				{
					List<TileObject> objects = _lookupSquares[i, j].Objects;
					if (objects != null)
					{
						foreach (TileObject o in objects)
						{
							o.OnTerrainHeightChanged();
						}
					}
				}
			}

			// The quad tree and minimap are updated for the same rectangle. Cached renderer tiles
			// are then all dropped, not just those in the rectangle.
			_quadTree.OnHeightChanged(tl, br);
			BuildMinimap(tl, br);

			InvalidateCachedTilesInRenderers();
		}

		/// <summary>
		/// Each renderer is optional, so each one is null-checked.
		/// </summary>
		public static void InvalidateCachedTilesInRenderers()
		{
			if (Session.TerrainRenderer != null)
				Session.TerrainRenderer.InvalidateCachedTiles();

			if (Session.ShadowMapTerrainRenderer != null)
				Session.ShadowMapTerrainRenderer.InvalidateCachedTiles();

			if (Pip.TerrainRenderer != null)
				Pip.TerrainRenderer.InvalidateCachedTiles();

			if (Pip.ShadowMapTerrainRenderer != null)
				Pip.ShadowMapTerrainRenderer.InvalidateCachedTiles();
		}

		/// <summary>
		/// Drops only the cached block holding the tile. It expects all four renderers to exist.
		/// </summary>
		public static void InvalidateCachedTilesInRenderersContaining(TerrainCoord tile)
		{
			Session.TerrainRenderer.InvalidateCachedTileContaining(tile);
			Session.ShadowMapTerrainRenderer.InvalidateCachedTileContaining(tile);

			Pip.TerrainRenderer.InvalidateCachedTileContaining(tile);
			Pip.ShadowMapTerrainRenderer.InvalidateCachedTileContaining(tile);
		}

		/// <summary>
		/// Shared random source for the rock brush's height jitter.
		/// </summary>
		static Random Rand = new Random();
		static float ButteTopFalloff = 0.75f;

		/// <summary>
		/// Raises vertices into a jittered cone; heights never drop because Math.Max keeps the
		/// higher value. Example: radius 4, scale 1, base 0 at distance 1 gives 3 × [0.5, 1), so
		/// 1.5 to 3.
		/// </summary>
		public void DrawRock(TerrainCoord tile, float baseHeight, float radius, float scale)
		{
			lock (this)
			{
				int rad = (int)Math.Ceiling(radius);
				TerrainCoord tl = new TerrainCoord(tile.X - rad, tile.Y - rad);
				TerrainCoord br = new TerrainCoord(tile.X + rad + 1, tile.Y + rad + 1);

				for (int i = tl.X; i <= br.X; ++i)
				{
					for (int j = tl.Y; j <= br.Y; ++j)
					{
						if (!IsVertexOutsideBounds(i, j))
						{
							Vector2 diff = new Vector2(i - (tile.X + 0.5f), j - (tile.Y + 0.5f));
							float diffLength = diff.Length();
							if (diffLength <= radius)
							{
								_vertices[i, j].Height = Math.Max(_vertices[i, j].Height, baseHeight + ((radius - diffLength) * scale * (0.5f + 0.5f * (float)Rand.NextDouble())));
								_vertices[i, j].Tex = TerrainTex.Rock1;

								// Grass is cleared on the four tiles that share this vertex.
								SetGrass(new TerrainCoord(i, j), false);
								SetGrass(new TerrainCoord(i - 1, j), false);
								SetGrass(new TerrainCoord(i, j - 1), false);
								SetGrass(new TerrainCoord(i - 1, j - 1), false);
							}
						}
					}
				}

				// The rectangle is widened by one tile because changed vertices affect
				// neighbouring tiles' normals and splits.
				OnHeightChanged(tl - new TerrainCoord(1, 1), br + new TerrainCoord(1, 1));
			}
		}

		/// <summary>
		/// Builds a flat-topped hill. Distance is measured from the plateau edge, so everything
		/// inside plateauRadius is at full height. Heights are only ever raised.
		/// </summary>
		public void DrawButte(TerrainCoord tile, float baseHeight, float plateauRadius, float radius, float scale)
		{
			lock (this)
			{
				int rad = (int)Math.Ceiling(plateauRadius + radius);
				TerrainCoord tl = new TerrainCoord(tile.X - rad, tile.Y - rad);
				TerrainCoord br = new TerrainCoord(tile.X + rad + 1, tile.Y + rad + 1);

				for (int i = tl.X; i <= br.X; ++i)
				{
					for (int j = tl.Y; j <= br.Y; ++j)
					{
						if (!IsVertexOutsideBounds(i, j))
						{
							Vector2 diff = new Vector2(i - (tile.X + 0.5f), j - (tile.Y + 0.5f));
							float diffLength = Math.Max(diff.Length() - plateauRadius, 0);
							// Inner quarter: base + r·scale - d·scale·0.75. Outer band: (r -
							// d)·scale·0.75. Example: r = 4, scale 1, d = 0.5 gives base + 3.625.
							// At d = 1 the two formulas give 3.25 and 2.25, so the brush leaves a
							// step there.
							if (diffLength <= radius * 0.25f)
								_vertices[i, j].Height = Math.Max(_vertices[i, j].Height, baseHeight + (radius * scale) - (diffLength * scale * ButteTopFalloff));
							else if (diffLength <= radius)
								_vertices[i, j].Height = Math.Max(_vertices[i, j].Height, baseHeight + ((radius - diffLength) * scale * 0.75f));

							if (diffLength <= radius)
							{
								// Vertices at or above a quarter of the full height get Rock1;
								// lower slopes get Rock2.
								if (_vertices[i, j].Height >= baseHeight + (radius * scale * 0.25f))
									_vertices[i, j].Tex = TerrainTex.Rock1;
								else
									_vertices[i, j].Tex = TerrainTex.Rock2;

								SetGrass(new TerrainCoord(i, j), false);
								SetGrass(new TerrainCoord(i - 1, j), false);
								SetGrass(new TerrainCoord(i, j - 1), false);
								SetGrass(new TerrainCoord(i - 1, j - 1), false);
							}
						}
					}
				}

				OnHeightChanged(tl - new TerrainCoord(1, 1), br + new TerrainCoord(1, 1));
			}
		}

		/// <summary>
		/// Mirror image of DrawButte that only lowers vertices. Distance is measured from the flat
		/// floor's edge at canyonRadius, and the brush reaches 2 tiles further to retexture the
		/// rim.
		/// </summary>
		public void DrawCanyon(TerrainCoord tile, float baseHeight, float canyonRadius, float radius, float scale)
		{
			lock (this)
			{
				int rad = (int)Math.Ceiling(canyonRadius + radius + 2.0f);
				TerrainCoord tl = new TerrainCoord(tile.X - rad, tile.Y - rad);
				TerrainCoord br = new TerrainCoord(tile.X + rad + 1, tile.Y + rad + 1);

				for (int i = tl.X; i <= br.X; ++i)
				{
					for (int j = tl.Y; j <= br.Y; ++j)
					{
						if (!IsVertexOutsideBounds(i, j))
						{
							Vector2 diff = new Vector2(i - (tile.X + 0.5f), j - (tile.Y + 0.5f));
							float diffLength = Math.Max(diff.Length() - canyonRadius, 0);
							if (diffLength <= radius)
							{
								// Example: r = 4, scale 1. The floor at d = 0 sits at base - 4. At
								// d = 3 the outer band gives base - 0.75.
								if (diffLength >= radius * 0.75f)
									_vertices[i, j].Height = Math.Min(_vertices[i, j].Height, baseHeight - ((radius - diffLength) * scale * ButteTopFalloff));
								else
									_vertices[i, j].Height = Math.Min(_vertices[i, j].Height, baseHeight - (radius * scale) + (diffLength * scale * 0.75f));
							}

							if (diffLength <= radius + 2.0f)
							{
								// Near the rim (above base - 0.6·r·scale) vertices get Rock1.
								// Walls more than 0.1 above the floor get Rock2. The floor itself
								// gets Sand1.
								if (_vertices[i, j].Height >= baseHeight - (radius * scale * 0.6f))
									_vertices[i, j].Tex = TerrainTex.Rock1;
								else if (_vertices[i, j].Height > baseHeight - (radius * scale) + 0.1f)
									_vertices[i, j].Tex = TerrainTex.Rock2;
								else
									_vertices[i, j].Tex = TerrainTex.Sand1;

								SetGrass(new TerrainCoord(i, j), false);
								SetGrass(new TerrainCoord(i - 1, j), false);
								SetGrass(new TerrainCoord(i, j - 1), false);
								SetGrass(new TerrainCoord(i - 1, j - 1), false);
							}
						}
					}
				}

				OnHeightChanged(tl - new TerrainCoord(1, 1), br + new TerrainCoord(1, 1));
			}
		}


		/// <summary>
		/// Adds random noise of up to ±amount to vertices within radius of vertex (tile.X, tile.Y).
		/// It then smooths only those vertices, using radius + 2, kernel radius 2 and sigma 1. With
		/// ignoreImpassable set, vertices failing the impassable or sand tests are left alone.
		/// </summary>
		public void Roughen(TerrainCoord tile, float radius, float amount, bool ignoreImpassable)
		{
			lock (this)
			{
				int rad = (int)Math.Ceiling(radius);
				TerrainCoord tl = new TerrainCoord(tile.X - rad, tile.Y - rad);
				TerrainCoord br = new TerrainCoord(tile.X + rad + 1, tile.Y + rad + 1);

				// The mask spans the whole vertex grid and is passed to Smooth, so smoothing
				// touches exactly the roughened vertices.
				bool[,] wasBuffedFirst = new bool[_size + 1, _size + 1];
				for (int i = tl.X; i <= br.X; ++i)
				{
					for (int j = tl.Y; j <= br.Y; ++j)
					{
						if (!IsVertexOutsideBounds(i, j))
						{
							if (ignoreImpassable && IsImpassable(i, j, 0, null, null))
								continue;

							if (ignoreImpassable && !IsSand(i, j))
								continue;

							Vector2 diff = new Vector2((int)i - (int)tile.X, (int)j - (int)tile.Y);
							float diffLength = diff.Length();
							if (diffLength <= radius)
							{
								_vertices[i, j].Height += (2.0f * MathUtil.RandomFloat() - 1.0f) * amount;
								wasBuffedFirst[i, j] = true;
							}
						}
					}
				}

				OnHeightChanged(tl - new TerrainCoord(1, 1), br + new TerrainCoord(1, 1));

				Smooth(tile, radius + 2.0f, 2.0f, 1.0f, false, wasBuffedFirst);
			}
		}

		/// <summary>
		/// Raises a mound with a smoothstep top inside radius and a linear skirt out to 1.5 ×
		/// radius. Example: radius 4, amount 2. d = 0 gives base + 2, d = 2 gives base + 1, and d =
		/// 5 gives base - 0.5. Only vertices lower than the new height are changed.
		/// </summary>
		public void DrawDune(TerrainCoord tile, float baseHeight, float radius, float amount)
		{
			lock (this)
			{
				float plateauRadius = radius * 0.5f;
				int rad = (int)Math.Ceiling(radius + plateauRadius);
				TerrainCoord tl = new TerrainCoord(tile.X - rad, tile.Y - rad);
				TerrainCoord br = new TerrainCoord(tile.X + rad + 1, tile.Y + rad + 1);

				for (int i = tl.X; i <= br.X; ++i)
				{
					for (int j = tl.Y; j <= br.Y; ++j)
					{
						if (!IsVertexOutsideBounds(i, j))
						{
							Vector2 diff = new Vector2((int)i - (int)tile.X, (int)j - (int)tile.Y);
							float diffLength = diff.Length();
							if (diffLength <= radius + plateauRadius)
							{
								float newHeight = baseHeight;
								if (diffLength <= radius)
									newHeight += amount * MathHelper.SmoothStep(0, 1, 1.0f - (diffLength / radius));
								else
									newHeight += amount * (1.0f - (diffLength / radius));

								if (_vertices[i, j].Height < newHeight)
								{
									// Raised non-sand vertices are retextured to Sand2. Sand keeps
									// its variant.
									if (!IsSand(i, j))
										_vertices[i, j].Tex = TerrainTex.Sand2;
									_vertices[i, j].Height = newHeight;
								}
							}
						}
					}
				}

				OnHeightChanged(tl - new TerrainCoord(1, 1), br + new TerrainCoord(1, 1));
			}
		}

		/// <summary>
		/// True only when the tile is on the map and all four corner vertices are sand.
		/// </summary>
		public bool IsSandTile(int x, int y)
		{
			if (IsTileOutsideBounds(x, y))
				return false;
			if (!IsSand(x, y))
				return false;
			if (!IsSand(x + 1, y))
				return false;
			if (!IsSand(x, y + 1))
				return false;
			if (!IsSand(x + 1, y + 1))
				return false;
			return true;
		}

		/// <summary>
		/// Takes vertex coordinates with no bounds check.
		/// </summary>
		public bool IsSand(int x, int y)
		{
			switch (_vertices[x, y].Tex)
			{
				case TerrainTex.Sand1:
				case TerrainTex.Sand2:
				case TerrainTex.Sand3:
					return true;

				default:
					return false;
			}
		}

		public bool IsRock(int x, int y)
		{
			switch (_vertices[x, y].Tex)
			{
				case TerrainTex.Rock1:
				case TerrainTex.Rock2:
				case TerrainTex.Rock3:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Weighted sum of neighbouring heights. Off-map samples are skipped without renormalising,
		/// so near the edge the weights used sum to less than 1 and results are pulled toward zero.
		/// </summary>
		public float GetSmoothedHeight(TerrainCoord vert, float[,] gaussinBlurKernel, int kernelRadius)
		{
			TerrainCoord tl = new TerrainCoord(vert.X - kernelRadius, vert.Y - kernelRadius);
			TerrainCoord br = new TerrainCoord(vert.X + kernelRadius, vert.Y + kernelRadius);

			float sum = 0;
			for (int x = tl.X; x <= br.X; ++x)
			{
				for (int y = tl.Y; y <= br.Y; ++y)
				{
					if (!IsVertexOutsideBounds(x, y))
					{
						sum += _vertices[x, y].Height * gaussinBlurKernel[x - vert.X + kernelRadius, y - vert.Y + kernelRadius];
					}
				}
			}
			return sum;
		}


		/// <summary>
		/// Blurs heights within radius of the tile using a normalised Gaussian kernel. New values
		/// are first written to a side buffer so every blur reads the original heights, then copied
		/// back. The optional mask limits which vertices are read into and written from the buffer.
		/// </summary>
		public void Smooth(TerrainCoord tile, float radius, float smoothRadius, float sigma, bool ignoreImpassable, bool[,] vertices)
		{
			lock (this)
			{
				// for now, I won't change the kernel if the size of the area being smoothed changes. 
				// I.e. I will always sample the same number of points around each single point when smoothing
				// - this just makes things easier to calculate.

				// create the kernel
				int gaussianKernelRadius = (int)Math.Ceiling(smoothRadius);
				// The kernel has 2k + 1 entries per side, where k = ceil(smoothRadius).
				// smoothRadius 2 gives a 5×5 kernel.
				float[,] gaussinBlurKernel = new float[gaussianKernelRadius * 2 + 1, gaussianKernelRadius * 2 + 1]; // note, here x is up/down, y is left/right WRT the number array
				float kernelSum = 0;
				for (int i = -gaussianKernelRadius; i <= gaussianKernelRadius; ++i)
				{
					for (int j = -gaussianKernelRadius; j <= gaussianKernelRadius; ++j)
					{
						Vector2 diffVec = new Vector2(i, j);
						float diffLength = diffVec.Length();
						float sample = GraphicsUtil.Gaussian(diffLength, sigma);
						gaussinBlurKernel[i + gaussianKernelRadius, j + gaussianKernelRadius] = sample;
						kernelSum += sample;
					}
				}

				// make sure all distances are normalised
				for (int i = -gaussianKernelRadius; i <= gaussianKernelRadius; ++i)
					for (int j = -gaussianKernelRadius; j <= gaussianKernelRadius; ++j)
						gaussinBlurKernel[i + gaussianKernelRadius, j + gaussianKernelRadius] /= kernelSum;

				// create a buffer - we will plonk all our smoothed data here and then write it all into the terrain vertices
				// so that we don't affect any of the other smoothing calculations
				int smoothDiffRadius = (int)Math.Ceiling(radius + smoothRadius);
				// Sized to cover radius + smoothRadius around the tile. Only vertices within
				// radius are ever filled or copied back.
				float[,] smoothedBuffer = new float[smoothDiffRadius * 2 + 1, smoothDiffRadius * 2 + 1]; // note, here x is up/down, y is left/right WRT the number array
				
				// now actually calculate the smoothed buffer using the previously created kernel
				TerrainCoord bufferTL = new TerrainCoord(tile.X - smoothDiffRadius, tile.Y - smoothDiffRadius);
				TerrainCoord bufferBR = new TerrainCoord(tile.X + smoothDiffRadius, tile.Y + smoothDiffRadius);
				for (int i = bufferTL.X; i <= bufferBR.X; ++i)
				{
					for (int j = bufferTL.Y; j <= bufferBR.Y; ++j)
					{
						if (!IsVertexOutsideBounds(i, j))
						{
							if (ignoreImpassable && IsImpassable(i, j, 0, null, null))
								continue;

							if (ignoreImpassable && !IsSand(i, j))
								continue;

							if (vertices != null && !vertices[i, j])
								continue;

							Vector2 diff = new Vector2((int)i - (int)tile.X, (int)j - (int)tile.Y);
							float diffLength = diff.Length();
							if (diffLength <= radius)
								smoothedBuffer[i - tile.X + smoothDiffRadius, j - tile.Y + smoothDiffRadius] = GetSmoothedHeight(new TerrainCoord(i, j), gaussinBlurKernel, gaussianKernelRadius);
						}
					}
				}
				
				// finally, write all our new values into the terrain vertices
				for (int i = bufferTL.X; i <= bufferBR.X; ++i)
				{
					for (int j = bufferTL.Y; j <= bufferBR.Y; ++j)
					{
						if (!IsVertexOutsideBounds(i, j))
						{
							if (ignoreImpassable && IsImpassable(i, j, 0, null, null))
								continue;

							if (ignoreImpassable && !IsSand(i, j))
								continue;

							if (vertices != null && !vertices[i, j])
								continue;

							Vector2 diff = new Vector2((int)i - (int)tile.X, (int)j - (int)tile.Y);
							float diffLength = diff.Length();
							if (diffLength <= radius)
								_vertices[i, j].Height = smoothedBuffer[i - tile.X + smoothDiffRadius, j - tile.Y + smoothDiffRadius];
						}
					}
				}

				// The rectangle is widened by one tile around the buffer so neighbouring normals
				// and splits are redone.
				OnHeightChanged(bufferTL - new TerrainCoord(1, 1), bufferBR + new TerrainCoord(1, 1));
			}
		}

		/// <summary>
		/// Sets every vertex within radius of the tile centre to baseHeight and Sand1.
		/// </summary>
		public void Flatten(TerrainCoord tile, float baseHeight, float radius)
		{
			lock (this)
			{
				int rad = (int)Math.Ceiling(radius);
				TerrainCoord tl = new TerrainCoord(tile.X - rad, tile.Y - rad);
				TerrainCoord br = new TerrainCoord(tile.X + rad + 1, tile.Y + rad + 1);

				for (int i = tl.X; i <= br.X; ++i)
				{
					for (int j = tl.Y; j <= br.Y; ++j)
					{
						if (!IsVertexOutsideBounds(i, j))
						{
							Vector2 diff = new Vector2(i - (tile.X + 0.5f), j - (tile.Y + 0.5f));
							float diffLength = diff.Length();
							if (diffLength <= radius)
							{
								_vertices[i, j].Height = baseHeight;
								_vertices[i, j].Tex = TerrainTex.Sand1;
							}
						}
					}
				}

				OnHeightChanged(tl - new TerrainCoord(1, 1), br + new TerrainCoord(1, 1));
			}
		}

		/// <summary>
		/// Retextures vertices within radius and rerolls grass on tile (i, j). Heights do not
		/// change, but OnHeightChanged is called to refresh the minimap, objects and renderer
		/// caches.
		/// </summary>
		public void SplatGround(TerrainCoord tile, TerrainTex tex, float radius, bool includePassableRocks)
		{
			lock (this)
			{
				int rad = (int)Math.Ceiling(radius);
				TerrainCoord tl = new TerrainCoord(tile.X - rad, tile.Y - rad);
				TerrainCoord br = new TerrainCoord(tile.X + rad + 1, tile.Y + rad + 1);

				for (int i = tl.X; i <= br.X; ++i)
				{
					for (int j = tl.Y; j <= br.Y; ++j)
					{
						if (!IsVertexOutsideBounds(i, j))
						{
							if (includePassableRocks)
							{
								// With passable rocks allowed, a vertex qualifies only if it is
								// sand or rock and all four tiles touching it exist and are not
								// flagged impassable. Vertices on the map edge are therefore never
								// splatted in this mode.
								if ((IsSand(i, j) || IsRock(i, j)) && !IsTileOutsideBounds(i, j) && !IsImpassableRaw(i, j) && !IsTileOutsideBounds(i - 1, j) && !IsImpassableRaw(i - 1, j) && !IsTileOutsideBounds(i, j - 1) && !IsImpassableRaw(i, j - 1) && !IsTileOutsideBounds(i - 1, j - 1) && !IsImpassableRaw(i - 1, j - 1))
								{
								}
								else
									continue;
							}
							else
							{
								// Otherwise only sand vertices are retextured.
								if (!IsSand(i, j))
									continue;
							}

							Vector2 diff = new Vector2(i - (tile.X + 0.5f), j - (tile.Y + 0.5f));
							float diffLength = diff.Length();
							if (diffLength <= radius)
							{
								_vertices[i, j].Tex = tex;

								AutoGrass(i, j);
							}
						}
					}
				}

				OnHeightChanged(tl - new TerrainCoord(1, 1), br + new TerrainCoord(1, 1));
			}
		}

		/// <summary>
		/// Returns every vertex to height 0, normal up and Sand1, then reruns OnHeightChanged over
		/// the whole map so flags, objects, quad tree and minimap match.
		/// </summary>
		public void Reset()
		{
			lock (this)
			{
				for (int i = 0; i <= _size; ++i)
				{
					for (int j = 0; j <= _size; ++j)
					{
						_vertices[i, j].Height = 0;
						_vertices[i, j].Normal = Vector3.Up;
						_vertices[i, j].Tex = TerrainTex.Sand1;
					}
				}
				OnHeightChanged(new TerrainCoord(0, 0), new TerrainCoord(_size - 1, _size - 1));
			}
		}

		public void LoadHeightMapFromImage()
		{
			lock (this)
			{
				// Heights come from the red channel scaled by TexHeightScale. The image must be at
				// least size pixels on each side.
				Texture2D heightMap = GameImpl.Instance.Content.Load<Texture2D>("Textures\\Terrain\\HeightMap");
				Color[] colours = new Color[heightMap.Width * heightMap.Height];
				heightMap.GetData<Color>(colours);

				for (int i = 0; i <= _size; ++i)
				{
					for (int j = 0; j <= _size; ++j)
					{
						// Pixel indices stop at size - 1, so the last row and column of vertices
						// copy the pixels before them.
						int x = Math.Min(i, _size - 1);
						int y = Math.Min(j, _size - 1);
						_vertices[i, j].Height = colours[x + y * heightMap.Width].R / 255.0f * TexHeightScale;
					}
				}
				OnHeightChanged(new TerrainCoord(0, 0), new TerrainCoord(_size - 1, _size - 1));
			}
		}

		/// <summary>
		/// Inverse of LoadHeightMapFromImage. Vertices 0..size-1 become grey pixels, and the result
		/// is written as HeightMap.png in the working directory.
		/// </summary>
		public void SaveHeightMapToImage()
		{
			Color[] colours = new Color[_size * _size];
			for (int i = 0; i < _size; ++i)
			{
				for (int j = 0; j < _size; ++j)
				{
					byte intensity = (byte)(_vertices[i, j].Height / TexHeightScale * 255.0f);
					colours[i + j * _size] = new Color((int)intensity, (int)intensity, (int)intensity);
				}
			}

			Texture2D heightMap = new Texture2D(GameImpl.Instance.GraphicsDevice, _size, _size);
			heightMap.SetData<Color>(colours);
			using (Stream stream = File.OpenWrite("HeightMap.png"))
			{
				heightMap.SaveAsPng(stream, heightMap.Width, heightMap.Height);
			}
		}

		/// <summary>
		/// Flood-fills from the player leader's tile across tiles not flagged impassable. Every
		/// tile not reached is then marked impassable, sealing off pockets the leader cannot walk
		/// to. The minimap is rebuilt to match.
		/// </summary>
		public void FillImpassable()
		{
			TerrainCoord terrainCoord = Session.Instance.CommunityManager.PlayerCommunity.Leader.Tile;
			bool[,] isTileVisited = new bool[Size, Size];
			using (new StopWatchMarker("FloodFill"))
			{
				int maxNumInStack = 0;
				Stack<TerrainCoord> stack = new Stack<TerrainCoord>();
				stack.Push(terrainCoord);
				while (stack.Count > 0)
				{
					maxNumInStack = Math.Max(maxNumInStack, stack.Count);
					TerrainCoord currentPoint = stack.Pop();
					if (!isTileVisited[currentPoint.X, currentPoint.Y])
					{
						// Scanline fill: the run is extended left and right while tiles stay
						// passable, then each run tile pushes its unvisited passable neighbours
						// above and below.
						TerrainCoord mostLeft = currentPoint;
						TerrainCoord mostRight = currentPoint;
						while (mostLeft.X > 0 && !IsImpassableRaw(mostLeft.X - 1, mostLeft.Y))
							--mostLeft.X;
						while (mostRight.X < Size - 1 && !IsImpassableRaw(mostRight.X + 1, mostRight.Y))
							++mostRight.X;

						for (int x = mostLeft.X; x <= mostRight.X; ++x)
						{
							isTileVisited[x, currentPoint.Y] = true;
							if (currentPoint.Y > 0 && !IsImpassableRaw(x, currentPoint.Y - 1) && !isTileVisited[x, currentPoint.Y - 1])
								stack.Push(new TerrainCoord(x, currentPoint.Y - 1));
							if (currentPoint.Y < Size - 1 && !IsImpassableRaw(x, currentPoint.Y + 1) && !isTileVisited[x, currentPoint.Y + 1])
								stack.Push(new TerrainCoord(x, currentPoint.Y + 1));
						}
					}
				}
			}
			using (new StopWatchMarker("Loop Through All Tiles"))
			{
				for (int x = 0; x < Size; ++x)
					for (int y = 0; y < Size; ++y)
						_tiles[x, y].SetFlag(TileFlags.Impassable, !isTileVisited[x, y]);
			}

			BuildEntireMinimap();
		}
		#endregion

		#region Planning
		public bool IsTileSpawnable(int x, int y)
		{
			return (_tiles[x, y].Flags & (int)TileFlags.Spawnable) != 0;
		}

		public bool IsTileEnclosed(int x, int y)
		{
			return (_tiles[x, y].Flags & (int)TileFlags.Enclosed) != 0;
		}

		public bool IsTileBuiltOn(int x, int y)
		{
			return (_tiles[x, y].Flags & (int)TileFlags.HasEncloseAreaObject) != 0;
		}

		/// <summary>
		/// A horizontal run of tiles X0..X1 on row Y. Short fields cap coordinates at 32767.
		/// </summary>
		struct Span
		{
			public Span(short x0, short x1, short y) { X0= x0; X1=x1; Y=y; }

			public short X0;
			public short X1;
			public short Y;

			/// <summary>
			/// X1 of -1 makes the x &gt; X1 test in FillEnclosed true for the first tile of a row.
			/// </summary>
			public static Span Invalid = new Span(-1, -1, -1);
		}
		/// <summary>
		/// Static and reused by every fill. It is empty again whenever FillEnclosed returns
		/// normally.
		/// </summary>
		static List<Span> _stack = new List<Span>();

		public void CalcEnclosedAreas()
		{
			// Recomputation is skipped only when the last run happened in a later frame than the
			// last enclosing-object change. Equal frames recompute.
			if (LastCalcEnclosedAreasFrame > LastEnclosedAreasChangedFrame)
				return;
			LastCalcEnclosedAreasFrame = Session.Instance.Frame;

			using (new StopWatchMarker("CalcEnclosedAreas Total"))
			{
				// get rid off all spawnable/enclosed flags
				using (new StopWatchMarker("Clear Flags"))
				{
					// The mask keeps bits 0–3, 6 and 7 of each tile, clearing bits 4 and 5, before
					// the fills below set them again.
					byte andFlags = (1 << 7) | (1 << 6) | (1 << 3) | (1 << 2) | (1 << 1) | (1 << 0);
					for (int i = 0; i < Size; ++i)
					{
						// Called once per row so the work yields while the update thread pool is
						// paused.
						GameImpl.Instance.UpdateThreadPool.BlockWhilePaused();
						for (int j = 0; j < Size; ++j)
							_tiles[i, j].Flags = (byte)((int)_tiles[i, j].Flags & (int)andFlags);
					}
				}
				
				// process tiles from each spawn point
				using (new StopWatchMarker("Loop Through Spawn Points"))
				{
					CommunityManager communityMan = Session.Instance.CommunityManager;
					for (int i = 0; i < communityMan.AmbientEnemySpawnPoints.Count; ++i)
					{
						GameImpl.Instance.UpdateThreadPool.BlockWhilePaused();
						AmbientEnemySpawnPoint spawnPoint = communityMan.AmbientEnemySpawnPoints[i];

						CalcEnclosedAreas_ProcessTile(spawnPoint.Tile);
					}

					// Besides the spawn points, a fill also starts from the player's bunker
					// entrance, taken as the community's first building when it is a Bunker.
					Bunker playerBunker = communityMan.PlayerCommunity.Buildings.Count > 0 ? communityMan.PlayerCommunity.Buildings[0] as Bunker : null;
					if (playerBunker != null)
						CalcEnclosedAreas_ProcessTile(GetTileCoordForPos(playerBunker.GetEntrancePos()));
				}
			}
		}

		void CalcEnclosedAreas_ProcessTile(TerrainCoord tile)
		{
			// Skips a start tile already carrying bit 4 or 5, since an earlier fill reached it.
			byte flagsToCheck = (1 << 5) | (1 << 4);

			if ((_tiles[tile.X, tile.Y].Flags & flagsToCheck) != 0)
				return;

			int spawnableAreaSize = FillEnclosed(tile, TileFlags.Spawnable);
			// The second flag is filled only when the first fill covered at most 100000 tiles.
			// Example: a walled compound of 5000 tiles gets both flags, while an open region
			// larger than that gets only Spawnable.
			if (spawnableAreaSize <= 100000)
				FillEnclosed(tile, TileFlags.Enclosed);
		}

		bool CalcSpanForTile(TerrainCoord tile, out Span span)
		{
			// Tiles with bit 1 or bit 3 set stop the span. A blocked start tile yields no span.
			byte flagsToCheck = (1 << 3) | (1 << 1);

			if ((_tiles[tile.X, tile.Y].Flags & flagsToCheck) != 0)
			{
				span = Span.Invalid;
				return false;
			}

			span = new Span((short)tile.X, (short)tile.X, (short)tile.Y);
			// Extends left and right along the row until the next tile is blocked or the map edge
			// is reached.
			while (span.X0 > 0 && (_tiles[span.X0 - 1, span.Y].Flags & flagsToCheck) == 0)
				--span.X0;
			while (span.X1 < Size - 1 && (_tiles[span.X1 + 1, span.Y].Flags & flagsToCheck) == 0)
				++span.X1;
			return true;
		}

		/// <summary>
		/// Span fill that sets flag on every reachable open tile and returns how many tiles it
		/// marked.
		/// </summary>
		int FillEnclosed(TerrainCoord start, TileFlags flag)
		{
			int numFound = 0;
			int maxStack = 0;

			using (new StopWatchMarker("FillEnclosed"))
			{
				Span span;
				if (!CalcSpanForTile(start, out span))
					return 0;

				_stack.Add(span);

				while (_stack.Count > 0)
				{
					GameImpl.Instance.UpdateThreadPool.BlockWhilePaused();
					maxStack = Math.Max(maxStack, _stack.Count);
					span = _stack[_stack.Count - 1];
					_stack.RemoveAt(_stack.Count - 1);

					// A span whose first tile already has the flag was reached by another path and
					// is skipped.
					if ((_tiles[span.X0, span.Y].Flags & (byte)flag) == 0)
					{
						Span span1 = Span.Invalid;
						Span span2 = Span.Invalid;

						for (int x = span.X0; x <= span.X1; ++x)
						{
							_tiles[x, span.Y].Flags |= (byte)flag;
							++numFound;

							Span newSpan;
							// A neighbour span is pushed only when x has moved past the end of the
							// last span pushed for that row. A row of open tiles above therefore
							// pushes its span once rather than once per x.
							if (x > span1.X1 && span.Y > 0 && ((_tiles[x, span.Y - 1].Flags & (byte)flag) == 0) && CalcSpanForTile(new TerrainCoord(x, span.Y - 1), out newSpan))
							{
								_stack.Add(newSpan);
								span1 = newSpan;
							}
							if (x > span2.X1 && span.Y < Size - 1 && ((_tiles[x, span.Y + 1].Flags & (byte)flag) == 0) && CalcSpanForTile(new TerrainCoord(x, span.Y + 1), out newSpan))
							{
								_stack.Add(newSpan);
								span2 = newSpan;
							}
						}
					}
				}
			}
			return numFound;
		}

		/// <summary>
		/// Textures each tile in the clamped rectangle from its Impassable flag: Rock1 if set,
		/// Sand1 otherwise. Neighbouring tiles share corners, so a vertex ends up with the texture
		/// of the last tile touching it in x-then-y order. Example: if tile (0, 0) is impassable
		/// and (0, 1) is not, vertices (0, 1) and (1, 1) end as Sand1. Grass and renderer caches
		/// are left as they are.
		/// </summary>
		public void AutoApplyTexture(TerrainCoord tl, TerrainCoord br)
		{
			tl = TerrainCoord.Max(tl, new TerrainCoord(0, 0));
			br = TerrainCoord.Min(br, new TerrainCoord(Size - 1, Size - 1));

			lock (this)
			{
				for (int x = tl.X; x <= br.X; ++x)
				{
					for (int y = tl.Y; y <= br.Y; ++y)
					{
						TerrainTex newTex = TerrainTex.Sand1;
						if ((_tiles[x, y].Flags & (int)TileFlags.Impassable) != 0)
							newTex = TerrainTex.Rock1;

						_vertices[x, y].Tex = newTex;
						_vertices[x + 1, y].Tex = newTex;
						_vertices[x, y + 1].Tex = newTex;
						_vertices[x + 1, y + 1].Tex = newTex;
					}
				}

				BuildMinimap(tl, br);
			}
		}
		#endregion

		#region Tracing / Ray Casting
		public RaycastResult RayCast(Ray ray, float length, int flags)
		{
			// Overloads forward with nulls for the ignore, source and target arguments they omit.
			return RayCast(ray, length, flags, null, null, null);
		}

		public RaycastResult RayCast(Ray ray, float length, int flags, TileObject ignore)
		{
			return RayCast(ray, length, flags, ignore, null, null);
		}

		/// <summary>
		/// Uses the tracer reserved for the calling thread of the main update. The tracer is
		/// configured, traced and cleaned up, and its Result is returned. Calls from other threads
		/// must use the thread-specific variants.
		/// </summary>
		public RaycastResult RayCast(Ray ray, float length, int flags, TileObject ignore, Character source, TileObject target)
		{
			_raycastTracer.Flags = flags;
			_raycastTracer.Ignore = ignore;
			_raycastTracer.Source = source;
			_raycastTracer.Target = target;
			_raycastTracer.TraceLine(ray, length);
			_raycastTracer.CleanUp();
			return _raycastTracer.Result;
		}

		/// <summary>
		/// Uses the tracer owned by the A* thread. There is no lock, so only that thread may call
		/// this.
		/// </summary>
		public RaycastResult RayCastFromAStarThread(Ray ray, float length, int flags, TileObject ignore, Character source)
		{
			_raycastTracerForAStarThread.Flags = flags;
			_raycastTracerForAStarThread.Ignore = ignore;
			_raycastTracerForAStarThread.Source = source;
			_raycastTracerForAStarThread.TraceLine(ray, length);
			_raycastTracerForAStarThread.CleanUp();
			return _raycastTracerForAStarThread.Result;
		}

		/// <summary>
		/// Monitor serialises callers, so several visible-tiles workers can share this one tracer.
		/// The lock is released in finally even if tracing throws.
		/// </summary>
		public RaycastResult RayCastFromVisibleTilesThread(Ray ray, float length, int flags, TileObject ignore, Character source)
		{
			try
			{
				Monitor.Enter(_raycastTracerForVisibleTilesThread);
				_raycastTracerForVisibleTilesThread.Flags = flags;
				_raycastTracerForVisibleTilesThread.Ignore = ignore;
				_raycastTracerForVisibleTilesThread.Source = source;
				_raycastTracerForVisibleTilesThread.TraceLine(ray, length);
				_raycastTracerForVisibleTilesThread.CleanUp();
				return _raycastTracerForVisibleTilesThread.Result;
			}
			finally
			{
				Monitor.Exit(_raycastTracerForVisibleTilesThread);
			}
		}

		/// <summary>
		/// Returns the highest height the tracer saw along the ray, or 0 when the trace left the
		/// map.
		/// </summary>
		public float GetMaxHeight(Ray ray, float length)
		{
			_maxHeightTracer.TraceLine(ray, length);
			if (!_maxHeightTracer.InBounds)
				return 0;
			return _maxHeightTracer.Result;
		}

		/// <summary>
		/// The shared passability tracer is reconfigured on each call, like RayCast.
		/// </summary>
		public bool IsPassable(Ray ray, float length, int options, Character requester, TileObject ignore)
		{
			_isPassableTracer.Options = options;
			_isPassableTracer.Requester = requester;
			_isPassableTracer.Ignore = ignore;
			_isPassableTracer.TraceLine(ray, length);
			return _isPassableTracer.Passable;
		}

		/// <summary>
		/// Returns the point the collision tracer stops at.
		/// </summary>
		public Vector3 TraceCollisions(Ray ray, float length, int options, Character requester, TileObject ignore)
		{
			_collisionTracer.Options = options;
			_collisionTracer.Requester = requester;
			_collisionTracer.Ignore = ignore;
			_collisionTracer.TraceLine(ray, length);
			return _collisionTracer.Result;
		}

		/// <summary>
		/// One tracer per query kind, created in Init and reused so ray queries do not allocate.
		/// </summary>
		TerrainRayCastTracer _raycastTracer;
		TerrainRayCastTracer _raycastTracerForAStarThread;
		TerrainRayCastTracer _raycastTracerForVisibleTilesThread;
		TerrainMaxHeightTracer _maxHeightTracer;
		TerrainIsPassableTracer _isPassableTracer;
		TerrainCollisionTracer _collisionTracer;
		/// <summary>
		/// Compared by CalcEnclosedAreas: object adds and removes advance the change frame, and
		/// each recomputation records its own frame.
		/// </summary>
		public int LastCalcEnclosedAreasFrame, LastEnclosedAreasChangedFrame;
		#endregion

		#region Miscellaneous
		//! Returns the maximum height in the given tile rect.
		public float GetMaxHeight(TerrainCoord minTile, TerrainCoord maxTile)
		{
			// Starts at float.MinValue, which is returned unchanged for an empty rectangle. Tiles
			// are not clamped, so the rectangle must lie on the map.
			float maxHeight = float.MinValue;
			for (int i = minTile.X; i <= maxTile.X; ++i)
			{
				for (int j = minTile.Y; j <= maxTile.Y; ++j)
				{
					maxHeight = Math.Max(maxHeight, GetTileMaxHeight(i, j));
				}
			}
			return maxHeight;
		}

		public float? RayCastAgainstTile(TerrainCoord tile, Ray ray, float length, out Vector3 normal)
		{
			// When nothing is hit, the normal is left facing back along the ray.
			normal = -ray.Direction;

			if (IsTileOutsideBounds(tile.X, tile.Y))
				return null;

			float dist = length;
			float? d0, d1;
			Vector3 n0, n1;

			Vector3 p0 = GetVertexPos(tile.X, tile.Y);
			Vector3 p1 = GetVertexPos(tile.X, tile.Y + 1);
			Vector3 p2 = GetVertexPos(tile.X + 1, tile.Y + 1);
			Vector3 p3 = GetVertexPos(tile.X + 1, tile.Y);

			// Tests the two triangles of the tile with the same split GetPlaneAtPos uses. The
			// nearer hit shorter than length wins.
			if (!IsTriFlipped(tile.X, tile.Y))
			{
				d0 = RayCastAgainstTriangle(p0, p1, p2, ray, out n0);
				d1 = RayCastAgainstTriangle(p2, p3, p0, ray, out n1);
			}
			else
			{
				d0 = RayCastAgainstTriangle(p0, p1, p3, ray, out n0);
				d1 = RayCastAgainstTriangle(p2, p3, p1, ray, out n1);
			}

			if (d0 != null && d0 < dist)
			{
				dist = d0.Value;
				normal = n0;
			}

			if (d1 != null && d1 < dist)
			{
				dist = d1.Value;
				normal = n1;
			}

			if (dist < length)
				return dist;
			return null;
		}

		//! Computes an intersection (with sense), against a triangle
		float? RayCastAgainstTriangle(Vector3 p0, Vector3 p1, Vector3 p2, Ray ray, out Vector3 normal)
		{
			// Intersects the ray with the triangle's plane, then tests the hit point in the XZ
			// plane. The point is inside when the three edge cross products share a sign; a zero
			// counts as inside, so hits on an edge are kept. This works for height-field
			// triangles, which never stand vertical. XNA's Ray.Intersects returns null when the
			// plane is parallel or behind the ray.
			Plane plane = new Plane(p0, p1, p2);
			normal = plane.Normal;
			float? dist = ray.Intersects(plane);
			if (dist == null)
				return null;
			Vector3 p = ray.Position + dist.Value * ray.Direction;
			float d0 = (p.Z - p0.Z) * (p1.X - p0.X) - (p1.Z - p0.Z) * (p.X - p0.X);
			float d1 = (p.Z - p1.Z) * (p2.X - p1.X) - (p2.Z - p1.Z) * (p.X - p1.X);
			float d2 = (p.Z - p2.Z) * (p0.X - p2.X) - (p0.Z - p2.Z) * (p.X - p2.X);
			if (d0 * d1 >= 0 && d0 * d2 >= 0)
				return dist;
			return null;
		}

		public void BuildVisibleTileBlocksList(BoundingFrustum frustum, ref List<TerrainCoord> visibleTileBlocksList, ref List<TileObject> visibleObjectsList)
		{
			// The quad tree does the frustum culling and fills both lists.
			_quadTree.BuildVisibleTileBlocksList(frustum, ref visibleTileBlocksList, ref visibleObjectsList);
		}

		TerrainType GetTerrainTypeForTile(int x, int y)
		{
			// The tile takes whichever corner's TerrainType has the largest numeric value. That
			// value then indexes PassableCol or ImpassableCol.
			int typeID = (int)TexToType[(int)_vertices[x, y].Tex];
			typeID = Math.Max(typeID, (int)TexToType[(int)_vertices[x + 1, y].Tex]);
			typeID = Math.Max(typeID, (int)TexToType[(int)_vertices[x , y + 1].Tex]);
			typeID = Math.Max(typeID, (int)TexToType[(int)_vertices[x + 1, y + 1].Tex]);
			return (TerrainType)typeID;
		}

		public void BuildEntireMinimap()
		{
			// Rebuilds every tile, for example after FillImpassable changed flags across the map.
			BuildMinimap(new TerrainCoord(0, 0), new TerrainCoord(_size - 1, _size - 1));
		}

		public void BuildMinimap(TerrainCoord tl, TerrainCoord br)
		{
			tl = TerrainCoord.Max(tl, new TerrainCoord(0, 0));
			br = TerrainCoord.Min(br, new TerrainCoord(Size - 1, Size - 1));

			for (int i = tl.X; i <= br.X; ++i)
			{
				for (int j = tl.Y; j <= br.Y; ++j)
				{
					TerrainType terrType = GetTerrainTypeForTile(i, j);

					// Each tile gets its base colour from its type and passability.
					_minimap[i + j * _size] = IsImpassableRaw(i, j) ? ImpassableCol[(int)terrType] : PassableCol[(int)terrType];

					List<TileObject> objects = _lookupSquares[i / LookupSquareSize, j / LookupSquareSize].Objects;
					if (objects != null)
					{
						TerrainCoord tile = new TerrainCoord(i, j);
						foreach (TileObject to in objects)
						{
							// The first non-character object covering the tile with a non-zero
							// alpha MapColor overrides it. Objects with a fully transparent colour
							// let the terrain show through.
							if (!(to is Character) && tile.IsWithinBounds(to.GetMinTile(), to.GetMaxTile()))
							{
								Color col = to.MapColor;
								if (col.A != 0)
								{
									_minimap[i + j * _size] = col;
									break;
								}
							}
						}
					}
				}
			}

			// The buffer is uploaded later by UpdateMinimapTexIfNeeded, so repeated rebuilds
			// within a frame cost one upload.
			_minimapTexDirty = true;
		}

		public void UpdateMinimapTexIfNeeded()
		{
			if (_minimapTexDirty)
			{
				// XNA refuses SetData on a texture that is bound to the device, so the first eight
				// texture slots are cleared before uploading.
				for (int i = 0; i < 8; ++i)
					GameImpl.Instance.GraphicsDevice.Textures[i] = null;
				_minimapTex.SetData<Color>(_minimap);
				_minimapTexDirty = false;
			}
		}

		#endregion
	}
}
