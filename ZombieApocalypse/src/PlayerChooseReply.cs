/*
 * A face-target goal that holds the speech the player is replying to and exposes it through
 * GetSpeech.
 */
using CoreLib;

namespace ZombieApocalypse
{
    public class PlayerChooseReply : FaceTarget, ISpeechGoal
    {
        public Speech SpeechToReplyTo;
        public PlayerChooseReply() { }
        public PlayerChooseReply(Speech speechToReplyTo) { SpeechToReplyTo = speechToReplyTo; }
        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);
            reflector.Add(ref SpeechToReplyTo);
        }
        public override GoalType GetGoalType()
        {
            return GoalType.PlayerChooseReply;
        }
        public Speech GetSpeech()
        {
            return SpeechToReplyTo;
        }
        public override int OnlyFaceTargetIfInRange() { 
            // When the speech can't be talked out of range, 0 makes the character face the target
            // at any distance; otherwise facing stops beyond MaxFaceTargetDist. SpeechToReplyTo
            // must be non-null by then.
            if (!SpeechToReplyTo.CanTalkOutOfRange) 
                return 0; 
            else
                return SpeakToTarget.MaxFaceTargetDist; 
        }
    }

}
