/*
 * Goal that walks a character next to a targeted well, turns them to face it and plays the fill
 * animation, then records in Success whether a bottle was added. GetNextSubGoal sequences the
 * steps by checking which sub-goal just ended. A successful MoveAdjacentToTarget leads to
 * TurnToTarget, TurnToTarget leads to FillWaterBottleAnim, and that animation's Success is copied
 * before the goal ends. A failed move returns null, which ends the goal with Success still false.
 */
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    public class FillWaterBottle : StateMachineGoal
    {
        private MovementType _movementType = MovementType.Walk;
        private bool _ignoreWeight = false;
        private int _desiredAmount = 1;

        public bool Success = false;

        public override GoalType GetGoalType()
        {
            return GoalType.FillWaterBottle;
        }

        public FillWaterBottle()
        {
        }

        public FillWaterBottle(Character character, Well well, bool ignoreWeight, int desiredAmount)
        {
            _ignoreWeight = ignoreWeight;
            _desiredAmount = desiredAmount;
            SetTarget(character, null, character.GetOrCreateTarget(well));
            HasUserTarget = true;
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);
            reflector.Add(ref _movementType);
            reflector.Add(ref _ignoreWeight);
            reflector.Add(ref Success);
            reflector.AddAfter(ref _desiredAmount, 224);
        }

        public override void OnActivate(Character character, Goal parent)
        {
            base.OnActivate(character, parent);
            SetSubGoal(character, parent, new MoveAdjacentToTarget(_movementType));
        }

        public override bool IsPossible(Character character, Goal parent)
        {
            if (IsTargetDeleted())
                return false;

            return base.IsPossible(character, parent);
        }

        protected override Goal GetNextSubGoal(Character character, Goal parent)
        {
            var moveToTarget = SubGoal as MoveAdjacentToTarget;
            if (moveToTarget != null && moveToTarget.Success)
                return new TurnToTarget();

            if (SubGoal is TurnToTarget)
                return new FillWaterBottleAnim(_ignoreWeight, _desiredAmount);

            var fillWaterBottleAnim = SubGoal as FillWaterBottleAnim;
            // Success stays false when the animation found no inventory room for the bottle.
            if (SubGoal is FillWaterBottleAnim)
            {
                Success = fillWaterBottleAnim.Success;
                return null;
            }

            return null;
        }

        /// <summary>
        /// Stores the new mode for later moves and passes it on to the current sub-goal when that
        /// sub-goal is a MoveTo, so a move already under way switches mode too.
        /// </summary>
        public void SetMovementType(Character character, MovementType movementType)
        {
            _movementType = movementType;

            // tell sub goals that have a movement type, that we've changed the movement mode
            var moveTo = SubGoal as MoveTo;
            if (moveTo != null)
                moveTo.SetMovementType(character, movementType);
        }

        public override MovementType GetMovementType()
        {
            return _movementType;
        }
    }
}
