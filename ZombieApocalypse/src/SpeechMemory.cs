/*
 * Remembers a speech, the session time at which the record was created and the target's Id, with 0
 * when there is no target; Reflect hands all three fields to the reflector.
 */
using CoreLib;
using Microsoft.Xna.Framework;
using System;

namespace ZombieApocalypse;

public struct SpeechMemory : IReflectable
{
    public Speech Speech;
    public TimeSpan SpokenTime;
    public int TargetId;

    public static SpeechMemory Create(Speech speech, Character target)
    {
        return new SpeechMemory
        {
            Speech = speech,
            SpokenTime = Session.Instance.Time,
            TargetId = target != null ? target.Id : 0,
        };
    }

    public void Reflect(Reflector reflector)
    {
        reflector.Add(ref Speech);
        reflector.Add(ref SpokenTime);
        reflector.Add(ref TargetId);
    }
}
