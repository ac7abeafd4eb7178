/*
 * Stores a tile's TileFlags as one byte, with SetFlag setting a bit through OR or clearing it
 * through an AND-NOT mask.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using CoreLib;

namespace ZombieApocalypse
{
	public struct TerrainTile
	{
		public byte Flags;

		public void SetFlag(TileFlags flag, bool on)
		{
			if (on) { Flags |= (byte)flag; } else { Flags &= (byte)~(byte)flag; }
		}
	}
}
