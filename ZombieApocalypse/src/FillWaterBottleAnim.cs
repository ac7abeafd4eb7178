/*
 * Animation goal that plays the bottle-filling animation. On its FillWaterBottle event it adds a
 * water bottle holding _desiredAmount to the character's inventory when weight is ignored or there
 * is room, and sets Success for the parent goal.
 */
namespace ZombieApocalypse
{
    public class FillWaterBottleAnim : AnimationGoal
    {
        private bool _ignoreWeight = false;
        private int _desiredAmount = 1;

        public bool Success = false;

        public FillWaterBottleAnim()
        { }

        /// <summary>
        /// Hands the base animation goal both the fill animation and the carry-equipment animation.
        /// </summary>
        public FillWaterBottleAnim(bool ignoreWeight, int desiredAmount)
            : base(Animation.FillWaterBottle, Animation.CarryEquipment)
        {
            _ignoreWeight = ignoreWeight;
            _desiredAmount = desiredAmount;
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);
            reflector.Add(ref _ignoreWeight);
            reflector.AddAfter(ref _desiredAmount, 224);
            reflector.Add(ref Success);
        }

        public override GoalType GetGoalType()
        {
            return GoalType.FillWaterBottleAnim;
        }

        public override bool IsPossible(Character character, Goal parent)
        {
            if (IsTargetDeleted())
                return false;

            return base.IsPossible(character, parent);
        }

        public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
        {
            var type = animEvent.EventType;

            if (type == AnimationEventType.FillWaterBottle)
            {
                // Room is checked at 1.25 per unit, so a desired amount of 4 needs space for 5.0.
                // Without room the event is still reported as handled and Success stays false.
                if (_ignoreWeight || character.HasInventorySpaceFor(1.25f * _desiredAmount))
                {
                    var water = new WaterBottle();
                    water.SetNewAmount(_desiredAmount);
                    water.Init();
                    character.Inventory.Add(character, water);
                    Success = true;
                }

                return true;
            }

            return base.OnAnimationEvent(character, parent, animEvent);
        }
    }
}
