/*
 * Plays an animation, idle by default, while facing the target. The goal finishes once WaitTime of
 * session time has passed since activation, or earlier when the base goal sees the animation
 * finish. OnActivate stamps StartTime and each Update compares against it, and OnTimeout is the
 * override point for what a timeout does.
 */
using CoreLib;
using System;

namespace ZombieApocalypse
{
    public class WaitAndFaceTarget : AnimationGoal
    {
        /// <summary>
        /// Both pass through Reflect, so a wait in progress keeps its start and length.
        /// </summary>
        public TimeSpan StartTime, WaitTime;
        public WaitAndFaceTarget() { }
        public WaitAndFaceTarget(TimeSpan waitTime)
            : base(Animation.Idle1, Animation.CarryEquipment)
        {
            WaitTime = waitTime;
        }
        public WaitAndFaceTarget(Character character, Character targetCharacter, TimeSpan waitTime)
            : base(Animation.Idle1, Animation.CarryEquipment)
        {
            WaitTime = waitTime;
            SetTarget(character, null, character.GetOrCreateTarget(targetCharacter));
            HasUserTarget = true;
        }
        public WaitAndFaceTarget(Animation anim, Animation upperBodyAnim, TimeSpan waitTime) : base(anim, upperBodyAnim)
        {
            WaitTime = waitTime;
        }
        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);
            reflector.Add(ref StartTime);
            reflector.Add(ref WaitTime);
        }
        public override GoalType GetGoalType()
        {
            return GoalType.WaitAndFaceTarget;
        }
        public override bool IsPossible(Character character, Goal parent)
        {
            if (IsTargetDeleted())
                return false;
            return base.IsPossible(character, parent);
        }
        public override void OnActivate(Character character, Goal parent)
        {
            base.OnActivate(character, parent);
            StartTime = Session.Instance.Time;
        }
        
        public override void Update(Character character, Goal parent)
        {
            base.Update(character, parent);
            // Uses session time: with StartTime at 100 s and WaitTime 60 s, the first Update at
            // 160 s or later calls OnTimeout.
            if (Session.Instance.Time - StartTime >= WaitTime)
            {
                OnTimeout();
            }
        }
        public virtual void OnTimeout()
        {
            Finished = true;
        }

    }
}
