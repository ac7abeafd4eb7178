/*
 * Two goals for filling a watering can at a well. FillWateringCan chains its sub-goals: it equips
 * the can if it is not in hand, walks next to the target, turns to face it, then plays
 * FillWateringCanAnim. That animation's FillWateringCan event sets the equipped can's water to
 * full. After the animation, Success is set from the can's water level. A deleted user target
 * makes either goal impossible.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;

namespace ZombieApocalypse
{
    public class FillWateringCanAnim : AnimationGoal
    {
        /// <summary>
        /// Reuses Animation.Reload for the filling motion.
        /// </summary>
        public FillWateringCanAnim() :
            base(Animation.Reload, Animation.None)
        {}

        public override GoalType GetGoalType() { return GoalType.FillWateringCanAnim; }

        public override bool IsPossible(Character character, Goal parent)
        {
            // If it's a user target and the target is deleted, we fail (we can't do anything).
            if (IsTargetDeleted())
                return false;
            return base.IsPossible(character, parent);
        }

        public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
        {
            // Only the FillWateringCan event is handled here; all others go to the base goal.
            switch (animEvent.EventType)
            {
            case AnimationEventType.FillWateringCan:
                {
                    WateringCan wateringCan = character.EquipedItem as WateringCan;
                    if (wateringCan != null)
                    {
                        // 1.0 is the full value the parent goal checks for exactly. If the
                        // character is not holding a WateringCan, nothing changes and the parent's
                        // Success stays false.
                        wateringCan.Water = 1.0f;
                    }
                }
                return true;
            default:
                return base.OnAnimationEvent(character, parent, animEvent);
            }
        }
    }

    public class FillWateringCan : StateMachineGoal
    {
        public override GoalType GetGoalType() { return GoalType.FillWateringCan; }

        public WateringCan GetWateringCan()
        { return _wateringCan; }

        /// <summary>
        /// The can to fill; the parent goal compares the equipped item against it and reads its
        /// water level.
        /// </summary>
        WateringCan _wateringCan;
        /// <summary>
        /// Used by each MoveAdjacentToTarget created here; SetMovementType can change it mid-goal.
        /// </summary>
        MovementType _movementType = MovementType.Walk;

        /// <summary>
        /// True only once the animation has left the can at exactly 1.0 water.
        /// </summary>
        public bool Success = false;

        public FillWateringCan()
        { }

        public FillWateringCan(WateringCan wateringCan)
        {
            _wateringCan = wateringCan;
        }

        /// <summary>
        /// Create a new FillWateringCan as a user goal.
        /// </summary>
        /// <param name="character">The character that the goal is assigned to.</param>
        /// <param name="well">The target well.</param>
        /// <param name="wateringCan">The target watering can.</param>
        public FillWateringCan(Character character, Well well, WateringCan wateringCan)
        {
            _wateringCan = wateringCan;
            // The well becomes the target that MoveAdjacentToTarget and TurnToTarget act on.
            // HasUserTarget marks it as a user goal, for the deleted-target check.
            SetTarget(character, null, character.GetOrCreateTarget(well));
            HasUserTarget = true;
        }
        
        public override void Reflect(Reflector reflector, Character character)
        {
            // After the base state, adds the movement type, the can and the success flag to the
            // reflected state.
            base.Reflect(reflector, character);
            reflector.Add(ref _movementType);
            reflector.Add(ref _wateringCan);
            reflector.Add(ref Success);
        }

        public override void OnActivate(Character character, Goal parent)
        {
            base.OnActivate(character, parent);
            // An equip step is added only when needed, so a character already holding the can goes
            // straight to moving.
            if (character.EquipedItem != _wateringCan)
            {
                SetSubGoal(character, parent, new Equip(_wateringCan));
            }
            else
            {
                SetSubGoal(character, parent, new MoveAdjacentToTarget(_movementType));
            }
        }

        public override bool IsPossible(Character character, Goal parent)
        {
            // If it's a user target and the target is deleted, we fail (we can't do anything).
            if (IsTargetDeleted())
                return false;
            return base.IsPossible(character, parent);
        }

        protected override Goal GetNextSubGoal(Character character, Goal parent)
        {
            // The sub-goals run as Equip, MoveAdjacentToTarget, TurnToTarget, FillWateringCanAnim.
            // Returning null ends the chain, which happens when equipping did not leave the can in
            // hand or the move did not succeed.
            if (SubGoal is Equip)
            {
                if (character.EquipedItem != _wateringCan)
                {
                    return null;
                }
                else
                {
                    return new MoveAdjacentToTarget(_movementType);
                }
            }
            else if (SubGoal is MoveAdjacentToTarget)
            {
                if (((MoveAdjacentToTarget)SubGoal).Success)
                {
                    return new TurnToTarget();
                }
            }
            else if (SubGoal is TurnToTarget)
            {
                return new FillWateringCanAnim();
            }
            else if (SubGoal is FillWateringCanAnim)
            {
                // This is an exact comparison, so any water level other than 1.0 leaves Success
                // false.
                Success = _wateringCan.Water == 1.0f;
            }
            return null;
        }

        public void SetMovementType(Character character, MovementType movementType)
        {
            _movementType = movementType;
            // A MoveTo already running is switched at once; sub-goals created later read
            // _movementType.
            MoveTo moveTo = SubGoal as MoveTo;
            if (moveTo != null)
            {
                moveTo.SetMovementType(character, movementType);
            }
        }

        public override MovementType GetMovementType()
        {
            return _movementType;
        }
    }
}
