/*
 * Plain records that can be saved through a reflector. QueuedEvent holds an event with its actor,
 * target and the time it was queued. Variable holds a float value keyed by a name hash.
 * InterestingSpeaker holds a speaker with a countdown and an interestingness score. Each record
 * has a Create factory that fills every field and a Reflect that adds every field.
 */
using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    public struct QueuedEvent : IReflectable
    {
        public CoreLib.Event Event;
        public Character Actor;
        public Character Target;
        public TimeSpan QueuedTime;

        public static QueuedEvent Create(CoreLib.Event e, Character actor, Character target, TimeSpan time)
        {
            QueuedEvent queued = new QueuedEvent();
            queued.Event = e;
            queued.Actor = actor;
            queued.Target = target;
            queued.QueuedTime = time;

            return queued;
        }

        public void Reflect(Reflector reflector)
        {
            // Only these six fields of the Event are added one by one; any other field the Event
            // has is not saved through this record.
            reflector.Add(ref Event.Type);
            reflector.Add(ref Event.SubjectHash);
            reflector.Add(ref Event.ObjectHash);
            reflector.Add(ref Event.Data);
            reflector.Add(ref Event.Secret);
            reflector.Add(ref Event.Delay);
            reflector.Add(ref Actor);
            reflector.Add(ref Target);
            reflector.Add(ref QueuedTime);
        }
    }

    public struct Variable : IReflectable
    {
        /// <summary>
        /// Variables are identified by the hash of their name, not by the name itself.
        /// </summary>
        public int NameHash;
        public float Value;

        public static Variable Create(int nameHash, float value)
        {
            return new Variable()
            {
                NameHash = nameHash,
                Value = value,
            };
        }

        public void Reflect(Reflector reflector)
        {
            reflector.Add(ref NameHash);
            reflector.Add(ref Value);
        }
    }

    /// <summary>
    /// Internal rather than public, so only code in this assembly can build one.
    /// </summary>
    struct InterestingSpeaker : IReflectable
    {
        public Character Speaker;
        public int FinishedCountdown;
        public int Interestingness;

        public static InterestingSpeaker Create(Character speaker, int finishedCountdown, int interestingness)
        {
            InterestingSpeaker interestingSpeaker = new InterestingSpeaker();
            interestingSpeaker.Speaker = speaker;
            interestingSpeaker.FinishedCountdown = finishedCountdown;
            interestingSpeaker.Interestingness = interestingness;

            return interestingSpeaker;
        }

        public void Reflect(Reflector reflector)
        {
            reflector.Add(ref Speaker);
            reflector.Add(ref FinishedCountdown);
            reflector.Add(ref Interestingness);
        }
    }
}
