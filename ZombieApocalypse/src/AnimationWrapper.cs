using System;
using System.Collections.Generic;
using CoreLib;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// One animation as the game plays it: a clip of the base animation model's SkinningData with
	/// its playback settings and events. It can hold two extra clips that a blend amount of 1 or -1
	/// reaches (aiming up and down), and for layered (upper-body) play only the bones under
	/// RootBoneForLayeredAnims are written.
	/// </summary>
	public class AnimationWrapper
	{
		public string Name;
		public bool Looped;
		public bool BlendPaused;
		/// <summary>True when the clip is not in the animation data; the bind pose plays instead.</summary>
		public bool PlaceHolder;
		/// <summary>The pelvis travel in the clip moves the character instead of the pose.</summary>
		public bool AnimationDrivenMovement;
		public double Speed;
		public TimeSpan Duration;
		public int FrameCount;
		public Bone RootBoneForLayeredAnims;
		public List<AnimationEvent> Events = new List<AnimationEvent>();

		readonly bool _ignorePelvisXZMovement;
		readonly AnimationClip _clip;
		readonly AnimationClip _clip1;
		readonly AnimationClip _clipMinus1;

		public AnimationWrapper(bool looped, bool ignorePelvisXZMovement, double speed, bool blendPaused, string name, string clip1Name, string clipMinus1Name, Bone rootBoneForLayeredAnims)
		{
			this.Looped = looped;
			this._ignorePelvisXZMovement = ignorePelvisXZMovement;
			this.Speed = speed;
			this.BlendPaused = blendPaused;
			this.Name = name;
			this.RootBoneForLayeredAnims = rootBoneForLayeredAnims;

			Dictionary<string, AnimationClip> clips = AnimationManager.Instance.SkinningData.AnimationClips;
			if (!clips.TryGetValue(name, out this._clip)) {
				this._clip = clips["BindPose"];
				this.PlaceHolder = true;
			}
			if (clip1Name != null) {
				clips.TryGetValue(clip1Name, out this._clip1);
			}
			if (clipMinus1Name != null) {
				clips.TryGetValue(clipMinus1Name, out this._clipMinus1);
			}
			this.Duration = this._clip.Duration;
			this.FrameCount = this._clip.Frames.Count;
		}

		/// <summary>
		/// The bone transforms (relative to their parents) of a frame. A positive blend moves the
		/// pose towards the first extra clip, a negative one towards the second.
		/// </summary>
		public void GetBonesForFrame(int frame, float blend, Matrix[] boneTransforms, bool layered)
		{
			int first = 0;
			int last = boneTransforms.Length - 1;
			if (layered) {
				first = (int)this.RootBoneForLayeredAnims;
				last = AnimationManager.Instance.GetBoneLastDescendant(first);
			}
			Matrix[] bones = this._clip.Frames[frame].BoneTransforms;
			AnimationClip other = (blend > 0f) ? this._clip1 : ((blend < 0f) ? this._clipMinus1 : null);
			Matrix[] otherBones = null;
			if (other != null) {
				// The extra clip is sampled at the same point of its own length.
				int otherFrame = Math.Min(frame * other.Frames.Count / Math.Max(1, this.FrameCount), other.Frames.Count - 1);
				otherBones = other.Frames[otherFrame].BoneTransforms;
			}
			int count = Math.Min(last + 1, Math.Min(boneTransforms.Length, bones.Length));
			for (int i = first; i < count; i++) {
				boneTransforms[i] = (otherBones != null) ? MathUtil.Slerp(bones[i], otherBones[i], Math.Abs(blend)) : bones[i];
			}

			int pelvis = (int)Bone.pelvis;
			if (this._ignorePelvisXZMovement && pelvis >= first && pelvis < count) {
				// The pelvis keeps the ground position it has in the first frame; only its height
				// moves.
				Vector3 start = this.GetPelvisModelPos(0);
				Vector3 now = Vector3.Transform(boneTransforms[pelvis].Translation, BasicModelObject.FBXToModelSpaceTransform);
				now.X = start.X;
				now.Z = start.Z;
				boneTransforms[pelvis].Translation = Vector3.Transform(now, Matrix.Invert(BasicModelObject.FBXToModelSpaceTransform));
			}
		}

		Vector3 GetPelvisModelPos(int frame)
		{
			return Vector3.Transform(this._clip.Frames[frame].BoneTransforms[(int)Bone.pelvis].Translation, BasicModelObject.FBXToModelSpaceTransform);
		}

		/// <summary>
		/// The time of the first event of that type, zero when there is none.
		/// </summary>
		public TimeSpan GetTimeOfEvent(AnimationEventType type)
		{
			foreach (AnimationEvent animEvent in this.Events) {
				if (animEvent.EventType == type) {
					return animEvent.Time;
				}
			}
			return TimeSpan.Zero;
		}

		public TimeSpan GetTimeOfLastEvent()
		{
			TimeSpan last = TimeSpan.Zero;
			foreach (AnimationEvent animEvent in this.Events) {
				if (animEvent.Time > last) {
					last = animEvent.Time;
				}
			}
			return last;
		}

		/// <summary>
		/// Fires the events whose time falls in [animTime, animTime + dt), every loop for a looped
		/// clip, and moves the owner by the pelvis travel over that time when the animation drives
		/// movement. Upper-body events fire for the upper body, the others for the lower body.
		/// </summary>
		public void TriggerEvents(Character owner, TimeSpan animTime, TimeSpan dt, bool lowerBody, bool upperBody)
		{
			TimeSpan end = animTime + dt;
			long period = (long)(this.Duration.Ticks / this.Speed);
			foreach (AnimationEvent animEvent in this.Events) {
				if (animEvent.UpperBody ? !upperBody : !lowerBody) {
					continue;
				}
				TimeSpan eventTime = animEvent.Time;
				if (this.Looped && period > 0 && animTime.Ticks > 0) {
					// The occurrence in the loop that the window starts in.
					eventTime += TimeSpan.FromTicks(animTime.Ticks / period * period);
					if (eventTime < animTime) {
						eventTime += TimeSpan.FromTicks(period);
					}
				}
				if (eventTime >= animTime && eventTime < end) {
					owner.OnAnimationEvent(animEvent);
				}
			}

			if (this.AnimationDrivenMovement && lowerBody && this.FrameCount > 1) {
				Vector3 from = this.GetPelvisModelPos(this.FrameAt(animTime));
				Vector3 to = this.GetPelvisModelPos(this.FrameAt(end));
				Vector3 delta = Vector3.TransformNormal(to - from, Matrix.CreateRotationY(owner.GetFacingAngleRad()));
				Vector3 pos = owner.Position;
				owner.SetPosition(pos.X + delta.X, pos.Z + delta.Z);
			}
		}

		int FrameAt(TimeSpan playbackTime)
		{
			long clipTicks = Math.Min((long)(playbackTime.Ticks * this.Speed), this.Duration.Ticks - 1);
			return (int)(Math.Max(0L, clipTicks) * this.FrameCount / Math.Max(1L, this.Duration.Ticks));
		}
	}
}
