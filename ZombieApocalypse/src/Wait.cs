/*
 * Stands idle for a set duration, timed from activation rather than construction, so a goal built
 * early still waits the full time once it starts.
 */
using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    public class Wait : AnimationGoal
    {
        private TimeSpan _startTime;
        public TimeSpan WaitTime;

        public Wait()
        {
        }

        public Wait(TimeSpan waitTime)
            : base(Animation.Idle1, Animation.CarryEquipment)
        {
            this.WaitTime = waitTime;
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);

            reflector.Add(ref _startTime);
            reflector.Add(ref this.WaitTime);
        }

        public override GoalType GetGoalType()
        {
            return GoalType.Wait;
        }

        public override void OnActivate(Character character, Goal parent)
        {
            base.OnActivate(character, parent);
            // Set after base activation and saved through Reflect with the duration, so a restored
            // wait keeps its progress.
            _startTime = Session.Instance.Time;
        }

        public override void Update(Character character, Goal parent)
        {
            base.Update(character, parent);

            // With a zero WaitTime this holds on the first update, so the goal finishes at once.
            if ((Session.Instance.Time - _startTime) >= this.WaitTime)
            {
                this.Finished = true;
            }
        }
    }
}
