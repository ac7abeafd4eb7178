/*
 * Simulates a character's body after a hit or death as 26 point particles, which are integrated
 * each frame and then pulled back into shape by joint, distance, angle and terrain constraints.
 * Init must run once before any instance is built, because it fills the bone maps and the static
 * constraint lists from the bind pose, and each instance sizes its per-constraint strength arrays
 * from those lists. Update accumulates gravity and hit forces, integrates, relaxes the constraints
 * for a fixed number of iterations, recentres the particles under the owner and decides when the
 * owner recovers or lies prone. UpdateAnimFromRagdoll then turns the particle positions into bone
 * transforms in the owner's animation pose.
 */
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace ZombieApocalypse
{
	public class ParticleRagdoll
	{
		/// <summary>
		/// Indexed by LimbId, with 26 entries. Each entry names the skeleton bone a particle
		/// follows, plus an optional local offset that lets several particles share one bone.
		/// </summary>
		private static RagdollLimbBoneOffset[] RagdollLimbsToBones;
		/// <summary>
		/// Reverse map from bone index (58 bones) to limb index, or -1 when no particle follows
		/// that bone. Only limbs without an offset are entered, so a bone shared by an offset
		/// particle still maps to its own unoffset particle.
		/// </summary>
		private static int[] BonesToRagdollLimbs;

		/// <summary>
		/// One particle per LimbId, using the same indexing as RagdollLimbsToBones.
		/// </summary>
		private RagdollParticle[] _particles = new RagdollParticle[26];

		/// <summary>
		/// Per-instance scale factors for each static constraint's bounds, kept parallel to the
		/// static lists by index. The lists' Count is read at construction, so Init must already
		/// have run or these arrays are empty.
		/// </summary>
		private RagdollConstraintStrength[] _angleConstraintsStrength = new RagdollConstraintStrength[AngleConstraints.Count];
		private RagdollConstraintStrength[] _distanceConstraintsStrength = new RagdollConstraintStrength[DistanceConstraints.Count];

		/// <summary>
		/// Shared by every ragdoll and filled by Init. Each call to Init appends to these lists;
		/// nothing here clears them.
		/// </summary>
		private static List<RagdollJoint> Joints = new List<RagdollJoint>();
		private static List<RagdollAngleConstraint> AngleConstraints = new List<RagdollAngleConstraint>();
		private static List<RagdollDistanceConstraint> DistanceConstraints = new List<RagdollDistanceConstraint>();
		private static Vector3 Gravity = new Vector3(0, -9.8f, 0);
		/// <summary>
		/// Relaxation passes per frame. Half of this value (5) is also the use count a bound must
		/// exceed in one frame before it is loosened.
		/// </summary>
		private static int NumIterations = 10;
		/// <summary>
		/// Clearance kept between each particle and the terrain tile height.
		/// </summary>
		private static float ParticleRadius = 0.125f;
		/// <summary>
		/// Multiplied into a lower-bound strength, which lowers the minimum by 1% each frame the
		/// bound is overused. The upper factor raises the maximum by 1% instead, so both loosen the
		/// constraint.
		/// </summary>
		private static float ConstraintLowerBoundWeakenFactor = 0.99f;
		private static float ConstraintUpperBoundWeakenFactor = 1.01f;

		private static TimeSpan RecoverTime = TimeSpan.FromSeconds(1);      // How long a living owner stays ragdolled before recovering
		private static TimeSpan MaxRagdollTime = TimeSpan.FromSeconds(10);  // How long before we give up waiting for the ragdoll to come to rest

		/// <summary>
		/// Number of Update calls during which a hit force keeps being added to the particles it
		/// struck.
		/// </summary>
		private static int HitForceFrames = 5;

		/// <summary>
		/// Scratch list shared by all instances and cleared at the start of each ApplyHitForce
		/// call.
		/// </summary>
		private static List<int> _hitParticleIndices = new List<int>();

		private Character Owner = null;

		/// <summary>
		/// Session time at construction. Update compares the time elapsed since then with
		/// RecoverTime and MaxRagdollTime.
		/// </summary>
		private TimeSpan CreationTime;

		/// <summary>
		/// Builds the static tables from the bind pose of AnimationManager's skinning data, so that
		/// data must be loaded first. The order matters: the limb-to-bone map must exist before any
		/// Setup call, because those calls read it to measure rest distances.
		/// </summary>
		public static void Init(GraphicsDevice graphicsDevice, ContentManager content)
		{
			RagdollLimbsToBones = new RagdollLimbBoneOffset[26];
			RagdollLimbsToBones[(int)LimbId.Pelvis] = new RagdollLimbBoneOffset(Bone.pelvis);
			RagdollLimbsToBones[(int)LimbId.Torso] = new RagdollLimbBoneOffset(Bone.spine2);
			RagdollLimbsToBones[(int)LimbId.TorsoLeft] = new RagdollLimbBoneOffset(Bone.spine2, new Vector3(-0.15f, 0, 0));
			RagdollLimbsToBones[(int)LimbId.TorsoRight] = new RagdollLimbBoneOffset(Bone.spine2, new Vector3(0.15f, 0, 0));
			RagdollLimbsToBones[(int)LimbId.Collar] = new RagdollLimbBoneOffset(Bone.neck);
			RagdollLimbsToBones[(int)LimbId.Head] = new RagdollLimbBoneOffset(Bone.head);
			RagdollLimbsToBones[(int)LimbId.CalfLeft] = new RagdollLimbBoneOffset(Bone.upperleg_L);
			RagdollLimbsToBones[(int)LimbId.CalfRight] = new RagdollLimbBoneOffset(Bone.upperleg_R);
			RagdollLimbsToBones[(int)LimbId.KneeLeft] = new RagdollLimbBoneOffset(Bone.knee_L);
			RagdollLimbsToBones[(int)LimbId.KneeRight] = new RagdollLimbBoneOffset(Bone.knee_R);
			RagdollLimbsToBones[(int)LimbId.KneeLeftInner] = new RagdollLimbBoneOffset(Bone.knee_L, new Vector3(0.1f, 0, 0));
			RagdollLimbsToBones[(int)LimbId.KneeRightInner] = new RagdollLimbBoneOffset(Bone.knee_R, new Vector3(-0.1f, 0f, 0));
			RagdollLimbsToBones[(int)LimbId.ShoulderLeft] = new RagdollLimbBoneOffset(Bone.shoulder_L);
			RagdollLimbsToBones[(int)LimbId.ShoulderRight] = new RagdollLimbBoneOffset(Bone.shoulder_R);
			RagdollLimbsToBones[(int)LimbId.ElbowLeft] = new RagdollLimbBoneOffset(Bone.elbow_L);
			RagdollLimbsToBones[(int)LimbId.ElbowRight] = new RagdollLimbBoneOffset(Bone.elbow_R);
			RagdollLimbsToBones[(int)LimbId.ElbowLeftInner] = new RagdollLimbBoneOffset(Bone.elbow_L, new Vector3(0, 0, -0.1f));
			RagdollLimbsToBones[(int)LimbId.ElbowRightInner] = new RagdollLimbBoneOffset(Bone.elbow_R, new Vector3(0, 0, -0.1f));
			RagdollLimbsToBones[(int)LimbId.FootLeft] = new RagdollLimbBoneOffset(Bone.foot_L);
			RagdollLimbsToBones[(int)LimbId.FootRight] = new RagdollLimbBoneOffset(Bone.foot_R);
			RagdollLimbsToBones[(int)LimbId.FootLeftInner] = new RagdollLimbBoneOffset(Bone.foot_L, new Vector3(-0.1f, 0, 0));
			RagdollLimbsToBones[(int)LimbId.FootRightInner] = new RagdollLimbBoneOffset(Bone.foot_R, new Vector3(0.1f, 0, 0));
			RagdollLimbsToBones[(int)LimbId.HandLeft] = new RagdollLimbBoneOffset(Bone.hand_L);
			RagdollLimbsToBones[(int)LimbId.HandRight] = new RagdollLimbBoneOffset(Bone.hand_R);
			RagdollLimbsToBones[(int)LimbId.HandLeftInner] = new RagdollLimbBoneOffset(Bone.hand_L, new Vector3(0, 0, -0.1f));
			RagdollLimbsToBones[(int)LimbId.HandRightInner] = new RagdollLimbBoneOffset(Bone.hand_R, new Vector3(0, 0, -0.1f));

			// Fill every bone with -1 first, so bones that no particle follows read as unmapped in
			// CalcBoneTransform.
			BonesToRagdollLimbs = new int[58];
			for (int i = 0; i < 58; ++i)
			{
				BonesToRagdollLimbs[i] = -1;
			}

			for (int i = 0; i < 26; ++i)
			{
				if (!RagdollLimbsToBones[i].HasOffset)
				{
					Bone boneIndex = RagdollLimbsToBones[i].Bone;
					BonesToRagdollLimbs[(int)boneIndex] = i;
				}
			}

			// Standard distance constraints allow 90%–110% of the bind-pose distance, as cross
			// braces that stop each body section from shearing.
			float lower = 0.9f;
			float upper = 1.1f;

			SetupJoint(LimbId.Pelvis, LimbId.Torso);
			SetupJoint(LimbId.Pelvis, LimbId.CalfLeft);
			SetupJoint(LimbId.Pelvis, LimbId.CalfRight);
			SetupJoint(LimbId.CalfLeft, LimbId.TorsoLeft);
			SetupJoint(LimbId.CalfRight, LimbId.TorsoRight);
			SetupDistanceConstraint(LimbId.Pelvis, LimbId.TorsoLeft, lower, upper);
			SetupDistanceConstraint(LimbId.Pelvis, LimbId.TorsoRight, lower, upper);
			SetupDistanceConstraint(LimbId.Torso, LimbId.CalfLeft, lower, upper);
			SetupDistanceConstraint(LimbId.Torso, LimbId.CalfRight, lower, upper);

			SetupJoint(LimbId.Torso, LimbId.Collar);
			SetupJoint(LimbId.Torso, LimbId.TorsoLeft);
			SetupJoint(LimbId.Torso, LimbId.TorsoRight);
			SetupJoint(LimbId.TorsoLeft, LimbId.ShoulderLeft);
			SetupJoint(LimbId.TorsoRight, LimbId.ShoulderRight);
			SetupDistanceConstraint(LimbId.Torso, LimbId.ShoulderLeft, lower, upper);
			SetupDistanceConstraint(LimbId.Torso, LimbId.ShoulderRight, lower, upper);
			SetupDistanceConstraint(LimbId.Collar, LimbId.TorsoLeft, lower, upper);
			SetupDistanceConstraint(LimbId.Collar, LimbId.TorsoRight, lower, upper);

			SetupJoint(LimbId.Collar, LimbId.Head);
			SetupJoint(LimbId.Collar, LimbId.ShoulderLeft);
			SetupJoint(LimbId.Collar, LimbId.ShoulderRight);
			SetupJoint(LimbId.Head, LimbId.ShoulderLeft);
			SetupJoint(LimbId.Head, LimbId.ShoulderRight);
			SetupJoint(LimbId.ShoulderLeft, LimbId.ElbowLeft);
			SetupJoint(LimbId.ShoulderRight, LimbId.ElbowRight);
			SetupJoint(LimbId.TorsoLeft, LimbId.ElbowLeftInner);
			SetupJoint(LimbId.TorsoRight, LimbId.ElbowRightInner);
			SetupJoint(LimbId.ElbowLeft, LimbId.ElbowLeftInner);
			SetupJoint(LimbId.ElbowRight, LimbId.ElbowRightInner);
			SetupDistanceConstraint(LimbId.ShoulderLeft, LimbId.ElbowLeftInner, lower, upper);
			SetupDistanceConstraint(LimbId.ShoulderRight, LimbId.ElbowRightInner, lower, upper);
			SetupDistanceConstraint(LimbId.TorsoLeft, LimbId.ElbowLeft, lower, upper);
			SetupDistanceConstraint(LimbId.TorsoRight, LimbId.ElbowRight, lower, upper);

			SetupJoint(LimbId.ElbowLeft, LimbId.HandLeft);
			SetupJoint(LimbId.ElbowRight, LimbId.HandRight);
			SetupJoint(LimbId.ElbowLeftInner, LimbId.HandLeftInner);
			SetupJoint(LimbId.ElbowRightInner, LimbId.HandRightInner);
			SetupJoint(LimbId.HandLeft, LimbId.HandLeftInner);
			SetupJoint(LimbId.HandRight, LimbId.HandRightInner);
			SetupDistanceConstraint(LimbId.ElbowLeft, LimbId.HandLeftInner, lower, upper);
			SetupDistanceConstraint(LimbId.ElbowRight, LimbId.HandRightInner, lower, upper);
			SetupDistanceConstraint(LimbId.ElbowLeftInner, LimbId.HandLeft, lower, upper);
			SetupDistanceConstraint(LimbId.ElbowRightInner, LimbId.HandRight, lower, upper);

			SetupJoint(LimbId.CalfLeft, LimbId.KneeLeft);
			SetupJoint(LimbId.CalfRight, LimbId.KneeRight);
			SetupJoint(LimbId.Pelvis, LimbId.KneeLeftInner);
			SetupJoint(LimbId.Pelvis, LimbId.KneeRightInner);
			SetupJoint(LimbId.KneeLeft, LimbId.KneeLeftInner);
			SetupJoint(LimbId.KneeRight, LimbId.KneeRightInner);
			SetupDistanceConstraint(LimbId.CalfLeft, LimbId.KneeLeftInner, lower, upper);
			SetupDistanceConstraint(LimbId.CalfRight, LimbId.KneeRightInner, lower, upper);
			SetupDistanceConstraint(LimbId.Pelvis, LimbId.KneeLeft, lower, upper);
			SetupDistanceConstraint(LimbId.Pelvis, LimbId.KneeRight, lower, upper);

			SetupJoint(LimbId.KneeLeft, LimbId.FootLeft);
			SetupJoint(LimbId.KneeRight, LimbId.FootRight);
			SetupJoint(LimbId.KneeLeftInner, LimbId.FootLeftInner);
			SetupJoint(LimbId.KneeRightInner, LimbId.FootRightInner);
			SetupJoint(LimbId.FootLeft, LimbId.FootLeftInner);
			SetupJoint(LimbId.FootRight, LimbId.FootRightInner);
			SetupDistanceConstraint(LimbId.KneeLeft, LimbId.FootLeftInner, lower, upper);
			SetupDistanceConstraint(LimbId.KneeRight, LimbId.FootRightInner, lower, upper);
			SetupDistanceConstraint(LimbId.KneeLeftInner, LimbId.FootLeft, lower, upper);
			SetupDistanceConstraint(LimbId.KneeRightInner, LimbId.FootRight, lower, upper);

			// The arguments are two pivot/limb pairs and the allowed range between the two
			// directions. float.MaxValue leaves the upper side open, and the optional last
			// argument is the bias (default 0.5) that splits the correction between the two limbs.
			SetupAngleConstraint(LimbId.Pelvis, LimbId.CalfLeft, LimbId.Pelvis, LimbId.CalfRight, 150, float.MaxValue);
			SetupAngleConstraint(LimbId.Pelvis, LimbId.CalfLeft, LimbId.Pelvis, LimbId.Torso, 60, 120);
			SetupAngleConstraint(LimbId.Pelvis, LimbId.CalfRight, LimbId.Pelvis, LimbId.Torso, 60, 120);
			SetupAngleConstraint(LimbId.Torso, LimbId.TorsoLeft, LimbId.Torso, LimbId.TorsoRight, 150, float.MaxValue);
			// Here B and its pivot are both Torso, so the B direction has zero length.
			// SatisfyConstraints skips any constraint whose direction is shorter than its epsilon.
			SetupAngleConstraint(LimbId.Torso, LimbId.TorsoLeft, LimbId.Torso, LimbId.Torso, 60, 120);
			SetupAngleConstraint(LimbId.Torso, LimbId.TorsoRight, LimbId.Torso, LimbId.Torso, 60, 120);
			SetupAngleConstraint(LimbId.Collar, LimbId.ShoulderLeft, LimbId.Collar, LimbId.ShoulderRight, 150, float.MaxValue);
			SetupAngleConstraint(LimbId.Collar, LimbId.ShoulderLeft, LimbId.Collar, LimbId.Torso, 60, 120);
			SetupAngleConstraint(LimbId.Collar, LimbId.ShoulderRight, LimbId.Collar, LimbId.Torso, 60, 120);
			SetupAngleConstraint(LimbId.KneeLeft, LimbId.CalfLeft, LimbId.KneeLeft, LimbId.FootLeft, 30, float.MaxValue, 1);
			SetupAngleConstraint(LimbId.KneeRight, LimbId.CalfRight, LimbId.KneeRight, LimbId.FootRight, 30, float.MaxValue, 1);
			SetupAngleConstraint(LimbId.KneeLeft, LimbId.CalfLeft, LimbId.KneeLeftInner, LimbId.FootLeft, 30, float.MaxValue, 1);
			SetupAngleConstraint(LimbId.KneeRight, LimbId.CalfRight, LimbId.KneeRightInner, LimbId.FootRight, 30, float.MaxValue, 1);
			SetupAngleConstraint(LimbId.ElbowLeft, LimbId.ShoulderLeft, LimbId.ElbowLeft, LimbId.HandLeft, 30, float.MaxValue, 1);
			SetupAngleConstraint(LimbId.ElbowRight, LimbId.ShoulderRight, LimbId.ElbowRight, LimbId.HandRight, 30, float.MaxValue, 1);
			SetupAngleConstraint(LimbId.ElbowLeft, LimbId.ShoulderLeft, LimbId.ElbowLeftInner, LimbId.HandLeft, 30, float.MaxValue, 1);
			SetupAngleConstraint(LimbId.ElbowRight, LimbId.ShoulderRight, LimbId.ElbowRightInner, LimbId.HandRight, 30, float.MaxValue, 1);

			// A bias of 1 puts the whole correction on the second limb, so the first limb is not
			// rotated.
			SetupAngleConstraint(LimbId.Pelvis, LimbId.Torso, LimbId.Pelvis, LimbId.KneeLeftInner, 90, float.MaxValue, 1);
			SetupAngleConstraint(LimbId.Pelvis, LimbId.Torso, LimbId.Pelvis, LimbId.KneeRightInner, 90, float.MaxValue, 1);
			SetupAngleConstraint(LimbId.CalfLeft, LimbId.TorsoLeft, LimbId.CalfLeft, LimbId.KneeLeft, 90, float.MaxValue, 1);
			SetupAngleConstraint(LimbId.CalfRight, LimbId.TorsoRight, LimbId.CalfRight, LimbId.KneeRight, 90, float.MaxValue, 1);

			// Minimum-only distance limits (upper bound float.MaxValue) keep parts such as head
			// and torso from folding into each other while letting them move apart.
			SetupDistanceConstraint(LimbId.Head, LimbId.Torso, 0.75f, float.MaxValue);
			SetupDistanceConstraint(LimbId.Pelvis, LimbId.Collar, 0.85f, float.MaxValue);

			SetupDistanceConstraint(LimbId.CalfLeft, LimbId.ShoulderLeft, 0.85f, float.MaxValue);
			SetupDistanceConstraint(LimbId.CalfRight, LimbId.ShoulderRight, 0.85f, float.MaxValue);

			SetupDistanceConstraint(LimbId.ShoulderRight, LimbId.ElbowLeft, 0.75f, float.MaxValue, 1);
			SetupDistanceConstraint(LimbId.TorsoRight, LimbId.ElbowLeftInner, 0.75f, float.MaxValue, 1);
			SetupDistanceConstraint(LimbId.ShoulderLeft, LimbId.ElbowRight, 0.75f, float.MaxValue, 1);
			SetupDistanceConstraint(LimbId.TorsoLeft, LimbId.ElbowRightInner, 0.75f, float.MaxValue, 1);
		}

		/// <summary>
		/// Records a rigid link whose rest length is the distance between the two particles'
		/// bind-pose positions. Each offset is transformed by its bone's absolute bind matrix, so
		/// the rest length is for an unscaled character; SatisfyJointLengthConstraints multiplies
		/// it by the owner's scale.
		/// </summary>
		private static void SetupJoint(LimbId particleIndex0, LimbId particleIndex1)
		{
			var skinningData = AnimationManager.Instance.SkinningData;
			Matrix[] absoluteBindPose = skinningData.AbsoluteBindPose;
			Vector3 pos0 = Vector3.Transform(RagdollLimbsToBones[(int)particleIndex0].Offset, absoluteBindPose[(int)RagdollLimbsToBones[(int)particleIndex0].Bone]);
			Vector3 pos1 = Vector3.Transform(RagdollLimbsToBones[(int)particleIndex1].Offset, absoluteBindPose[(int)RagdollLimbsToBones[(int)particleIndex1].Bone]);
			Joints.Add(new RagdollJoint(particleIndex0, particleIndex1, (pos0 - pos1).Length()));
		}

		private static void SetupAngleConstraint(LimbId pivotA, LimbId a, LimbId pivotB, LimbId b, float minAngle, float maxAngle)
		{
			SetupAngleConstraint(pivotA, a, pivotB, b, minAngle, maxAngle, 0.5f);
		}

		private static void SetupAngleConstraint(LimbId pivotA, LimbId a, LimbId pivotB, LimbId b, float minAngle, float maxAngle, float bias)
		{
			AngleConstraints.Add(new RagdollAngleConstraint(pivotA, a, pivotB, b, minAngle, maxAngle, bias));
		}

		private static void SetupDistanceConstraint(LimbId a, LimbId b, float minDistAsFractionOfBindPoseDist, float maxDistAsFractionOfBindPoseDist)
		{
			SetupDistanceConstraint(a, b, minDistAsFractionOfBindPoseDist, maxDistAsFractionOfBindPoseDist, 0.5f);
		}

		/// <summary>
		/// Turns fractional limits into absolute ones. For example, with a bind distance of 0.4 and
		/// fractions 0.9/1.1, the limits are 0.36 and 0.44. An upper fraction of float.MaxValue is
		/// stored unmultiplied so it stays an open bound rather than overflowing.
		/// </summary>
		private static void SetupDistanceConstraint(LimbId a, LimbId b, float minDistAsFractionOfBindPoseDist, float maxDistAsFractionOfBindPoseDist, float bias)
		{
			Matrix[] absoluteBindPose = AnimationManager.Instance.SkinningData.AbsoluteBindPose;
			Vector3 aPos = Vector3.Transform(RagdollLimbsToBones[(int)a].Offset, absoluteBindPose[(int)RagdollLimbsToBones[(int)a].Bone]);
			Vector3 bPos = Vector3.Transform(RagdollLimbsToBones[(int)b].Offset, absoluteBindPose[(int)RagdollLimbsToBones[(int)b].Bone]);
			float bindDist = (bPos - aPos).Length();
			DistanceConstraints.Add(new RagdollDistanceConstraint(a, b, minDistAsFractionOfBindPoseDist * bindDist, maxDistAsFractionOfBindPoseDist < float.MaxValue ? maxDistAsFractionOfBindPoseDist * bindDist : float.MaxValue, bias));
		}

		/// <summary>
		/// Places each particle where its bone currently is in the owner's live animation, so the
		/// ragdoll starts from the pose the character was in.
		/// </summary>
		public ParticleRagdoll(Character owner)
		{
			Owner = owner;

			CreationTime = Session.Instance.Time;

			for (int i = 0; i < _angleConstraintsStrength.Length; ++i)
			{
				_angleConstraintsStrength[i].LowerBoundStrength = 1.0f;
				_angleConstraintsStrength[i].UpperBoundStrength = 1.0f;
			}

			for (int i = 0; i < _distanceConstraintsStrength.Length; ++i)
			{
				_distanceConstraintsStrength[i].LowerBoundStrength = 1.0f;
				_distanceConstraintsStrength[i].UpperBoundStrength = 1.0f;
			}

			Matrix[] worldTransforms = owner.AnimationPlayer.GetWorldTransforms();

			for (int i = 0; i < _particles.Length; ++i)
			{
				Bone boneIndex = RagdollLimbsToBones[i].Bone;
				// The limb offset is scaled by the character's scale before the bone's world
				// transform is applied, and the owner's ModelWorld is applied after it.
				Matrix worldPose = Matrix.CreateTranslation(RagdollLimbsToBones[i].Offset * Owner.Appearance.Scale) * worldTransforms[(int)boneIndex];
				worldPose *= owner.ModelWorld;
				_particles[i] = new RagdollParticle(worldPose.Translation);
			}

			// Recentres the particles under the owner and gives the owner a ragdoll bounding box
			// straight away, before the first Update.
			UpdateOwnerBoundingBox();
		}

		public Vector3 GetPosition(LimbId limb)
		{
			return _particles[(int)limb].Pos;
		}

		/// <summary>
		/// Adds gravity to every particle. A particle also gets its stored hit force for as long as
		/// its frame counter is positive, and the counter drops by one each call, so a hit acts for
		/// HitForceFrames updates.
		/// </summary>
		private void AccumulateForces()
		{
			for (int i = 0; i < _particles.Length; i++)
			{
				_particles[i].ForceAccumulator += Gravity;
				if (_particles[i].HitForceFramesLeft > 0)
				{
					_particles[i].ForceAccumulator += _particles[i].HitForce;
					--_particles[i].HitForceFramesLeft;
				}
			}
		}

		private void Verlet(float dts)
		{
			for (int i = 0; i < _particles.Length; i++)
			{
				_particles[i].Verlet(dts);
			}
		}

		/// <summary>
		/// Builds an orientation frame for a limb from its neighbouring particles. Only the limbs
		/// in the switch are handled; CalcBoneTransform calls this only for those. The direction to
		/// the "parent" particle becomes the matrix's Up row, a side vector from left/right or
		/// backward neighbours becomes Right, and their cross product becomes Backward. Translation
		/// is the particle's world position.
		/// </summary>
		private Matrix CalcBoneTransformWithoutParent(LimbId limbId)
		{
			LimbId parentIndex = LimbId.Invalid;

			LimbId leftIndex = LimbId.Invalid;
			LimbId rightIndex = LimbId.Invalid;
			LimbId forwardIndex = LimbId.Invalid;
			LimbId backwardIndex = LimbId.Invalid;

			switch (limbId)
			{
				case LimbId.Pelvis:
					leftIndex = LimbId.CalfLeft;
					rightIndex = LimbId.CalfRight;
					parentIndex = LimbId.Torso;
					break;
				case LimbId.Torso:
					leftIndex = LimbId.TorsoLeft;
					rightIndex = LimbId.TorsoRight;
					parentIndex = LimbId.Collar;
					break;
				case LimbId.Collar:
					leftIndex = LimbId.ShoulderLeft;
					rightIndex = LimbId.ShoulderRight;
					parentIndex = LimbId.Head;
					break;
				case LimbId.ShoulderLeft:
					parentIndex = LimbId.ElbowLeft;
					backwardIndex = LimbId.TorsoLeft;
					break;
				case LimbId.ShoulderRight:
					parentIndex = LimbId.ElbowRight;
					backwardIndex = LimbId.TorsoRight;
					break;
				case LimbId.ElbowLeft:
					parentIndex = LimbId.HandLeft;
					backwardIndex = LimbId.ElbowLeftInner;
					break;
				case LimbId.ElbowRight:
					parentIndex = LimbId.HandRight;
					backwardIndex = LimbId.ElbowRightInner;
					break;
				case LimbId.CalfLeft:
					parentIndex = LimbId.KneeLeft;
					rightIndex = LimbId.Pelvis;
					break;
				case LimbId.CalfRight:
					parentIndex = LimbId.KneeRight;
					leftIndex = LimbId.Pelvis;
					break;
				case LimbId.KneeLeft:
					parentIndex = LimbId.FootLeft;
					rightIndex = LimbId.KneeLeftInner;
					break;
				case LimbId.KneeRight:
					parentIndex = LimbId.FootRight;
					leftIndex = LimbId.KneeRightInner;
					break;
			}

			Vector3 pos = _particles[(int)limbId].Pos;
			// SafeNormalize's second argument is the direction used when the difference is too
			// short to normalise, so two coincident particles still give a usable axis.
			Vector3 forward = MathUtil.SafeNormalize(_particles[(int)parentIndex].Pos - pos, Vector3.Up);
			Vector3 left = Vector3.Zero;
			Vector3 right = Vector3.Zero;
			Vector3 up = Vector3.Zero;
			Vector3 down = Vector3.Zero;

			if (leftIndex != LimbId.Invalid)
			{
				left = MathUtil.SafeNormalize(_particles[(int)leftIndex].Pos - pos, Owner.World.Left);
			}
			if (rightIndex != LimbId.Invalid)
			{
				right = MathUtil.SafeNormalize(_particles[(int)rightIndex].Pos - pos, Owner.World.Right);
			}
			if (forwardIndex != LimbId.Invalid)
			{
				up = MathUtil.SafeNormalize(_particles[(int)forwardIndex].Pos - pos, Owner.World.Forward);
			}
			if (backwardIndex != LimbId.Invalid)
			{
				down = MathUtil.SafeNormalize(_particles[(int)backwardIndex].Pos - pos, Owner.World.Backward);
			}

			if (leftIndex != LimbId.Invalid || rightIndex != LimbId.Invalid)
			{
				// With both side neighbours, the two cross products point the same way for a
				// symmetric pose, so lerping at 0.5 averages them. Right is then rebuilt from
				// forward and up, so the frame's axes are taken from crossed vectors rather than
				// from the raw neighbour directions.
				if (leftIndex != LimbId.Invalid && rightIndex != LimbId.Invalid)
				{
					up = MathUtil.SafeNormalize(Vector3.Lerp(Vector3.Cross(forward, left), Vector3.Cross(right, forward), 0.5f), Owner.Forward);
				}
				else if (leftIndex != LimbId.Invalid)
				{
					up = MathUtil.SafeNormalize(Vector3.Cross(forward, left), Owner.Forward);
				}
				else if (rightIndex != LimbId.Invalid)
				{
					up = MathUtil.SafeNormalize(Vector3.Cross(right, forward), Owner.Forward);
				}
				right = Vector3.Cross(forward, up);
			}

			// Limbs with a backward neighbour (shoulders and elbows) use it as the reference
			// instead: right comes from crossing it with forward, and up from right and forward.
			if (backwardIndex != LimbId.Invalid)
			{
				right = MathUtil.SafeNormalize(Vector3.Cross(down, forward), Owner.World.Right);
				up = Vector3.Cross(right, forward);
			}

			Matrix result = Matrix.Identity;
			result.Right = right;
			result.Up = forward;
			result.Backward = up;
			result.Translation = pos;

			return result;
		}

		/// <summary>
		/// Runs NumIterations passes of terrain, angle, distance and joint-length projection, in
		/// that order, so the joint lengths get the last word in each pass. It also counts how
		/// often each bound was hit; after the passes, a bound that fired in more than half of them
		/// (6 or more of 10) is loosened for later frames, and the counters are reset.
		/// </summary>
		private void SatisfyConstraints()
		{
			Matrix worldInv = Matrix.Invert(Owner.ModelWorld);

			for (int iteration = 0; iteration < NumIterations; ++iteration)
			{
				SatisfyTerrainConstraints();

				for (int i = 0; i < AngleConstraints.Count; ++i)
				{
					RagdollAngleConstraint constraint = AngleConstraints[i];

					Vector3 pivotA = _particles[(int)constraint.PivotA].Pos;
					Vector3 pivotB = _particles[(int)constraint.PivotB].Pos;
					Vector3 a = _particles[(int)constraint.A].Pos;
					Vector3 b = _particles[(int)constraint.B].Pos;

					Vector3 am = a - pivotA;
					Vector3 bm = b - pivotB;
					float aLength = am.Length();
					float bLength = bm.Length();

					// Avoid NaNs when we don't have enough precision
					const float epsilon = 0.0001f;
					// A near-zero direction cannot be normalised, so the constraint is skipped for
					// this pass.
					if (aLength < epsilon || bLength < epsilon) continue;

					am /= aLength;
					bm /= bLength;

					float dot = Vector3.Dot(am, bm);
					// Clamping the dot product keeps rounding from pushing it outside [-1, 1],
					// where Acos would return NaN.
					float angle = (float)Math.Acos(MathHelper.Clamp(dot, -1, 1));

					float lowerBound, upperBound;
					// The stored limits are scaled by this ragdoll's strength factors, which start
					// at 1 and only change when a bound is repeatedly hit.
					lowerBound = constraint.MinAngle * _angleConstraintsStrength[i].LowerBoundStrength;
					upperBound = constraint.MaxAngle * _angleConstraintsStrength[i].UpperBoundStrength;

					float amount;
					if (angle < lowerBound)
					{
						amount = lowerBound;
						if (angle < lowerBound - 0.00001f)
						{
							++_angleConstraintsStrength[i].LowerBoundUseCountThisFrame;
						}
					}
					else if (angle > upperBound)
					{
						amount = upperBound;
						if (angle > upperBound - 0.00001f)
						{
							++_angleConstraintsStrength[i].UpperBoundUseCountThisFrame;
						}
					}
					else
					{
						continue;
					}

					// The signed amount needed to bring the angle back to the violated limit.
					float action = amount - angle;

					// Both directions rotate about their common normal. When they are parallel the
					// cross product vanishes, and Up is used as the axis instead.
					Vector3 axis = Vector3.Cross(bm, am);
					float axisLen = axis.Length();
					if (axisLen < 0.0001f)
						axis = Vector3.Up;
					else
						axis /= axisLen;

					// The correction is split by Bias and applied in opposite senses to the two
					// directions. With the default 0.5 each side turns half the way; with a bias
					// of 1 only B moves. The original lengths are restored afterwards, so only the
					// angle changes.
					Vector3 aImp = Vector3.TransformNormal(am, Matrix.CreateFromAxisAngle(axis, action * (1 - constraint.Bias)));
					Vector3 bImp = Vector3.TransformNormal(bm, Matrix.CreateFromAxisAngle(axis, -action * constraint.Bias));

					_particles[(int)constraint.A].Pos = pivotA + aImp * aLength;
					_particles[(int)constraint.B].Pos = pivotB + bImp * bLength;
				}

				// Approximate distance constraints using Romero & Casas 2008
				for (int i = 0; i < DistanceConstraints.Count; ++i)
				{
					RagdollDistanceConstraint constraint = DistanceConstraints[i];

					// Scale by character scale to compensate for the fact our limits are assuming a default scale character
					float minDist = constraint.MinDist * Owner.Appearance.Scale * _distanceConstraintsStrength[i].LowerBoundStrength;
					float maxDist = constraint.MaxDist * Owner.Appearance.Scale * _distanceConstraintsStrength[i].UpperBoundStrength;

					Vector3 a = _particles[(int)constraint.A].Pos;
					Vector3 b = _particles[(int)constraint.B].Pos;
					Vector3 deltaPos = b - a;
					float distSquared = deltaPos.LengthSquared();

					float clamped, length;
					// Squared distances are compared first, so the square root is only taken when
					// a bound is violated.
					if (distSquared < minDist * minDist)
					{
						clamped = minDist;
						length = (float)Math.Sqrt(distSquared);
						if (length < minDist - 0.00001f)
						{
							++_distanceConstraintsStrength[i].LowerBoundUseCountThisFrame;
						}
					}
					else if (distSquared > maxDist * maxDist)
					{
						clamped = maxDist;
						length = (float)Math.Sqrt(distSquared);
						if (length > maxDist - 0.00001f)
						{
							++_distanceConstraintsStrength[i].UpperBoundUseCountThisFrame;
						}
					}
					else
					{
						continue;
					}
					// With almost coincident particles there is no direction to push along, so a
					// tiny random offset is used and redrawn until it is long enough.
					while (length < 0.00001f)
					{
						// We don't have enough precision to get a decent direction, sprinkle a little random in there
						deltaPos = MathUtil.RandomVec3() * 0.001f;
						length = deltaPos.Length();
					}

					// The fraction of the separation that is wrong. For example, with length 2 and
					// limit 1.5 it is 0.25; with bias 0.5, A moves 0.25 towards B and B moves 0.25
					// towards A, which leaves them exactly 1.5 apart.
					float multDot = (length - clamped) / length;
					_particles[(int)constraint.A].Pos += deltaPos * multDot * (1 - constraint.Bias);
					_particles[(int)constraint.B].Pos -= deltaPos * multDot * constraint.Bias;
				}

				SatisfyJointLengthConstraints();
			}

			// With 10 iterations this is 5, so a bound must have fired at least 6 times in this
			// frame to be loosened.
			int halfIterations = NumIterations / 2;
			for (int i = 0; i < _angleConstraintsStrength.Length; ++i)
			{
				if (_angleConstraintsStrength[i].LowerBoundUseCountThisFrame > halfIterations)
				{
					_angleConstraintsStrength[i].LowerBoundStrength *= ConstraintLowerBoundWeakenFactor;
				}
				if (_angleConstraintsStrength[i].UpperBoundUseCountThisFrame > halfIterations)
				{
					_angleConstraintsStrength[i].UpperBoundStrength *= ConstraintUpperBoundWeakenFactor;
				}
				_angleConstraintsStrength[i].LowerBoundUseCountThisFrame = 0;
				_angleConstraintsStrength[i].UpperBoundUseCountThisFrame = 0;
			}
			for (int i = 0; i < _distanceConstraintsStrength.Length; ++i)
			{
				if (_distanceConstraintsStrength[i].LowerBoundUseCountThisFrame > halfIterations)
				{
					_distanceConstraintsStrength[i].LowerBoundStrength *= ConstraintLowerBoundWeakenFactor;
				}
				if (_distanceConstraintsStrength[i].UpperBoundUseCountThisFrame > halfIterations)
				{
					_distanceConstraintsStrength[i].UpperBoundStrength *= ConstraintUpperBoundWeakenFactor;
				}
				_distanceConstraintsStrength[i].LowerBoundUseCountThisFrame = 0;
				_distanceConstraintsStrength[i].UpperBoundUseCountThisFrame = 0;
			}
		}

		/// <summary>
		/// Lifts any particle below the terrain tile height plus ParticleRadius up to that height.
		/// OnGround is only ever set here, never cleared, so once a particle touches ground it
		/// stays flagged.
		/// </summary>
		private void SatisfyTerrainConstraints()
		{
			Terrain terrain = Terrain.Instance;

			for (int i = 0; i < _particles.Length; i++)
			{
				Vector3 pos = _particles[i].Pos;
				float groundHeight = terrain.GetTileHeightAtPos(pos.X, pos.Z) + ParticleRadius;

				_particles[i].OnGround = _particles[i].OnGround || pos.Y <= groundHeight;
				pos.Y = Math.Max(pos.Y, groundHeight);

				_particles[i].Pos = pos;
			}
		}

		/// <summary>
		/// Moves each joint's two particles equally towards the rest length, scaled by the owner's
		/// scale. For example, with a separation of 1.2 and a rest length of 1.0, the factor is 1/6
		/// and each end moves 0.1, which restores 1.0. Joints are handled one after another, so
		/// later joints can disturb earlier ones; the outer iterations make up for this.
		/// </summary>
		private void SatisfyJointLengthConstraints()
		{
			for (int i = 0; i < Joints.Count; i++)
			{
				RagdollJoint joint = Joints[i];
				Vector3 deltaPos = _particles[(int)joint.ParticleIndex1].Pos - _particles[(int)joint.ParticleIndex0].Pos;
				// Despite the name, this holds the plain length of the separation, which the next
				// lines divide by.
				float distSquared = deltaPos.Length();
				while (distSquared < 0.0001f)
				{
					// We don't have enough precision to get a decent direction, sprinkle a little random in there
					deltaPos = MathUtil.RandomVec3() * 0.001f;
					distSquared = deltaPos.Length();
				}

				float multSquared = ((distSquared - joint.RestDist * Owner.Appearance.Scale) / distSquared); // Scale by the character's scale to compensate for the fact our joint distances are assuming a default scale character
				_particles[(int)joint.ParticleIndex0].Pos += deltaPos * (multSquared * 0.5f);
				_particles[(int)joint.ParticleIndex1].Pos -= deltaPos * (multSquared * 0.5f);
			}
		}

		/// <summary>
		/// The order matters: forces must be accumulated before integration, and constraints must
		/// be satisfied before the bounding box is rebuilt from the final particle positions.
		/// </summary>
		public void Update()
		{
			AccumulateForces();
			Verlet(GameImpl.FrameTime);
			SatisfyConstraints();
			UpdateOwnerBoundingBox();

			TimeSpan timeRagdolling = Session.Instance.Time - CreationTime;
			// A living owner always gets up once RecoverTime has passed, whether or not the body
			// has settled.
			if (Owner.Alive && timeRagdolling >= RecoverTime)
			{
				Owner.RecoverFromRagdoll();
			}
			else if (IsAtRest(0.1f) || timeRagdolling >= MaxRagdollTime)
			{
				if (Owner.Alive)
				{
					Owner.RecoverFromRagdoll();
				}
				else if (ParticlePhysicsManager.RagdollSleep)
				{
					Owner.AnimationPlayer.SetProne();
				}
			}
		}

		/// <summary>
		/// The tolerance is a speed: it is multiplied by the frame time to give the largest
		/// movement per frame. For example, 0.1 at a frame time of 0.016 allows 0.0016 per
		/// particle. Every particle's step since the last frame must be within it.
		/// </summary>
		public bool IsAtRest(float tolerance)
		{
			tolerance *= GameImpl.FrameTime;
			float lengthSquaredTolerance = tolerance * tolerance;
			for (int i = 0; i < _particles.Length; i++)
			{
				if ((_particles[i].Pos - _particles[i].OldPos).LengthSquared() > lengthSquaredTolerance)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Builds an axis-aligned box around all particles and clamps it to the terrain's X/Z
		/// extent. It then shifts the whole ragdoll horizontally so the box centre sits on the
		/// owner's position. The box's vertical range is widened to include the ground height under
		/// that centre before it is given to the owner.
		/// </summary>
		public void UpdateOwnerBoundingBox()
		{
			BoundingBox box = new BoundingBox(_particles[0].Pos, _particles[0].Pos);
			for (int i = 1; i < _particles.Length; i++)
			{
				BoundingBox particleBox = new BoundingBox(_particles[i].Pos, _particles[i].Pos);
				box = BoundingBox.CreateMerged(box, particleBox);
			}

			// Clip to terrain
			Terrain terrain = Terrain.Instance;
			box.Min = Vector3.Max(box.Min, new Vector3(-terrain.HalfSize, float.MinValue, -terrain.HalfSize));
			box.Max = Vector3.Max(box.Max, new Vector3(-terrain.HalfSize, float.MinValue, -terrain.HalfSize));
			box.Min = Vector3.Min(box.Min, new Vector3(terrain.HalfSize, float.MaxValue, terrain.HalfSize));
			box.Max = Vector3.Min(box.Max, new Vector3(terrain.HalfSize, float.MaxValue, terrain.HalfSize));

			Vector3 centerPoint = (box.Min + box.Max) * 0.5f;
			Vector3 posDelta = centerPoint - Owner.Position;
			posDelta.Y = 0;
			// MoveParticles shifts both the current and the previous positions, so this recentring
			// adds no velocity to the particles. The horizontal shift is instead passed to the
			// owner as X/Z velocity below.
			MoveParticles(-posDelta);
			centerPoint -= posDelta;
			box.Min -= posDelta;
			box.Max -= posDelta;

			centerPoint.Y = terrain.GetTileHeightAtPos(centerPoint.X, centerPoint.Z);
			box.Max.Y = Math.Max(centerPoint.Y, box.Max.Y);
			box.Min.Y = Math.Min(centerPoint.Y, box.Min.Y);

			Owner.SetBoundingBoxFromRagdoll(centerPoint, box);
			Owner.AddVelocityXZ(MathUtil.ToXZ(posDelta), false);
		}

		/// <summary>
		/// Moving Pos and OldPos together translates the body without changing the per-frame
		/// displacement the particles carry.
		/// </summary>
		public void MoveParticles(Vector3 dir)
		{
			for (int i = 0; i < _particles.Length; i++)
			{
				_particles[i].Pos += dir;
				_particles[i].OldPos += dir;
			}
		}

		/// <summary>
		/// Sets OldPos so that the next Pos − OldPos equals vel times the frame time. Any motion
		/// the particles had before is replaced, not added to.
		/// </summary>
		public void SetVel(Vector3 vel)
		{
			for (int i = 0; i < _particles.Length; i++)
			{
				// NOTE: The .OldPos member is basically the same as velocity. If you modify Pos, and compare with OldPos, the magnitude of the difference will basically be velocity.
				_particles[i].OldPos = _particles[i].Pos - vel * GameImpl.FrameTime;
			}
		}

		/// <summary>
		/// Picks every particle within radius of hitPos, or only the closest particle if none is
		/// that near. The force is divided evenly among the picked particles, so three particles
		/// hit by a force F get F/3 each. The share is then applied for HitForceFrames updates; a
		/// new hit on a particle replaces its old force rather than adding to it.
		/// </summary>
		public void ApplyHitForce(float radius, Vector3 hitPos, Vector3 force)
		{
			int closestParticleIndex = Int32.MaxValue;
			float closestDistSq = float.MaxValue;
			_hitParticleIndices.Clear();
			for (int i = 0; i < _particles.Length; ++i)
			{
				float distSq = (_particles[i].Pos - hitPos).LengthSquared();
				if (distSq < closestDistSq)
				{
					closestParticleIndex = i;
					closestDistSq = distSq;
				}

				if (distSq <= radius * radius)
				{
					_hitParticleIndices.Add(i);
				}
			}

			if (_hitParticleIndices.Count == 0)
			{
				_hitParticleIndices.Add(closestParticleIndex);
			}

			for (int i = 0; i < _hitParticleIndices.Count; ++i)
			{
				int index = _hitParticleIndices[i];
				_particles[index].HitForce = force / _hitParticleIndices.Count;
				_particles[index].HitForceFramesLeft = HitForceFrames;
			}
		}

		/// <summary>
		/// Computes one bone's model-space transform. Bones with their own particle-built frame
		/// (torso, collar, pelvis, shoulders, elbows, calves, knees) come straight from the
		/// particles. spine1 and spine3 keep their bind-pose orientation relative to the parent,
		/// rotated so they point at the current Collar or Torso particle. Every other bone keeps
		/// its bind pose relative to its already updated parent.
		/// </summary>
		private Matrix CalcBoneTransform(int i, Matrix parentTransform, Matrix toModelSpace)
		{
			SkinningData skinningData = AnimationManager.Instance.SkinningData;

			int limbIndex = BonesToRagdollLimbs[i];

			Matrix originalTransform = skinningData.BindPose[i] * parentTransform;
			// A bone that has a particle takes that particle's position converted into model
			// space; otherwise it keeps the translation from its bind pose under the parent.
			Vector3 translate = limbIndex != -1 ? Vector3.Transform(_particles[limbIndex].Pos, toModelSpace) : originalTransform.Translation;

			int alterParticle = -1;
			Matrix tempTransform = Matrix.Identity;
			switch ((LimbId)limbIndex)
			{
				case LimbId.ShoulderLeft:
					return CalcBoneTransformWithoutParent(LimbId.ShoulderLeft) * toModelSpace;
				case LimbId.ShoulderRight:
					return CalcBoneTransformWithoutParent(LimbId.ShoulderRight) * toModelSpace;
				case LimbId.ElbowLeft:
					return CalcBoneTransformWithoutParent(LimbId.ElbowLeft) * toModelSpace;
				case LimbId.ElbowRight:
					return CalcBoneTransformWithoutParent(LimbId.ElbowRight) * toModelSpace;
				case LimbId.CalfLeft:
					return CalcBoneTransformWithoutParent(LimbId.CalfLeft) * toModelSpace;
				case LimbId.CalfRight:
					return CalcBoneTransformWithoutParent(LimbId.CalfRight) * toModelSpace;
				case LimbId.KneeLeft:
					return CalcBoneTransformWithoutParent(LimbId.KneeLeft) * toModelSpace;
				case LimbId.KneeRight:
					return CalcBoneTransformWithoutParent(LimbId.KneeRight) * toModelSpace;
				case LimbId.Collar:
					return CalcBoneTransformWithoutParent(LimbId.Collar) * toModelSpace;
				case LimbId.Torso:
					return CalcBoneTransformWithoutParent(LimbId.Torso) * toModelSpace;
				case LimbId.Pelvis:
					return CalcBoneTransformWithoutParent(LimbId.Pelvis) * toModelSpace;
				default:
					switch ((Bone)i)
					{
						case Bone.spine1:
							alterParticle = (int)LimbId.Collar; break;
						case Bone.spine3:
							alterParticle = (int)LimbId.Torso; break;
					}

					// Measures the rotation between where the target particle would be in the bind
					// pose and where it is now, both seen from this bone, and applies it to the
					// bone's orientation about its own origin. The angle comes from Asin of the
					// cross product's length.
					if (alterParticle != -1)
					{
						Vector3 current = Vector3.Transform(_particles[alterParticle].Pos, toModelSpace);
						Vector3 point = (skinningData.BindPose[(int)RagdollLimbsToBones[alterParticle].Bone] * tempTransform * originalTransform).Translation;
						originalTransform.Translation = translate;
						Vector3 n = Vector3.Normalize(point - translate);
						Vector3 to = MathUtil.SafeNormalize(current - translate, n);
						Vector3 rd = Vector3.Cross(n, to);
						float sinAngle = rd.Length();
						// When the two directions are almost parallel there is no reliable
						// rotation axis, so the bind-pose orientation is returned at the new
						// translation.
						if (Math.Abs(sinAngle) < 0.001f)
							return originalTransform;
						float angle = (float)Math.Asin(MathHelper.Clamp(sinAngle, -1, 1));
						rd /= sinAngle;
						Matrix result = skinningData.BindPose[i] * parentTransform;
						result.Translation = Vector3.Zero;
						result *= Matrix.CreateFromAxisAngle(rd, angle);
						result.Translation = translate;
						return result;
					}
					else
					{
						return originalTransform;
					}
			}
		}

		/// <summary>
		/// Overwrites the 58 transforms in the owner's animation player with ragdoll-derived ones.
		/// A bone reads the new transform of its parent only when the parent has a lower index than
		/// the bone itself.
		/// </summary>
		public void UpdateAnimFromRagdoll()
		{
			Matrix toModelSpace = Matrix.Invert(Owner.ModelWorld);

			Matrix[] transforms = Owner.AnimationPlayer.GetWorldTransforms();
			SkinningData skinningData = AnimationManager.Instance.SkinningData;
			for (int i = 0; i < 58; ++i)
			{
				int parentIndex = skinningData.SkeletonHierarchy[i];
				Matrix parentTransform = parentIndex != -1 ? transforms[parentIndex] : Matrix.Identity;
				transforms[i] = CalcBoneTransform(i, parentTransform, toModelSpace);
			}
		}

		#region Debug rendering

		/// <summary>
		/// Debug view that draws each joint as a cyan line between its particles and each particle
		/// as a small yellow box, with depth testing off.
		/// </summary>
		public void Draw(GraphicsDevice graphicsDevice)
		{
			// Joints
			Camera camera = Session.Instance.GameCamera.Camera;
			DebugGraphics.StartDrawLines(graphicsDevice, camera.ViewProj, DepthStencilState.None);
			for (int i = 0; i < Joints.Count; i++)
			{
				RagdollJoint joint = Joints[i];
				Vector3 pos0 = _particles[(int)joint.ParticleIndex0].Pos;
				Vector3 pos1 = _particles[(int)joint.ParticleIndex1].Pos;
				DebugGraphics.DrawLine(graphicsDevice, pos0, pos1, Color.Cyan);
			}

			// Particles
			for (int i = 0; i < _particles.Length; i++)
			{
				DebugGraphics.DrawBox(graphicsDevice, _particles[i].Pos, new Vector3(0.01f, 0.01f, 0.01f), Color.Yellow);
			}
			DebugGraphics.EndDrawLines(graphicsDevice);
		}

		#endregion
	}
}
