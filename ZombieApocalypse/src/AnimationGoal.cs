/*
 * Drives a character through one full-body animation and one upper-body animation as a goal, and
 * by default finishes the goal when the animation ends. OnActivate takes the character off direct
 * control and tries to start the animations. Update retries the start until it succeeds, restarts
 * if another animation replaced it, and keeps reapplying blend amounts and facing. OnDeactivate
 * returns the character to idle and stops facing. Subclasses change the behaviour through the
 * virtual hooks for reaction, variation, facing range and completion.
 */
using CoreLib;
using System;
using System.Linq;

namespace ZombieApocalypse
{
    public class AnimationGoal : Goal
    {
        protected Animation _anim;
        protected Animation _upperBodyAnim;
        protected Character _interactionCharacter;
        protected float _blendAmount;
        /// <summary>
        /// True once TryStartAnimation has succeeded for _anim. Update clears it whenever the
        /// character's current animation is no longer _anim, which causes a new start attempt.
        /// </summary>
        protected bool _animStarted;
        public override GoalType GetGoalType() { return GoalType.Animation; }
        public Animation Anim { get { return _anim; } }
        public Animation UpperBodyAnim { get { return _upperBodyAnim; } }
        public AnimationGoal() { }
        public AnimationGoal(Animation anim, Animation upperBodyAnim) 
        { 
            _anim = anim;
            _upperBodyAnim = upperBodyAnim;
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);
            reflector.Add(ref _anim);
            reflector.Add(ref _upperBodyAnim);
            reflector.Add(ref _interactionCharacter);
            reflector.Add(ref _animStarted);
        }

        public override void OnActivate(Character character, Goal parent)
        {
            base.OnActivate(character, parent);
            character.DirectControlled = false;
            AnimationVariation animVariation = GetVariationOverride();
            if (character.TryStartAnimation(_anim, _upperBodyAnim, GetReactionType(),
                _interactionCharacter, animVariation))
            {
                character.AnimationPlayer.UpperBodyBlendAmount = _blendAmount;
                character.AnimationPlayer.BlendAmount = _blendAmount;
                if (WantFaceTarget(character))
                    character.FaceTarget = Target;
                _animStarted = true;
            }
        }

        public override void OnDeactivate(Character character, Goal parent)
        { 
            // Go back to idle:
            character.TryStartAnimation(Animation.Idle1, Animation.CarryEquipment, Reaction.None, null, AnimationVariation.Count);
            character.FaceTarget = null;
            base.OnDeactivate(character, parent);
        }

        public override void Update(Character character, Goal parent)
        {
            base.Update(character, parent);

            // Another animation replacing _anim counts as an interruption: facing is dropped and
            // the start below is retried in the same Update.
            if (character.Animation != _anim) { _animStarted = false; character.FaceTarget = null; }
            // Start animation if not started.
            if (!_animStarted && character.TryStartAnimation(_anim, _upperBodyAnim, GetReactionType(),
                _interactionCharacter, GetVariationOverride()))
                _animStarted = true;

            // Blend amounts and facing are set on every Update while started, so WantFaceTarget is
            // re-evaluated as the distance to the target changes.
            if (_animStarted)
            {
                character.AnimationPlayer.UpperBodyBlendAmount = _blendAmount;
                character.AnimationPlayer.BlendAmount = _blendAmount;
                if (WantFaceTarget(character))
                    character.FaceTarget = Target;
            }
            
            // Wait until animation is done.

            if (_animStarted && character.AnimFinished)
                OnAnimationFinished(character, parent);
        }

        public virtual void OnAnimationFinished(Character character, Goal parent)
        {
            Finished = true;
        }

        public virtual Reaction GetReactionType() { return Reaction.None; }

        /// <summary>
        /// Default variation value, the same one OnDeactivate passes when returning to idle.
        /// </summary>
        public virtual AnimationVariation GetVariationOverride() { return AnimationVariation.Count; }

        public virtual bool WantFaceTarget(Character character)
        {
            // Despite the local's name, the value is an upper bound: the character faces the
            // target only within this many units on the XZ plane. Squared lengths avoid a square
            // root. With a range of 5, an offset of (3,4) gives 25 <= 25 and faces, while (4,4)
            // gives 32 and does not.
            int minDistFromTarget = OnlyFaceTargetIfInRange();
            if (minDistFromTarget == 0) return true; // No particular minimum distance
            // If the target or its object is null, simply say true
            if (Target == null || Target.Object == null) return true;
            return (character.PosXZ - Target.Object.PosXZ).LengthSquared() <= minDistFromTarget * minDistFromTarget;
        }

        public virtual int OnlyFaceTargetIfInRange() { return 0; }
    }
}
