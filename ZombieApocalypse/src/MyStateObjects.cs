/*
 * Shared XNA blend states for custom drawing. Each keeps the destination alpha, because alpha uses
 * Zero for the source and One for the destination.
 */
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	class MyStateObjects
	{
        /// <summary>
        /// Ordinary colour blending: with source alpha 0.25, the result is 25% source and 75%
        /// existing colour.
        /// </summary>
        public static BlendState NonPremultipliedNoAlpha = new BlendState()
		{
			AlphaBlendFunction = BlendFunction.Add,
			AlphaSourceBlend = Blend.Zero,
			AlphaDestinationBlend = Blend.One,
			ColorBlendFunction = BlendFunction.Add,
			ColorSourceBlend = Blend.SourceAlpha,
			ColorDestinationBlend = Blend.InverseSourceAlpha
		};

		/// <summary>
		/// Adds source colour scaled by its alpha onto the existing colour, so overlapping draws
		/// brighten.
		/// </summary>
		public static BlendState AdditiveColState = new BlendState()
		{
			AlphaBlendFunction = BlendFunction.Add,
			AlphaSourceBlend = Blend.Zero,
			AlphaDestinationBlend = Blend.One,
			ColorBlendFunction = BlendFunction.Add,
			ColorSourceBlend = Blend.SourceAlpha,
			ColorDestinationBlend = Blend.One
		};

        /// <summary>
        /// No colour channel is written on any of the four render targets, so draws can only affect
        /// depth-stencil.
        /// </summary>
        public static BlendState ZOnlyBlendState = new BlendState
        {
            ColorWriteChannels = ColorWriteChannels.None,
            ColorWriteChannels1 = ColorWriteChannels.None,
            ColorWriteChannels2 = ColorWriteChannels.None,
            ColorWriteChannels3 = ColorWriteChannels.None,
            ColorBlendFunction = BlendFunction.Add,
            ColorSourceBlend = Blend.Zero,
            ColorDestinationBlend = Blend.One,
            AlphaBlendFunction = BlendFunction.Add,
            AlphaSourceBlend = Blend.Zero,
            AlphaDestinationBlend = Blend.One
        };
	}
}
