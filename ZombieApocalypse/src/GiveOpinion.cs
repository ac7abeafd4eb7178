/*
 * Makes a character speak its opinion of the target as a queue of speeches played one after
 * another. OnActivate picks up to three opinion speeches from the character's memories about the
 * target and adds a general ask-opinion speech. It loads the first of these into the inherited
 * Speech and SpeechParam before the base activation uses them. Each time a speech finishes, the
 * next queued one is handed back as the continuation until the queue is empty.
 */
using System;
using System.Collections.Generic;
using CoreLib;

namespace ZombieApocalypse
{
    public class GiveOpinion : SpeakToTarget
    {
        /// <summary>
        /// Starts with no speech; PopSpeech supplies the first one in OnActivate.
        /// </summary>
        public GiveOpinion() : base((Speech)null) { }
        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);
            reflector.Add(ref _speeches);
        }

        public struct SpeechWithParams : IReflectable
        {
            public Speech Speech;
            public int Params;
            public static SpeechWithParams Create(Speech speech, int p)
            {
                return new SpeechWithParams() { Speech = speech, Params = p };
            }
            public void Reflect(Reflector reflector)
            {
                reflector.Add(ref Speech);
                reflector.Add(ref Params);
            }
        }
        /// <summary>
        /// Pending speeches in play order. The queue goes through Reflect, so the remaining
        /// speeches are kept with the goal.
        /// </summary>
        private List<SpeechWithParams> _speeches = new List<SpeechWithParams>();

        public override GoalType GetGoalType()
        {
            return GoalType.GiveOpinion;
        }

        public override int OnlyFaceTargetIfInRange() { return 0; }

        public override void OnActivate(Character character, Goal parent)
        {
            Character targetCharacter = GetTargetCharacter();
            int count, index;
            // Scans memories in order and stops after three speeches are found; memories that
            // yield no speech don't count toward the three.
            for (count = 0, index = 0; index < character.Memories.Count && count < 3; index++)
            {
                if (character.Memories[index].Actor == targetCharacter)
                {
                    switch (character.Memories[index].Type)
                    {
                        case MemoryType.LeadershipCausedThirst:
                        case MemoryType.LeadershipCausedHunger:
                        case MemoryType.LeadershipCausedSleepDeprivation:
                            // Leadership memories with small impact are skipped: approval -0.3 and
                            // respect 0.5 give 0.8 and are skipped, while 0.6 and 0.5 give 1.1 and
                            // are kept. The continue moves on to the next memory, and the break
                            // only leaves the switch.
                            if (Math.Abs(character.Memories[index].ApprovalContribution) +
                                Math.Abs(character.Memories[index].RespectContribution) < 1)
                                continue;
                            break;
                    }
                        
                    // The memory's index is passed to the lookup and stored as the speech
                    // parameter.
                    Speech speech = StoryManager.Instance.GetSpeechForSituation(character, targetCharacter,
                        SpeechSituation.Opinion, index);
                    if (speech != null)
                    {
                        _speeches.Add(SpeechWithParams.Create(speech, index));
                        ++count;
                    }
                }
            }
            Speech speechGeneral = StoryManager.Instance.GetSpeechForSituation(character, targetCharacter,
                SpeechSituation.AskOpinion);
            if (speechGeneral != null)
                _speeches.Add(SpeechWithParams.Create(speechGeneral, 0));

            PopSpeech();
            base.OnActivate(character, parent);
        }
        public override void OnSpeechFinishedEx(Character character, Goal parent, bool interrupted, ref Speech cont)
        {
            if (PopSpeech())
                cont = Speech;
        }
        private bool PopSpeech()
        {
            if (_speeches.Count == 0)
                return false;
            Speech = _speeches[0].Speech;
            SpeechParam = _speeches[0].Params;
            _speeches.RemoveAt(0);
            return true;
        }
    }
}
