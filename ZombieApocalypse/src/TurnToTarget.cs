/*
 * Stands in the idle animation and finishes once the character's actual facing is within a
 * tolerance of its desired facing angle. Unlike TurnTo and TurnToAngle, it sets no angle itself
 * and does not override WantFaceTarget. The default tolerance is 0.001 radians. A deleted target
 * makes the goal impossible.
 */
namespace ZombieApocalypse
{
    /// <summary>
    /// Turn towards the target until tolerance reached. The characters position is same as for Idle/WatchTarget.
    /// </summary>
    public class TurnToTarget : AnimationGoal
    {
        private float _tolerance;

        public TurnToTarget()
            : base(Animation.Idle1, Animation.CarryEquipment)
        {
            _tolerance = 0.001f;
        }

        /// <summary>
        /// A larger tolerance, in radians, lets the goal finish sooner; 0.1, for example, accepts
        /// about 5.7 degrees of difference.
        /// </summary>
        public TurnToTarget(float tolerance)
            : base(Animation.Idle1, Animation.CarryEquipment)
        {
            _tolerance = tolerance;
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);

            reflector.Add(ref _tolerance);
        }

        public override GoalType GetGoalType()
        {
            return GoalType.TurnToTarget;
        }

        public override bool IsPossible(Character character, Goal parent)
        {
            if (IsTargetDeleted())
            {
                return false;
            }
            return base.IsPossible(character, parent);
        }

        public override void Update(Character character, Goal parent)
        {
            base.Update(character, parent);

            // Turn
            if (MathUtil.AngleDiff(character.DesiredFacingAngle, character.GetFacingAngleRad()) < _tolerance)
            {
                this.Finished = true;
            }
        }
    }
}
