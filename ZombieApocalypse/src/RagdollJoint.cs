/*
 * Plain data records for ragdoll setup, keyed by LimbId: a fixed-length link between two limbs,
 * angle and distance limits that carry a bias value, and a limb-to-bone binding with an optional
 * offset.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using CoreLib;

namespace ZombieApocalypse
{
    public struct RagdollJoint
    {
        public LimbId ParticleIndex0;
        public LimbId ParticleIndex1;
        public float RestDist;

        public RagdollJoint(LimbId particleIndex0, LimbId particleIndex1, float restDist) { ParticleIndex0 = particleIndex0; ParticleIndex1 = particleIndex1; RestDist = restDist; }
    }

    public struct RagdollAngleConstraint
    {
        public LimbId PivotA;
        public LimbId PivotB;
        public LimbId A;
        public LimbId B;
        public float MinAngle;
        public float MaxAngle;
        public float Bias;

        /// <summary>
        /// The parameters come in the order pivotA, a, pivotB, b, which is not the field order.
        /// Angles are given in degrees and stored in radians, so 90 becomes about 1.5708.
        /// </summary>
        public RagdollAngleConstraint(LimbId pivotA, LimbId a, LimbId pivotB, LimbId b, float minAngle, float maxAngle, float bias) { PivotA = pivotA; PivotB = pivotB; A = a; B = b; MinAngle = MathHelper.ToRadians(minAngle); MaxAngle = MathHelper.ToRadians(maxAngle); Bias = bias; }
    }

    public struct RagdollDistanceConstraint
    {
        public LimbId A;
        public LimbId B;
        public float MinDist;
        public float MaxDist;
        public float Bias;

        /// <summary>
        /// MinDist and MaxDist bound a range; the constructor does not check that min ≤ max.
        /// </summary>
        public RagdollDistanceConstraint(LimbId a, LimbId b, float minDist, float maxDist, float bias) { A = a; B = b; MinDist = minDist; MaxDist = maxDist; Bias = bias; }
    }

    public struct RagdollLimbBoneOffset
    {
        public Bone Bone;
        public Vector3 Offset;
        /// <summary>
        /// Set only by the second constructor, so an explicit zero offset can be told apart from no
        /// offset.
        /// </summary>
        public bool HasOffset;

        public RagdollLimbBoneOffset(Bone bone) { Bone = bone; Offset = Vector3.Zero; HasOffset = false; }
        public RagdollLimbBoneOffset(Bone bone, Vector3 offset) { Bone = bone; Offset = offset; HasOffset = true; }
    }
}
