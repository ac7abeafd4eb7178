/*
 * Stores up to fifteen animation wrappers indexed by variation and returns a filled one, falling
 * back when the requested slot is empty.
 */
using System;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	public class AnimationType
	{
		public AnimationType()
		{
		}

		/// <summary>
		/// An empty slot from 10 to 13 first falls back to slot 9: asking for 12 with 12 empty and
		/// 9 filled returns slot 9. Otherwise the search walks upward from Default to the first
		/// filled slot, so at least one slot at or after Default must be filled or indexing runs
		/// past the array.
		/// </summary>
		public AnimationWrapper Get(AnimationVariation variation)
		{
			if (this.Variations[(int)variation] == null)
			{
				if ((int)variation > 9 && (int)variation < 14 && this.Variations[9] != null)
				{
					return this.Variations[9];
				}
				variation = AnimationVariation.Default;
				while (this.Variations[(int)variation] == null)
				{
					variation += 1;
				}
			}
			return this.Variations[(int)variation];
		}

		public AnimationWrapper[] Variations = new AnimationWrapper[15];

		private static Random Rand = new Random();
	}
}
