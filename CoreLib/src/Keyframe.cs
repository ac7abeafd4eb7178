using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System;

namespace CoreLib
{
    /// <summary>
    /// Represents the animation data for an individual bone.
    /// </summary>
    public class Keyframe
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            // Bone indexes the SkinningData bone arrays.
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        /// <summary>
        /// Used for serialization. Not intended to be called by user code.
        /// </summary>
        Keyframe() { }
      
        /// <summary>
        /// Gets the index of the target bone that is animated by this keyframe.
        /// </summary>
        [ContentSerializer]
        public int Bone { get; private set; }

        /// <summary>
        /// Gets the time offset from the start of the animation to this keyframe.
        /// </summary>
        [ContentSerializer]
        public TimeSpan Time { get; private set; }

        /// <summary>
        /// Gets the bone transform for this keyframe.
        /// </summary>
        [ContentSerializer]
        public Matrix Transform { get; private set; }
    }
}
