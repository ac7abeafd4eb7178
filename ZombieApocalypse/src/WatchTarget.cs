/*
 * Stands idle with the carry-equipment animation while watching the goal's target. It stays
 * possible only while that target exists and was seen within the last second.
 */
namespace ZombieApocalypse
{
    public class WatchTarget : AnimationGoal
    {
        public WatchTarget()
            : base(Animation.Idle1, Animation.CarryEquipment)
        {
        }

        public override GoalType GetGoalType()
        {
            return GoalType.WatchTarget;
        }

        public override bool IsPossible(Character character, Goal parent)
        {
            if (IsTargetDeleted())
            {
                return false;
            }

            // If the target character isn't visible, fail
            if (Target.TimeSinceLastVisible.TotalSeconds > 1.0)
            {
                // More than one second unseen fails; exactly one second still passes.
                return false;
            }

            return base.IsPossible(character, parent);
        }

    }

}
