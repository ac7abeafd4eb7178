/*
 * Animation goals for the stages of a zombie bite and for two other zombie actions. Each bite
 * stage picks the standing or jumping variant of its animation from fromJumping. When jumping, it
 * clears FaceTarget after activating. Each stage handles position differently: Start blends from
 * where the zombie stood to the bite position as the animation plays, Prepare pins the zombie to
 * the bite position, Fail snaps it to the surface under its pelvis bone when the animation ends,
 * and Finish blends back onto the terrain surface. ZombieFrustrationGoal adds an attack voice on
 * GrrArgh events. EatTargetCorpse needs its target on the same tile, keeps an eating sound looping
 * and heals the zombie on each EatCorpse event.
 */
using System;
using CoreLib;

namespace ZombieApocalypse {
    public class StartBiteTarget : AnimationGoal {
        public StartBiteTarget() { }
        /// <summary>
        /// fromJumping picks the jump-bite or standing-bite start animation. The other bite stages
        /// choose their animations the same way.
        /// </summary>
        public StartBiteTarget(bool fromJumping) : base(fromJumping ? Animation.ZombieJumpBiteStart : Animation.ZombieBiteStart, Animation.None) {
            _fromJumping = fromJumping;
        }
        public override void Reflect(Reflector reflector, Character character) {
            base.Reflect(reflector, character);
            reflector.Add(ref _fromJumping);
            reflector.Add(ref _startPos);
        }

        public override GoalType GetGoalType() {
            return GoalType.StartBiteTarget;
        }

        public override void OnActivate(Character character, Goal parent) {
            // The start position is captured on activation, before the base runs, so the blend in
            // Update begins exactly where the zombie stood.
            _startPos = character.Position;
            // The interaction character is set before base.OnActivate.
            _interactionCharacter = GetTargetCharacter();
            base.OnActivate(character, parent);
            if (_fromJumping) {
                character.FaceTarget = null;
            }
        }

        public override void Update(Character character, Goal parent) {
            base.Update(character, parent);
            var f = character.AnimationPlayer.AnimTimeFrac;
            // Linear blend between the start position and the bite position by animation progress
            // f. For example, at f = 0.25 the zombie is three quarters of the way at the start and
            // one quarter at the target. The bite position is recomputed every update, so it
            // follows a moving target.
            character.SetPosition(_startPos * (1 - f) + BiteTarget.GetPosForBitingAnimation(character, GetTargetCharacter(), _fromJumping) * f);
        }

        Microsoft.Xna.Framework.Vector3 _startPos;
        bool _fromJumping;
    }

    public class PrepareBiteTarget : AnimationGoal {
        public PrepareBiteTarget() { }
        public PrepareBiteTarget(bool fromJumping) : base(fromJumping ? Animation.ZombieJumpBitePrepare : Animation.ZombieBitePrepare, Animation.None) {
            _fromJumping = fromJumping;
        }
        public override void Reflect(Reflector reflector, Character character) {
            base.Reflect(reflector, character);
            reflector.Add(ref _fromJumping);
        }

        public override GoalType GetGoalType() {
            return GoalType.PrepareBiteTarget;
        }

        public override void OnActivate(Character character, Goal parent) {
            _interactionCharacter = GetTargetCharacter();
            base.OnActivate(character, parent);
            if (_fromJumping) {
                character.FaceTarget = null;
            }
        }

        public override void Update(Character character, Goal parent) {
            base.Update(character, parent);
            // Unlike the start stage, no blending happens here: every update places the zombie
            // exactly at the current bite position.
            character.SetPosition(BiteTarget.GetPosForBitingAnimation(character, GetTargetCharacter(), _fromJumping));
        }
        bool _fromJumping;
    }

    public class FailBiteTarget : AnimationGoal {
        public FailBiteTarget() { }
        public FailBiteTarget(bool fromJumping) : base(fromJumping ? Animation.ZombieJumpBiteFail : Animation.ZombieBiteFail, Animation.None) {
            _fromJumping = fromJumping;
        }


        public override void Reflect(Reflector reflector, Character character) {
            base.Reflect(reflector, character);
            reflector.Add(ref _startPos);
            reflector.Add(ref _fromJumping);
        }

        public override GoalType GetGoalType() {
            return GoalType.FailBiteTarget;
        }

        public override void OnActivate(Character character, Goal parent) {
            _startPos = character.Position;
            _interactionCharacter = GetTargetCharacter();
            base.OnActivate(character, parent);
            if (_fromJumping) {
                character.FaceTarget = null;
            }
        }

        /// <summary>
        /// Keeps the zombie from turning toward the target while the failed bite plays.
        /// </summary>
        public override bool WantFaceTarget(Character character) {
            return false;
        }

        /// <summary>
        /// Takes the pelvis bone's world translation and clamps it to the terrain surface, so the
        /// character's position lands where the animation left the body.
        /// </summary>
        Microsoft.Xna.Framework.Vector3 GetFinalPos(Character character) {
            return Terrain.Instance.ClampPosToSurface(character.GetBoneTransform(Bone.pelvis).Translation);
        }

        /// <summary>
        /// The position is moved to the final point before the base handler runs. The idle
        /// animation then starts without blending from the previous animation.
        /// </summary>
        public override void OnAnimationFinished(Character character, Goal parent) {
            character.SetPosition(GetFinalPos(character));
            base.OnAnimationFinished(character, parent);
            character.TryStartAnimation(Animation.Idle1, Animation.CarryEquipment, Reaction.None, null, AnimationVariation.Count);
            character.AnimationPlayer.DontBlendPrevAnim();
        }

        Microsoft.Xna.Framework.Vector3 _startPos;
        bool _fromJumping;
    }

    public class FinishBiteTarget : AnimationGoal {
        public FinishBiteTarget() { }
        public FinishBiteTarget(bool fromJumping) : base(fromJumping ? Animation.ZombieJumpBiteFinish : Animation.ZombieBiteFinish, Animation.None) {
            _fromJumping = fromJumping;
        }
        public override void Reflect(Reflector reflector, Character character) {
            base.Reflect(reflector, character);
            reflector.Add(ref _startPos);
            reflector.Add(ref _fromJumping);
        }

        public override GoalType GetGoalType() {
            return GoalType.FinishBiteTarget;
        }

        public override void OnActivate(Character character, Goal parent) {
            _startPos = character.Position;
            _interactionCharacter = GetTargetCharacter();
            base.OnActivate(character, parent);
            if (_fromJumping) {
                character.FaceTarget = null;
            }
        }

        public override void Update(Character character, Goal parent) {
            base.Update(character, parent);
            // Blends from the start position toward the current position clamped to the surface.
            // At progress 0.5 the zombie is halfway between where it began and the ground under
            // it.
            character.SetPosition(MathUtil.Lerp(_startPos, Terrain.Instance.ClampPosToSurface(character.Position), character.AnimationPlayer.AnimTimeFrac));
        }

        Microsoft.Xna.Framework.Vector3 _startPos;
        bool _fromJumping;
    }

    public class ZombieFrustrationGoal : AnimationGoal {
        public ZombieFrustrationGoal() : base(Animation.ZombieFrustration, Animation.None) {
        }

        public override GoalType GetGoalType() {
            return GoalType.ZombieFrustrationGoal;
        }

        public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent) {
            var evType = animEvent.EventType;
            switch (evType) {
                case AnimationEventType.GrrArgh: {
                        // Skipped while any voice is playing, so attack sounds never overlap.
                        if (!character.IsVoiceSoundPlaying()) {
                            character.PlayVoiceSoundFromList(SoundManager.ZombieAttackSounds);
                        }
                        break;
                    }
                default: {
                        break;
                    }
            }
            // Every event, handled or not, still goes to the base handler, and its result is
            // returned.
            return base.OnAnimationEvent(character, parent, animEvent);
        }
    }

    public class EatTargetCorpse : AnimationGoal {
        public EatTargetCorpse() : base(Animation.ZombieEatCorpse, Animation.None) {
        }

        public override GoalType GetGoalType() {
            return GoalType.EatTargetCorpse;
        }

        /// <summary>
        /// Possible only while the target exists, is not deleted and stands on the zombie's tile.
        /// </summary>
        public override bool IsPossible(Character character, Goal parent) {
            var target = GetTargetCharacter();
            if (target == null || IsTargetDeleted()) {
                return false;
            }
            if (target.Tile != character.Tile) {
                return false;
            }
            return base.IsPossible(character, parent);
        }

        public override void OnActivate(Character character, Goal parent) {
            base.OnActivate(character, parent);
            character.PlayVoiceSoundFromList(SoundManager.ZombieEatSounds);
        }

        /// <summary>
        /// The eating sound is stopped before the base deactivation runs.
        /// </summary>
        public override void OnDeactivate(Character character, Goal parent) {
            character.StopVoiceSound();
            base.OnDeactivate(character, parent);
        }

        public override void Update(Character character, Goal parent) {
            base.Update(character, parent);
            // Starts another eating sound whenever the previous one has ended, keeping the sound
            // continuous.
            if (!character.IsVoiceSoundPlaying()) {
                character.PlayVoiceSoundFromList(SoundManager.ZombieEatSounds);
            }
        }

        public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent) {
            var evType = animEvent.EventType;
            switch (evType) {
                case AnimationEventType.EatCorpse: {
                        // Heals by 0.25 on each EatCorpse event, so the total healing depends on
                        // how many such events the animation contains.
                        character.Heal(0.25f);
                        break;
                    }
                default: {
                        break;
                    }
            }
            return base.OnAnimationEvent(character, parent, animEvent);
        }
    }
}
