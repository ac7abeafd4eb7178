using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System;


namespace CoreLib
{
	/// <summary>
	/// Skeleton data. Bone arrays are indexed by bone number, and SkeletonHierarchy[i] is the
	/// parent of bone i.
	/// </summary>
	public class SkinningData
	{
		public SkinningData(Dictionary<string, AnimationClip> animationClips,
			List<Matrix> bindPose, List<Matrix> absoluteBindPose, List<Matrix> inverseBindPose, List<int> skeletonHierarchy,List<string> boneNames)
		{
			AnimationClips = animationClips;
      BindPose = bindPose.ToArray();
      AbsoluteBindPose = absoluteBindPose.ToArray();
			InverseAbsoluteBindPose = inverseBindPose.ToArray();
      SkeletonHierarchy = skeletonHierarchy.ToArray();
			BoneNames = boneNames.ToArray();
			BoneLastDescendants = new int[skeletonHierarchy.Count];

			// Assumes depth-first bone order: each parent comes before its children, and a bone's
			// descendants follow it as one contiguous run. For parents [-1, 0, 1, 0], bone 1's
			// last descendant is 2 and bone 0's is 3.
			for (int boneIndex = 0; boneIndex < skeletonHierarchy.Count; ++boneIndex)
			{
				int lastChildIndex = boneIndex + 1;
				while (lastChildIndex < skeletonHierarchy.Count)
				{
					// If lastChild's parent is boneIndex then go to next lastChild.
					int parentBone = skeletonHierarchy[lastChildIndex];
					// Walks up the parent chain and stops at boneIndex or at bone 0. Without the
					// stop at 0, the walk from a root child would read past the root.
					while (parentBone != boneIndex && parentBone != 0)
					{
						parentBone = skeletonHierarchy[parentBone];
					}

					// lastChild is not a descendant of boneIndex so we have the 
					// highest lastChild.
					if (parentBone != boneIndex)
					{
						break;
					}

					// lastChild is a descendant of boneIndex, so test the next lastChild.
					++lastChildIndex;
				}

				// A bone with no descendants gets its own index.
				BoneLastDescendants[boneIndex] = lastChildIndex - 1;
			}
		}

		/// <summary>
		/// Used for serialization.  Not intended to be called by user code.
		/// </summary>
		SkinningData() { }

		[ContentSerializer]
    public Dictionary<string, AnimationClip> AnimationClips        { get; private set; }
		[ContentSerializer]
    public Matrix[]                          BindPose              { get; private set; } // Relative to parent
		[ContentSerializer]
    public Matrix[]                          AbsoluteBindPose      { get; private set; }
		[ContentSerializer]
    public Matrix[]                          InverseAbsoluteBindPose     { get; private set; }
		[ContentSerializer]
    public int[]                             SkeletonHierarchy     { get; private set; }// Parent index
		[ContentSerializer]
    public int[]                             BoneLastDescendants   { get; private set; }
		[ContentSerializer]
    public string[]                          BoneNames             { get; private set; }
	}
}
