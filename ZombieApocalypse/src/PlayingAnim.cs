/*
 * Tracks playback for one animation layer: the current clip with its start time, blend amount and
 * frame override, plus the previous clip for a short crossfade. Clip time is Session.Instance.Time
 * minus StartTime, scaled by Anim.Speed. Play records the outgoing clip as PrevAnim, and
 * UpdateBoneTransforms blends the two poses over BlendWithPrevAnimTime.
 * PlayAfterTransitionFromRagdoll instead moves the start into the future so that
 * UpdateBoneTransformsTransitionFromRagdoll can blend from a snapshot pose. BlendAnims restricts
 * layered blending to the bone subtrees of the clips involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    /// <summary>
    /// Being a value type, instances must be changed in place through their owning field or array
    /// slot.
    /// </summary>
    public struct PlayingAnim : IReflectable
    {
        public AnimationWrapper Anim;
        public float BlendAmount;
        public TimeSpan StartTime;
        public float HackyFrameOverride;

        public AnimationWrapper PrevAnim;
        public float PrevAnimBlendAmount;
        public TimeSpan PrevAnimStartTime;
        public TimeSpan BlendWithPrevAnimStartTime;
        public float PrevAnimHackyFrameOverride;

        /// <summary>
        /// 1,000,000 ticks is 0.1 s, since a TimeSpan tick is 100 ns; the half value is 0.05 s.
        /// </summary>
        public static TimeSpan BlendWithPrevAnimTime = new TimeSpan(1000000);
        public static TimeSpan HalfBlendWithPrevAnimTime = new TimeSpan(BlendWithPrevAnimTime.Ticks / 2);
        public static TimeSpan TransitionFromRagdollTime = TimeSpan.FromSeconds(0.25);

        /// <summary>
        /// Needs a non-null Anim. It is negative while StartTime lies in the future. Example: 2 s
        /// elapsed at Speed 1.5 gives 3 s.
        /// </summary>
        public TimeSpan AnimTime { get { return new TimeSpan((long)((Session.Instance.Time - StartTime).Ticks * Anim.Speed)); } }
        /// <summary>
        /// Non-looped clips clamp at Duration and looped clips wrap, so a 2 s loop at 5 s reports 1
        /// s.
        /// </summary>
        public TimeSpan AnimTimeInCurrentLoop { 
            get
            {
                TimeSpan animTime = AnimTime;
                if (!Anim.Looped)
                    return TimeSpan.FromTicks(Math.Min(animTime.Ticks, Anim.Duration.Ticks));
                else
                    return TimeSpan.FromTicks(animTime.Ticks % Anim.Duration.Ticks);
            } 
        }

        public TimeSpan AnimTimeRemaining
        {
            get { return Anim.Duration - AnimTime; }
        }

        public float AnimTimeFrac { get { TimeSpan animTime = AnimTime; return (float)animTime.TotalSeconds / (float)Anim.Duration.TotalSeconds; } }
        /// <summary>
        /// A null clip counts as finished, and a looped clip never finishes.
        /// </summary>
        public bool Finished { get { return Anim == null || (!Anim.Looped && AnimTime >= Anim.Duration); } }

        public bool IsAfterLastEventTime()
        {
            return AnimTime > Anim.GetTimeOfLastEvent();
        }

        /// <summary>
        /// If the event has already passed in this loop, the wait runs into the next loop. With
        /// Duration 2 s, an event at 0.5 s and current time 1.5 s, it returns 0.5 + 2 - 1.5 = 1 s;
        /// at exactly the event time it returns a full Duration.
        /// </summary>
        public TimeSpan GetTimeTillEvent(AnimationEventType eventType)
        {
            TimeSpan eventTime = Anim.GetTimeOfEvent(eventType);
            TimeSpan time = AnimTimeInCurrentLoop;

            if (time < eventTime)
            {
                return eventTime - time;
            }
            else
            {
                return eventTime + Anim.Duration - time;
            }
        }

        /// <summary>
        /// Replaying the current clip is ignored when that clip is null or looped. A non-looped
        /// clip restarts only once more than 0.1 s has passed since it started.
        /// </summary>
        public void Play(AnimationWrapper anim)
        {
            TimeSpan now = Session.Instance.Time;

            if (anim == Anim)
            {
                if (Anim == null || Anim.Looped)
                    return;

                if (now <= StartTime + BlendWithPrevAnimTime)
                    return;
            }

            // The outgoing clip is recorded only if the last crossfade began more than 0.05 s ago.
            // Otherwise the older PrevAnim stays, so rapid calls keep blending from the clip that
            // was playing before them.
            if (BlendWithPrevAnimStartTime + HalfBlendWithPrevAnimTime < now)
            {
                PrevAnim = Anim;
                PrevAnimBlendAmount = BlendAmount;
                PrevAnimStartTime = StartTime;
                BlendWithPrevAnimStartTime = now;
                PrevAnimHackyFrameOverride = HackyFrameOverride;
            }

            Anim = anim;
            BlendAmount = 0.0f;
            StartTime = now;
            HackyFrameOverride = float.MaxValue;
            // With BlendPaused, the start is pushed back by the blend time, and CalcCurrentFrame
            // returns frame 0 until then, so the new clip holds its first frame during the
            // crossfade.
            if (Anim != null && Anim.BlendPaused)
                StartTime += BlendWithPrevAnimTime;
        }

        /// <summary>
        /// Leaves PrevAnim untouched; the blend source here is the ragdoll snapshot, not a previous
        /// clip.
        /// </summary>
        public void PlayAfterTransitionFromRagdoll(AnimationWrapper anim)
        {
            TimeSpan now = Session.Instance.Time;
            Anim = anim;
            BlendAmount = 0.0f;
            StartTime = now + TransitionFromRagdollTime;
            HackyFrameOverride = float.MaxValue;
        }

        public void Reflect(Reflector reflector)
        {
            reflector.Add(ref Anim);
            reflector.Add(ref BlendAmount);
            reflector.Add(ref StartTime);
            reflector.Add(ref HackyFrameOverride);

            reflector.Add(ref PrevAnim);
            reflector.Add(ref PrevAnimBlendAmount);
            reflector.Add(ref PrevAnimStartTime);
            reflector.Add(ref BlendWithPrevAnimStartTime);
            reflector.Add(ref PrevAnimHackyFrameOverride);
        }

        /// <summary>
        /// An override value is multiplied by Speed and FrameCount and then wrapped: 0.5 with 30
        /// frames at Speed 1 gives frame 15, and 1.0 wraps to 0. Otherwise, times before startTime
        /// give frame 0, and looped clips wrap. Non-looped clips clamp one tick short of Duration
        /// so the result stays at most FrameCount - 1; for a 1 s, 30-frame clip at 0.5 s this gives
        /// frame 15.
        /// </summary>
        public int CalcCurrentFrame(AnimationWrapper anim, TimeSpan startTime, TimeSpan currentTime, float hackyFrameOverride)
        {
            if (hackyFrameOverride != float.MaxValue)
            {
                return (int)(hackyFrameOverride * anim.Speed * (float)anim.FrameCount) % anim.FrameCount;
            }

            if (currentTime <= startTime)
            {
                return 0;
            }

            TimeSpan animTime = new TimeSpan((long)((currentTime - startTime).Ticks * anim.Speed));

            if (anim.Looped)
            {
                animTime = new TimeSpan(animTime.Ticks % anim.Duration.Ticks);
            }
            else
            {
                if (animTime >= anim.Duration)
                {
                    animTime = new TimeSpan(anim.Duration.Ticks - 1);
                }
            }

            int frame = (int)((animTime.Ticks * anim.FrameCount) / anim.Duration.Ticks);
            return frame;
        }

        /// <summary>
        /// During the 0.1 s after a crossfade starts, the previous clip's pose goes into bones0 and
        /// the current one into bones1, and they are blended by the elapsed fraction; 0.025 s in
        /// gives 0.25. Once that window ends, the current clip writes straight into boneTransforms.
        /// </summary>
        public void UpdateBoneTransforms(Matrix[] boneTransforms, Matrix[] bones0, Matrix[] bones1, bool layered)
        {
            TimeSpan now = Session.Instance.Time;
            if (PrevAnim != null && now < BlendWithPrevAnimStartTime + BlendWithPrevAnimTime)
            {
                int frame0 = CalcCurrentFrame(PrevAnim, PrevAnimStartTime, now, PrevAnimHackyFrameOverride);
                float blendWithPrevAnimAmount = (float)(now.Ticks - BlendWithPrevAnimStartTime.Ticks) / (float)BlendWithPrevAnimTime.Ticks;
                PrevAnim.GetBonesForFrame(frame0, PrevAnimBlendAmount, bones0, layered);
                if (Anim != null)
                {
                    int frame1 = CalcCurrentFrame(Anim, StartTime, now, HackyFrameOverride);
                    Anim.GetBonesForFrame(frame1, BlendAmount, bones1, layered);
                }
                int prevFirst = (int)PrevAnim.RootBoneForLayeredAnims;
                BlendAnims(boneTransforms, bones0, bones1, layered, prevFirst, blendWithPrevAnimAmount);
            }
            else
            {
                if (Anim != null)
                {
                    int frame = CalcCurrentFrame(Anim, StartTime, now, HackyFrameOverride);
                    Anim.GetBonesForFrame(frame, BlendAmount, boneTransforms, layered);
                }
            }
        }

        /// <summary>
        /// With no clip, the main layer takes the snapshot pose unchanged and a layered one leaves
        /// the pose alone. Otherwise the weight rises from 0 at StartTime minus 0.25 s to 1 at
        /// StartTime; 0.1 s before StartTime gives 1 - 0.1/0.25 = 0.6.
        /// </summary>
        public void UpdateBoneTransformsTransitionFromRagdoll(Matrix[] boneTransforms, Matrix[] oldBoneTransforms, Matrix[] temp, bool layered)
        {
            if (Anim == null)
            {
                if (!layered)
                {
                    oldBoneTransforms.CopyTo(boneTransforms, 0);
                }
                return;
            }
            TimeSpan now = Session.Instance.Time;
            int frame0 = CalcCurrentFrame(Anim, StartTime, now, HackyFrameOverride);
            Anim.GetBonesForFrame(frame0, BlendAmount, temp, layered);
            float t = now < StartTime ? 1.0f - (float)(StartTime - now).TotalSeconds / (float)TransitionFromRagdollTime.TotalSeconds : 1.0f;
            BlendAnims(boneTransforms, oldBoneTransforms, temp, layered, 0, t);
        }

        /// <summary>
        /// Layered blending treats bones by subtree. Bones under both clips' roots blend previous
        /// toward current. Bones under only the previous root blend toward the pose already written
        /// by lower layers, and bones under only the current root blend from that pose toward the
        /// new clip. All other bones keep the lower layers' result. A null current clip sets its
        /// range to Bone.Count, so no bone counts as current.
        /// </summary>
        private void BlendAnims(Matrix[] boneTransforms, Matrix[] bones0, Matrix[] bones1, bool layered, int prevFirst, float t)
        {
            if (layered)
            {
                int prevLast = AnimationManager.Instance.GetBoneLastDescendant(prevFirst);
                int first = (int)(Anim != null ? Anim.RootBoneForLayeredAnims : Bone.Count);
                int last = Anim != null ? AnimationManager.Instance.GetBoneLastDescendant((int)first) : (int)Bone.Count;
                for (int i = 0; i < boneTransforms.Length; ++i)
                {
                    bool prevAnimBone = i >= prevFirst && i <= prevLast;
                    bool curAnimBone = i >= first && i <= last;
                    if (prevAnimBone && curAnimBone)
                    {
                        boneTransforms[i] = MathUtil.Slerp(bones0[i], bones1[i], t);
                    }
                    else if (prevAnimBone)
                    {
                        boneTransforms[i] = MathUtil.Slerp(bones0[i], boneTransforms[i], t);
                    }
                    else if (curAnimBone)
                    {
                        boneTransforms[i] = MathUtil.Slerp(boneTransforms[i], bones1[i], t);
                    }
                }
            }
            else
            {
                for (int i = 0; i < boneTransforms.Length; ++i)
                {
                    boneTransforms[i] = MathUtil.Slerp(bones0[i], bones1[i], t);
                }
            }
        }

        /// <summary>
        /// Event timing needs real time, so it is skipped when no events exist and movement is not
        /// animation-driven. The window passed on starts at the elapsed time at the beginning of
        /// this step, not scaled by Speed, and lasts dt.
        /// </summary>
        public void TriggerEvents(Character owner, TimeSpan dt, bool lowerBody, bool upperBody)
        {
            if (Anim != null && (Anim.Events.Count > 0 || Anim.AnimationDrivenMovement))
            {
                // When HackyFrameOverride is set, it means there's no timing information available, which
                // can't be used to trigger events.
                if (HackyFrameOverride == float.MaxValue)
                {
                    TimeSpan animTime = Session.Instance.Time - dt - StartTime;
                    Anim.TriggerEvents(owner, animTime, dt, lowerBody, upperBody);
                }
            }
        }
    }
}
