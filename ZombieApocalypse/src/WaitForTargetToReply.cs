/*
 * Waits up to 60 seconds of session time, facing the target, for a reply to this character's last
 * speech. The speech and its text are kept, and GetSpeech exposes the speech.
 */
using System;
using CoreLib;

namespace ZombieApocalypse
{
    public class WaitForTargetToReply : WaitAndFaceTarget, ISpeechGoal
    {
        public Speech MyLastSpeech;
        public string MyLastSpeechText;
        public WaitForTargetToReply() { }
        public WaitForTargetToReply(Speech myLastSpeech, string myLastSpeechText)
            : base(TimeSpan.FromSeconds(60))
        {
            MyLastSpeech = myLastSpeech;
            MyLastSpeechText = myLastSpeechText;
        }
        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);
            reflector.Add(ref MyLastSpeech);
            reflector.Add(ref MyLastSpeechText);
        }
        public override GoalType GetGoalType()
        {
            return GoalType.WaitForTargetToReply;
        }
        public Speech GetSpeech()
        {
            return MyLastSpeech;
        }
        public override int OnlyFaceTargetIfInRange() { 
            // Same range rule as PlayerChooseReply, applied to MyLastSpeech, which must be
            // non-null here.
            if (!MyLastSpeech.CanTalkOutOfRange) 
                return 0; 
            else
                return SpeakToTarget.MaxFaceTargetDist; 
        }
    }
}
