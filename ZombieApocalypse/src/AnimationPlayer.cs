/*
 * Holds one character's skeleton pose in three matrix arrays: parent-relative bone transforms,
 * world transforms built by walking the skeleton hierarchy, and skin transforms that combine world
 * transforms with the inverse bind pose. CurrentState chooses where PreDraw gets the pose each
 * frame. In Animation it comes from three PlayingAnim layers, in Ragdoll from the physics ragdoll,
 * and in TransitionFromRagdollToAnimation from a timed blend of a snapshot pose toward new clips;
 * Prone leaves the stored pose untouched. Ragdollify, SetProne and TransitionFromRagdollToAnim
 * move between these states, creating or deleting the ragdoll and copying the pose into
 * _oldBoneTransforms. The animated pose then gets eye and head rotation, face-morph offsets and
 * appearance scale added by UpdateFromBoneTransforms.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CoreLib;

namespace ZombieApocalypse
{
    public class AnimationPlayer : IReflectable
    {
        /// <summary>
        /// Decides both which pose source PreDraw uses and what Reflect writes or reads.
        /// </summary>
        public State CurrentState;

        /// <summary>
        /// PlayingAnim is a struct, so these layers must be changed through the fields themselves;
        /// copying one into a local and calling Play on the copy would leave the player unchanged.
        /// The main layer is evaluated non-layered over the whole skeleton, then the other two are
        /// applied layered on top of it.
        /// </summary>
        public PlayingAnim _mainAnim = new PlayingAnim();
        public PlayingAnim _upperBodyAnim = new PlayingAnim();
        public PlayingAnim _headAnim = new PlayingAnim();

        /// <summary>
        /// Local pose of each bone relative to its parent, indexed by Bone; the array the others
        /// are derived from.
        /// </summary>
        private Matrix[] _boneTransforms;
        /// <summary>
        /// Accumulated per-bone transforms; also borrowed as scratch during animation blending,
        /// since they are always rebuilt right afterwards.
        /// </summary>
        private Matrix[] _worldTransforms;
        /// <summary>
        /// Final matrices for skinning; also borrowed as the second scratch buffer while animation
        /// layers blend.
        /// </summary>
        private Matrix[] _skinTransforms;
        /// <summary>
        /// Snapshot of the pose taken on entering ragdoll or starting the ragdoll-to-animation
        /// transition; the transition blends away from it.
        /// </summary>
        private Matrix[] _oldBoneTransforms;
        /// <summary>
        /// Eye and head angles are radians fed to Matrix.CreateFromAxisAngle in
        /// UpdateFromBoneTransforms.
        /// </summary>
        public float EyeRotVert;
        public float EyeRotHoriz;
        public Vector3 HeadAngles;

        /// <summary>
        /// Set on entering Ragdoll state, or by Init when a restored state is Ragdoll, and cleared
        /// when leaving it.
        /// </summary>
        private ParticleRagdoll Ragdoll;

        public ParticleRagdoll GetRagdoll()
        {
            return Ragdoll;
        }

        public AnimationWrapper Anim { get { return _mainAnim.Anim; } }
        public AnimationWrapper UpperBodyAnim { get { return _upperBodyAnim.Anim; } }
        public TimeSpan AnimTime { get { return _mainAnim.AnimTime; } }
        public float AnimTimeFrac { get { return _mainAnim.AnimTimeFrac; } }
        public bool Finished { get { return _mainAnim.Finished; } }
        public bool UpperBodyFinished { get { return _upperBodyAnim.Finished; } }
        public float BlendAmount { get { return _mainAnim.BlendAmount; } set { _mainAnim.BlendAmount = value; } }
        public float UpperBodyBlendAmount { get { return _upperBodyAnim.BlendAmount; } set { _upperBodyAnim.BlendAmount = value; } }
        public float HackyFrameOverride { get { return _mainAnim.HackyFrameOverride; } set { _mainAnim.HackyFrameOverride = value; } }
        public bool AnimationDrivenMovement { get { return _mainAnim.Anim.AnimationDrivenMovement; } }

        /// <summary>
        /// All four arrays get one entry per bind-pose bone. float.MaxValue marks "no frame
        /// override"; CalcCurrentFrame and PlayingAnim.TriggerEvents both test for it.
        /// </summary>
        public AnimationPlayer()
        {
            int numBones = AnimationManager.Instance.SkinningData.BindPose.Length;
            _boneTransforms = new Matrix[numBones];
            _worldTransforms = new Matrix[numBones];
            _skinTransforms = new Matrix[numBones];
            _oldBoneTransforms = new Matrix[numBones];

            _mainAnim.HackyFrameOverride = float.MaxValue;
            _mainAnim.PrevAnimHackyFrameOverride = float.MaxValue;
            _upperBodyAnim.HackyFrameOverride = float.MaxValue;
            _upperBodyAnim.PrevAnimHackyFrameOverride = float.MaxValue;
            _headAnim.HackyFrameOverride = float.MaxValue;
            _headAnim.PrevAnimHackyFrameOverride = float.MaxValue;
        }

        /// <summary>
        /// The state is handled first so that a reader knows which branch follows. Prone and
        /// Ragdoll store only the local bone transforms, so world and skin transforms are rebuilt
        /// after reading. The transition state stores nothing beyond the state itself.
        /// </summary>
        public void Reflect(Reflector reflector)
        {
            reflector.Add(ref CurrentState);

            switch (CurrentState)
            {
                case State.Animation:
                    _mainAnim.Reflect(reflector);
                    _upperBodyAnim.Reflect(reflector);
                    _headAnim.Reflect(reflector);
                    reflector.Add(ref EyeRotVert);
                    reflector.Add(ref EyeRotHoriz);
                    reflector.Add(ref HeadAngles);
                    break;

                case State.Prone:
                case State.Ragdoll:
                    for (int i = 0; i < (int)Bone.Count; ++i)
                    {
                        reflector.Add(ref _boneTransforms[i]);
                    }
                    if (reflector.IsDeserialising)
                    {
                        UpdateWorldTransforms();
                        UpdateSkinTransforms();
                    }
                    break;
            }
        }

        /// <summary>
        /// Reflect restores bone transforms but not the physics object, so a character restored in
        /// Ragdoll state needs this to get a ragdoll back.
        /// </summary>
        public void Init(Character owner)
        {
            if (CurrentState == State.Ragdoll)
            {
                Ragdoll = Session.Instance.ParticlePhysicsManager.CreateRagdoll(owner);
            }
        }

        /// <summary>
        /// Switches to Animation state whatever the previous state was; the layer itself decides
        /// whether to crossfade from its previous clip.
        /// </summary>
        public void Play(AnimationWrapper anim)
        {
            _mainAnim.Play(anim);
            CurrentState = State.Animation;
        }

        /// <summary>
        /// Clearing PrevAnim makes UpdateBoneTransforms take its non-blending branch, so the
        /// current clip takes effect at once with no crossfade.
        /// </summary>
        public void DontBlendPrevAnim()
        {
            _mainAnim.PrevAnim = null;
        }

        public void PlayUpperBodyAnim(AnimationWrapper anim)
        {
            _upperBodyAnim.Play(anim);
        }

        /// <summary>
        /// The main layer always fires lower-body events, and fires upper-body events only while no
        /// upper-body clip is set. When an upper-body clip exists, that layer handles upper-body
        /// events alone.
        /// </summary>
        public void TriggerEvents(Character owner, TimeSpan dt)
        {
            _mainAnim.TriggerEvents(owner, dt, true, _upperBodyAnim.Anim == null);
            _upperBodyAnim.TriggerEvents(owner, dt, false, true);
        }

        /// <summary>
        /// Does nothing if already ragdolled. From Animation, the pose is evaluated now (optionally
        /// after snapping to the bind pose with no crossfade) so the arrays are current before the
        /// ragdoll is created. From Prone or the transition state, the bone transforms already
        /// stored are used as they are.
        /// </summary>
        public void Ragdollify(Character owner, float hitRadius, Vector3 hitPos, Vector3 force, Vector3 curVel)
        {
            if (CurrentState == State.Ragdoll)
                return;

            if (CurrentState == State.Animation)
            {
                if (ParticlePhysicsManager.RagdollBindPose)
                {
                    Play(AnimationManager.Instance.Get(Animation.BindPose, AnimationVariation.Default));
                    DontBlendPrevAnim();
                }
                UpdateFromAnimation(owner);
            }

            _boneTransforms.CopyTo(_oldBoneTransforms, 0);

            CurrentState = State.Ragdoll;
            Ragdoll = Session.Instance.ParticlePhysicsManager.CreateRagdoll(owner);

            // A hit force is applied only when hitRadius is positive; zero or less gives the
            // ragdoll its starting velocity only.
            if (ParticlePhysicsManager.RagdollImpactForce)
            {
                Ragdoll.SetVel(curVel * GameImpl.FramesPerSecondf);
                if (hitRadius > 0.0f)
                {
                    Ragdoll.ApplyHitForce(hitRadius, hitPos, force);
                }
            }
        }

        /// <summary>
        /// Only has an effect in Ragdoll state. It pulls the final ragdoll pose into the arrays and
        /// then frees the ragdoll; PreDraw does nothing for Prone, so that pose stays frozen.
        /// </summary>
        public void SetProne()
        {
            if (CurrentState == State.Ragdoll)
            {
                UpdateFromRagdoll();
                Session.Instance.ParticlePhysicsManager.DeleteRagdoll(Ragdoll);
                Ragdoll = null;
                CurrentState = State.Prone;
            }
        }

        /// <summary>
        /// Ignored unless ragdolled or prone. Both layers get clips whose start lies
        /// TransitionFromRagdollTime in the future, and PreDraw blends from the _oldBoneTransforms
        /// snapshot toward them over that time. A later Play call is what returns the state to
        /// Animation.
        /// </summary>
        public void TransitionFromRagdollToAnim(AnimationWrapper mainAnim, AnimationWrapper upperBodyAnim)
        {
            if (CurrentState == State.Ragdoll || CurrentState == State.Prone)
            {
                if (CurrentState == State.Ragdoll)
                {
                    UpdateFromRagdoll();
                    Session.Instance.ParticlePhysicsManager.DeleteRagdoll(Ragdoll);
                    Ragdoll = null;
                }

                _boneTransforms.CopyTo(_oldBoneTransforms, 0);
                _mainAnim.PlayAfterTransitionFromRagdoll(mainAnim);
                _upperBodyAnim.PlayAfterTransitionFromRagdoll(upperBodyAnim);
                CurrentState = State.TransitionFromRagdollToAnimation;
            }
        }

        /// <summary>
        /// Prone falls through with no update, keeping the last computed pose.
        /// </summary>
        public void PreDraw(Character owner)
        {
            switch (CurrentState)
            {
                case State.Animation:
                    UpdateFromAnimation(owner);
                    break;

                case State.Ragdoll:
                    UpdateFromRagdoll();
                    break;

                case State.TransitionFromRagdollToAnimation:
                    UpdateFromTransitionFromRagdollToAnimation(owner);
                    break;
            }
        }

        /// <summary>
        /// Local transforms are derived from _worldTransforms after the ragdoll step.
        /// UpdateFromBoneTransforms is not called here, so eye, head, face-morph and scale
        /// adjustments are not reapplied while ragdolled.
        /// </summary>
        private void UpdateFromRagdoll()
        {
            Ragdoll.UpdateAnimFromRagdoll();
            UpdateBoneTransformsFromWorldTransforms();
            UpdateSkinTransforms();
        }

        private void UpdateFromAnimation(Character owner)
        {
            UpdateBoneTransforms();
            UpdateFromBoneTransforms(owner);
        }

        /// <summary>
        /// Borrowing _worldTransforms as scratch works because UpdateFromBoneTransforms rebuilds it
        /// straight after. The main layer blends every bone, and the upper-body layer only its
        /// subtree.
        /// </summary>
        private void UpdateFromTransitionFromRagdollToAnimation(Character owner)
        {
            Matrix[] temp = _worldTransforms;
            _mainAnim.UpdateBoneTransformsTransitionFromRagdoll(_boneTransforms, _oldBoneTransforms, temp, false);
            _upperBodyAnim.UpdateBoneTransformsTransitionFromRagdoll(_boneTransforms, _oldBoneTransforms, temp, true);
            UpdateFromBoneTransforms(owner);
        }

        /// <summary>
        /// Writes one frame straight into the pose without touching state or layers, so the next
        /// PreDraw in Animation state replaces it.
        /// </summary>
        public void SetToAnimFrame(Character owner, AnimationWrapper anim, int frame)
        {
            anim.GetBonesForFrame(frame, 0.0f, _boneTransforms, false);
            UpdateFromBoneTransforms(owner);
        }

        /// <summary>
        /// Face morphs shift the eyes and head. For example, EyesWideSeparation with Amount 1 gives
        /// eyeSeparation 0.006, and each eye then moves 0.003 along its own right axis in opposite
        /// directions. A Flat nose with Amount 1 gives faceForwardOffset -0.012 and eyeHeightOffset
        /// 0.008, or 0.007 when the ethnicity morph is EyesChinese with Amount 1.
        /// </summary>
        public void UpdateFromBoneTransforms(Character owner)
        {
            AnimationManager animManager = AnimationManager.Instance;
            Matrix head = _boneTransforms[(int)Bone.head];
            Matrix eyeL = _boneTransforms[(int)Bone.eye_L];
            Matrix eyeR = _boneTransforms[(int)Bone.eye_R];
            float eyeSeparation = 0.0f;
            float eyeHeightOffset = 0.0f;
            float faceForwardOffset = 0.0f;
            FaceMorph eyeMorph = owner.Appearance.FaceMorphs[(int)FaceMorphArea.Eyes];
            switch ((FaceMorphType)eyeMorph.Type)
            {
                case FaceMorphType.EyesChinese:
                    eyeSeparation += eyeMorph.Amount * 0.004f;
                    break;
                case FaceMorphType.EyesWideSeparation:
                    eyeSeparation += eyeMorph.Amount * 0.006f;
                    break;
                case FaceMorphType.EyesNarrowSeparation:
                    eyeSeparation -= eyeMorph.Amount * 0.006f;
                    break;
            }
            FaceMorph noseMorph = owner.Appearance.FaceMorphs[(int)FaceMorphArea.Nose];
            switch ((FaceMorphType)noseMorph.Type)
            {
                case FaceMorphType.Flat:
                    faceForwardOffset -= noseMorph.Amount * 0.012f;

                    FaceMorph ethnicityMorph = owner.Appearance.FaceMorphs[(int)FaceMorphArea.Ethnicity];
                    eyeHeightOffset += noseMorph.Amount * (0.008f - (ethnicityMorph.Type == FaceMorphType.EyesChinese ? 0.001f * ethnicityMorph.Amount : 0.0f));
                    break;
            }

            // XNA matrices compose left to right. So each eye is first turned about its bind-pose
            // up axis, then about the resulting right axis, and then moved sideways and up; the
            // left eye moves by minus half the separation and the right eye by plus half.
            Matrix eyeroteye0 = Matrix.CreateFromAxisAngle(animManager.SkinningData.BindPose[(int)Bone.eye_L].Up, EyeRotHoriz);
            eyeroteye0 = eyeroteye0 * Matrix.CreateFromAxisAngle(eyeroteye0.Right, EyeRotVert);
            eyeroteye0 = eyeroteye0 * Matrix.CreateTranslation(eyeroteye0.Right * (eyeSeparation * -0.5f));
            eyeroteye0 = eyeroteye0 * Matrix.CreateTranslation(eyeroteye0.Up * eyeHeightOffset);

            Matrix eyeroteye1 = Matrix.CreateFromAxisAngle(animManager.SkinningData.BindPose[(int)Bone.eye_R].Up, EyeRotHoriz);
            eyeroteye1 = eyeroteye1 * Matrix.CreateFromAxisAngle(eyeroteye1.Right, EyeRotVert);
            eyeroteye1 = eyeroteye1 * Matrix.CreateTranslation(eyeroteye1.Right * (eyeSeparation * 0.5f));
            eyeroteye1 = eyeroteye1 * Matrix.CreateTranslation(eyeroteye1.Up * eyeHeightOffset);

            // The head turns by HeadAngles.Y about Forward, then X about the new right axis, then
            // Z about the new up axis. After that it moves along its forward axis by
            // faceForwardOffset.
            Matrix rotheadmat = Matrix.CreateFromAxisAngle(Vector3.Forward, HeadAngles.Y);
            rotheadmat = rotheadmat * Matrix.CreateFromAxisAngle(rotheadmat.Right, HeadAngles.X);
            rotheadmat = rotheadmat * Matrix.CreateFromAxisAngle(rotheadmat.Up, HeadAngles.Z);
            rotheadmat = rotheadmat * Matrix.CreateTranslation(rotheadmat.Forward * (faceForwardOffset));

            // The offsets are premultiplied onto the animated local matrix, so they act in each
            // bone's own space before the parent transform.
            _boneTransforms[(int)Bone.eye_L] = eyeroteye0 * eyeL;
            _boneTransforms[(int)Bone.eye_R] = eyeroteye1 * eyeR;
            _boneTransforms[(int)Bone.head] = rotheadmat * head;

            // Scaling the root's basis vectors scales the whole skeleton through the
            // world-transform chain. The hands and head divide theirs by the same factor, which
            // cancels the inherited scale for those bones while their positions still follow the
            // scaled body. With Scale 1.1, the root basis grows by 1.1 and the head basis shrinks
            // by 1/1.1.
            for (int i = 0; i < (int)Bone.Count; ++i)
            {
                switch ((Bone)i)
                {
                    case Bone.eye_L:
                    case Bone.eye_R:
                    case Bone.mouth:
                    case Bone.clavicle_R:
                    case Bone.shoulder_R:
                    case Bone.elbow_R:
                        break;

                    case Bone.Skeleton:
                        _boneTransforms[i].Right *= owner.Appearance.Scale;
                        _boneTransforms[i].Up *= owner.Appearance.Scale;
                        _boneTransforms[i].Forward *= owner.Appearance.Scale;
                        break;

                    case Bone.hand_L:
                    case Bone.head:
                    case Bone.hand_R:
                        _boneTransforms[i].Right /= owner.Appearance.Scale;
                        _boneTransforms[i].Up /= owner.Appearance.Scale;
                        _boneTransforms[i].Forward /= owner.Appearance.Scale;
                        break;
                }
            }

            // World transforms must be rebuilt before skin transforms, because skin transforms
            // read them.
            UpdateWorldTransforms();
            UpdateSkinTransforms();
        }

        /// <summary>
        /// The main layer writes the full skeleton first; the upper-body and head layers are then
        /// applied layered over it, so this order sets which clip wins on shared bones.
        /// </summary>
        private void UpdateBoneTransforms()
        {
            Matrix[] temp = _worldTransforms;
            Matrix[] bones1 = _skinTransforms;
            _mainAnim.UpdateBoneTransforms(_boneTransforms, temp, bones1, false);
            _upperBodyAnim.UpdateBoneTransforms(_boneTransforms, temp, bones1, true);
            _headAnim.UpdateBoneTransforms(_boneTransforms, temp, bones1, true);
        }

        /// <summary>
        /// Each world matrix reads its parent's finished world matrix. This is correct only if
        /// index 0 is the Bone.Skeleton root and every parent index in SkeletonHierarchy is lower
        /// than its child's.
        /// </summary>
        public void UpdateWorldTransforms()
        {
            SkinningData skinningData = AnimationManager.Instance.SkinningData;
            _worldTransforms[(int)Bone.Skeleton] = _boneTransforms[(int)Bone.Skeleton];
            for (int i = 1; i < _worldTransforms.Length; ++i)
            {
                int parent = skinningData.SkeletonHierarchy[i];
                _worldTransforms[i] = _boneTransforms[i] * _worldTransforms[parent];
            }
        }

        /// <summary>
        /// The reverse of UpdateWorldTransforms: each local transform is the world transform times
        /// the inverse of the parent's world transform, which means one matrix inversion per bone
        /// on every call.
        /// </summary>
        private void UpdateBoneTransformsFromWorldTransforms()
        {
            SkinningData skinningData = AnimationManager.Instance.SkinningData;
            _boneTransforms[(int)Bone.Skeleton] = _worldTransforms[(int)Bone.Skeleton];
            for (int i = 1; i < _worldTransforms.Length; ++i)
            {
                int parent = skinningData.SkeletonHierarchy[i];
                _boneTransforms[i] = _worldTransforms[i] * Matrix.Invert(_worldTransforms[parent]);
            }
        }

        /// <summary>
        /// The inverse absolute bind pose first takes a bind-pose vertex into bone space, and the
        /// world transform then places it in the current pose.
        /// </summary>
        public void UpdateSkinTransforms()
        {
            SkinningData skinningData = AnimationManager.Instance.SkinningData;
            for (int i = 0; i < _skinTransforms.Length; ++i)
            {
                _skinTransforms[i] = skinningData.InverseAbsoluteBindPose[i] * _worldTransforms[i];
            }
        }

        /// <summary>
        /// These getters return the live arrays: callers see every later update, and any write they
        /// make changes this player's pose.
        /// </summary>
        public Matrix[] GetBoneTransforms()
        {
            return _boneTransforms;
        }

        public Matrix[] GetWorldTransforms()
        {
            return _worldTransforms;
        }

        public Matrix[] GetSkinTransforms()
        {
            return _skinTransforms;
        }

        public enum State
        {
            /// <summary>
            /// Pose is held fixed and no longer updated by PreDraw.
            /// </summary>
            Prone,
            Animation,
            Ragdoll,
            TransitionFromRagdollToAnimation,
        }
    }
}
