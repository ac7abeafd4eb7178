/*
 * Holds a speech waiting to be said, the character it is aimed at and the time of the last failed
 * attempt, and hands all three fields to a Reflector in that order.
 */
using CoreLib;
using Microsoft.Xna.Framework;
using System;

namespace ZombieApocalypse;

public struct QueuedSpeech : IReflectable
{
    public Speech Speech;
    public Character Target;
    public TimeSpan LastFailedAttemptTime;

    public static QueuedSpeech Create(Speech speech, Character target, TimeSpan lastFailedAttemptTime)
    {
        return new QueuedSpeech { Speech = speech, Target = target, LastFailedAttemptTime = lastFailedAttemptTime };
    }

    public void Reflect(Reflector reflector)
    {
        reflector.Add(ref Speech);
        reflector.Add(ref Target);
        reflector.Add(ref LastFailedAttemptTime);
    }
}
