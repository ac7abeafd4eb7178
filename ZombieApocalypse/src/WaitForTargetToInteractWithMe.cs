/*
 * Faces the target character for as long as that character has an active MoveToAndInteractGoal.
 */
using CoreLib;

namespace ZombieApocalypse
{
    public class WaitForTargetToInteractWithMe : FaceTarget
    {
        public WaitForTargetToInteractWithMe() { }
        public override GoalType GetGoalType()
        {
            return GoalType.WaitForTargetToInteractWithMe;
        }
        public override bool IsPossible(Character character, Goal parent)
        {
            // Replaces FaceTarget's deleted-target check; GetTargetCharacter must return a
            // character here.
            return (GetTargetCharacter().FindActiveGoal(GoalType.MoveToAndInteractGoal) != null);
        }
    }

}
