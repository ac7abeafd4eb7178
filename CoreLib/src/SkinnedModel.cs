using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace CoreLib
{
	/// <summary>
	/// Holds a whole skeleton pose for each keyframe, not per-bone keys.
	/// </summary>
	public class AnimationClip
	{
		public AnimationClip(TimeSpan duration, List<AnimationFrame> frames)
		{
			// Keeps the list passed in, not a copy, so later changes by the caller show here.
			Frames = frames;
			Duration = duration;
		}

		/// <summary>
		/// Used for serialization.  Not intended to be called by user code.
		/// </summary>
		AnimationClip() { }

		/// <summary>
		/// Total length of the animation.
		/// </summary>
		[ContentSerializer]
		public TimeSpan Duration { get; private set; }	
	
		/// <summary>
		/// All the keyframes in the animation, ordered by time.
		/// </summary>
		[ContentSerializer]
		public List<AnimationFrame> Frames { get; private set; }
	}

	
	/// <summary>
	/// BoneTransforms holds one matrix per bone, indexed the same way as SkinningData's arrays.
	/// </summary>
	public class AnimationFrame
	{
		public AnimationFrame(Matrix[] boneTransforms, TimeSpan time)
		{
			// Keeps the array passed in, not a copy.
			BoneTransforms = boneTransforms;
			Time = time;
		}

		/// <summary>
		/// Used for serialization.  Not intended to be called by user code.
		/// </summary>
		AnimationFrame() { }

		[ContentSerializer]
		public Matrix[] BoneTransforms { get; private set; }
		[ContentSerializer]
		public TimeSpan Time { get; private set; }	// Time at which the frame occurs

	}
}
