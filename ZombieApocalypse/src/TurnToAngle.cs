/*
 * Stands in the idle animation and sets a fixed desired facing angle, in radians, on every update.
 * It finishes once the actual facing is within 0.001 radians of that angle. Like TurnTo, it
 * reports that it does not want to face its target.
 */
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    /// <summary>
    /// Turn towards the given angle until tolerance reached. The characters position is same as for Idle/WatchTarget.
    /// </summary>
    public class TurnToAngle : AnimationGoal
    {
        float _angle;

        public TurnToAngle()
        {
        }

        public TurnToAngle(float angle) : 
            base(Animation.Idle1, Animation.CarryEquipment)
        {
            _angle = angle;
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);

            reflector.Add(ref _angle);
        }

        public override GoalType GetGoalType()
        {
            return GoalType.TurnToAngle;
        }

        public override bool WantFaceTarget(Character character)
        {
            return false;
        }

        public override void Update(Character character, Goal parent)
        {
            base.Update(character, parent);

            // Turn
            character.DesiredFacingAngle = _angle;
            // The angle is written after base.Update, so anything the base update set is
            // overwritten before this comparison.
            if (MathUtil.AngleDiff(character.DesiredFacingAngle, character.GetFacingAngleRad()) < 0.001f)
            {
                this.Finished = true;
            }
        }
    }
}
