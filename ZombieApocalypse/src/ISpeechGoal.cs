/*
 * Implemented by goals that supply a CoreLib Speech through GetSpeech.
 */
using CoreLib;

namespace ZombieApocalypse
{
    public interface ISpeechGoal
    {
        Speech GetSpeech();
    }
}
