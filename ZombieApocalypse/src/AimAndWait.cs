/*
 * Holds the aim animation at the goal's target for a fixed span of session time. The constructor
 * turns the wait into an absolute finish time. Activation and every update refresh the vertical
 * aim blend from the target, and the goal finishes once session time reaches the finish time.
 */
using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    /// <summary>
    /// Aim the gun at the current target for a given time.
    /// </summary>
    public class AimAndWait : AnimationGoal
    {
        TimeSpan FinishTime;

        public AimAndWait()
        {
        }

        public AimAndWait(TimeSpan waitTime) :
            base(Animation.Aim, Animation.None)
        {
            // Stored as an absolute session time, so Reflect saves the deadline itself; the
            // parameterless constructor leaves it for Reflect to fill.
            FinishTime = Session.Instance.Time + waitTime;
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);

            reflector.Add(ref this.FinishTime);
        }
        public override GoalType GetGoalType()
        {
            return GoalType.AimAndWait;
        }

        public override void OnActivate(Character character, Goal parent)
        {
            _blendAmount = AimAnim.GetAimBlendAmount(character, this.Target);
            
            base.OnActivate(character, parent);
        }

        public override void Update(Character character, Goal parent)
        {
            _blendAmount = AimAnim.GetAimBlendAmount(character, this.Target);

            base.Update(character, parent);

            // Uses >=, so a zero wait finishes on the first update.
            if (Session.Instance.Time >= this.FinishTime)
            {
                Finished = true;
            }
        }
    }
}
