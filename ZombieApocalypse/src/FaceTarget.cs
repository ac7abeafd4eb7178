/*
 * Plays the idle animation with the carry-equipment upper body while facing the goal's target, and
 * becomes impossible once that target is deleted.
 */
using CoreLib;

namespace ZombieApocalypse
{
    public class FaceTarget : AnimationGoal
    {
        public FaceTarget() : base(Animation.Idle1, Animation.CarryEquipment) { }
        public override GoalType GetGoalType()
        {
            return GoalType.FaceTarget;
        }
        public override bool IsPossible(Character character, Goal parent)
        {
            if (IsTargetDeleted())
                return false;
            return base.IsPossible(character, parent);
        }
    }
}
