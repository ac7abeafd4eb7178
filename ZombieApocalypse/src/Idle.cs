/*
 * Stands in the first idle animation with the carry-equipment animation, setting no finish
 * condition of its own.
 */
namespace ZombieApocalypse
{
    public class Idle : AnimationGoal
    {
        public Idle()
            : base(Animation.Idle1, Animation.CarryEquipment)
        {
        }

        public override GoalType GetGoalType()
        {
            return GoalType.Idle;
        }

    }

}
