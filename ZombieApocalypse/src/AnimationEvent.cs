/*
 * Holds one timed animation event: which event, when it fires, and whether it targets the upper
 * body, a flag that stays publicly writable.
 */
using System;
using CoreLib;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	public class AnimationEvent
	{
		public AnimationEvent(AnimationEventType eventType, TimeSpan time, bool upperBody)
		{
			this.EventType = eventType;
			this.Time = time;
			this.UpperBody = upperBody;
		}

		public AnimationEventType EventType { get; private set; }

		public TimeSpan Time { get; private set; }

		public bool UpperBody;
	}
}
