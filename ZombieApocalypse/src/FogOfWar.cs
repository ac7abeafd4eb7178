using System;
using System.Collections.Generic;
using System.Threading;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Which terrain tiles the player's side can see now and which it has ever seen. Each
	/// VisibleTilesCache (one per character that reveals the map) adds a reference to every tile it
	/// sees and removes it again when it recalculates or goes away; a tile is visible while it has
	/// references, and explored once it has had any. Tex holds one texel per tile for the
	/// renderers: red 255 visible, 128 explored, 0 never seen. Only explored tiles are saved.
	/// </summary>
	public class FogOfWar : IReflectable
	{
		/// <summary>
		/// False shows the whole map (the cheat menu's reveal map).
		/// </summary>
		public static bool DebugFogOfWarEnabled = true;

		const byte VisibleValue = 255;
		const byte ExploredValue = 128;

		static GraphicsDevice _graphicsDevice;

		public List<VisibleTilesCache> VisibleTilesCaches = new List<VisibleTilesCache>();
		public Texture2D AllVisibleTex;

		int _size;
		int[] _refs;
		bool[] _explored;
		Color[] _texData;
		Texture2D _tex;

		// Tiles changed since the texture was last filled; guarded by _dirtyLock.
		object _dirtyLock = new object();
		bool _dirty;
		int _dirtyMinX, _dirtyMinY, _dirtyMaxX, _dirtyMaxY;

		public FogOfWar(Terrain terrain)
		{
			_size = terrain.Size;
			_refs = new int[_size * _size];
			_explored = new bool[_size * _size];
			_texData = new Color[_size * _size];
		}

		public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
		{
			_graphicsDevice = graphicsDevice;
		}

		public static void UnloadContent()
		{
			_graphicsDevice = null;
		}

		public static void SetDebugFogOfWarEnabled(bool enabled)
		{
			DebugFogOfWarEnabled = enabled;
		}

		/// <summary>
		/// The per-tile texture, brought up to date with the tiles changed since the last use.
		/// </summary>
		public Texture2D Tex
		{
			get
			{
				UpdateTexture();
				return _tex;
			}
		}

		/// <summary>
		/// Creates the textures; explored tiles loaded by Reflect start out drawn as explored.
		/// </summary>
		public void Init()
		{
			for (int i = 0; i < _texData.Length; ++i)
				_texData[i] = new Color((int)(_refs[i] > 0 ? VisibleValue : _explored[i] ? ExploredValue : (byte)0), 0, 0, 255);

			GraphicsDevice graphicsDevice = _graphicsDevice ?? (GameImpl.Instance != null ? GameImpl.Instance.GraphicsDevice : null);
			if (graphicsDevice == null)
				return;

			if (_tex == null && _size > 0)
			{
				_tex = new Texture2D(graphicsDevice, _size, _size, false, SurfaceFormat.Color);
				_tex.SetData(_texData);
			}
			if (AllVisibleTex == null)
			{
				AllVisibleTex = new Texture2D(graphicsDevice, 1, 1, false, SurfaceFormat.Color);
				AllVisibleTex.SetData(new Color[] { new Color((int)VisibleValue, 0, 0, 255) });
			}
			lock (_dirtyLock)
				_dirty = false;
		}

		public void Dispose()
		{
			if (_tex != null)
			{
				_tex.Dispose();
				_tex = null;
			}
			if (AllVisibleTex != null)
			{
				AllVisibleTex.Dispose();
				AllVisibleTex = null;
			}
			VisibleTilesCaches.Clear();
		}

		/// <summary>
		/// Explored tiles, 32 to an int.
		/// </summary>
		public void Reflect(Reflector reflector)
		{
			int count = (_explored.Length + 31) / 32;
			reflector.Add(ref count);
			for (int i = 0; i < count; ++i)
			{
				int bits = 0;
				if (!reflector.IsDeserialising)
				{
					for (int b = 0; b < 32; ++b)
					{
						int tile = i * 32 + b;
						if (tile < _explored.Length && _explored[tile])
							bits |= 1 << b;
					}
				}
				reflector.Add(ref bits);
				if (reflector.IsDeserialising)
				{
					for (int b = 0; b < 32; ++b)
					{
						int tile = i * 32 + b;
						if (tile < _explored.Length)
							_explored[tile] = (bits & (1 << b)) != 0;
					}
				}
			}
		}

		bool InBounds(int x, int y)
		{
			return x >= 0 && y >= 0 && x < _size && y < _size;
		}

		#region References from the visible tile caches
		/// <summary>
		/// A cache sees the tile. Safe to call from the cache's worker thread.
		/// </summary>
		public void AddVisibleTileRef(int x, int y)
		{
			if (!InBounds(x, y))
				return;
			int index = x + y * _size;
			if (Interlocked.Increment(ref _refs[index]) == 1)
			{
				_explored[index] = true;
				SetTexel(x, y, VisibleValue);
			}
		}

		/// <summary>
		/// A cache no longer sees the tile. Safe to call from the cache's worker thread.
		/// </summary>
		public void RemoveVisibleTileRef(int x, int y)
		{
			if (!InBounds(x, y))
				return;
			int index = x + y * _size;
			if (Interlocked.Decrement(ref _refs[index]) <= 0)
			{
				_refs[index] = 0;
				SetTexel(x, y, ExploredValue);
			}
		}

		void SetTexel(int x, int y, byte value)
		{
			lock (_dirtyLock)
			{
				_texData[x + y * _size].R = value;
				if (!_dirty)
				{
					_dirty = true;
					_dirtyMinX = _dirtyMaxX = x;
					_dirtyMinY = _dirtyMaxY = y;
				}
				else
				{
					_dirtyMinX = Math.Min(_dirtyMinX, x);
					_dirtyMinY = Math.Min(_dirtyMinY, y);
					_dirtyMaxX = Math.Max(_dirtyMaxX, x);
					_dirtyMaxY = Math.Max(_dirtyMaxY, y);
				}
			}
		}

		/// <summary>
		/// Copies the changed rectangle into the texture. Runs on the drawing thread, when a
		/// renderer asks for Tex.
		/// </summary>
		void UpdateTexture()
		{
			if (_tex == null)
				return;

			Color[] rect;
			Rectangle bounds;
			lock (_dirtyLock)
			{
				if (!_dirty)
					return;
				bounds = new Rectangle(_dirtyMinX, _dirtyMinY, _dirtyMaxX - _dirtyMinX + 1, _dirtyMaxY - _dirtyMinY + 1);
				rect = new Color[bounds.Width * bounds.Height];
				for (int y = 0; y < bounds.Height; ++y)
					Array.Copy(_texData, bounds.X + (bounds.Y + y) * _size, rect, y * bounds.Width, bounds.Width);
				_dirty = false;
			}
			_tex.SetData(0, bounds, rect, 0, rect.Length);
		}
		#endregion

		#region Queries
		public bool IsTileVisible(int x, int y)
		{
			return InBounds(x, y) && _refs[x + y * _size] > 0;
		}

		public bool IsTileExplored(int x, int y)
		{
			return InBounds(x, y) && _explored[x + y * _size];
		}

		public bool IsAnyTileInRectVisible(TerrainCoord min, TerrainCoord max)
		{
			for (int y = min.Y; y <= max.Y; ++y)
			{
				for (int x = min.X; x <= max.X; ++x)
				{
					if (IsTileVisible(x, y))
						return true;
				}
			}
			return false;
		}

		public bool IsAnyTileInRectExplored(TerrainCoord min, TerrainCoord max)
		{
			for (int y = min.Y; y <= max.Y; ++y)
			{
				for (int x = min.X; x <= max.X; ++x)
				{
					if (IsTileExplored(x, y))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A cheaper test for large objects: only the four corner tiles are looked at.
		/// </summary>
		public bool IsAnyTileInRectCornersExplored(TerrainCoord min, TerrainCoord max)
		{
			return IsTileExplored(min.X, min.Y) || IsTileExplored(max.X, min.Y)
				|| IsTileExplored(min.X, max.Y) || IsTileExplored(max.X, max.Y);
		}
		#endregion
	}
}
