using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// What a character knows about one object it has seen or heard: where it was last and when.
	/// Characters keep these in Character.Targets; goals that use one hold a reference (RefCount),
	/// and unreferenced ones are forgotten 10 seconds after they were last seen.
	/// </summary>
	public class Target : IReflectable
	{
		public TileObject Object;
		/// <summary>
		/// Number of goals holding this target. Runtime only: loaded goals take their reference again.
		/// </summary>
		public int RefCount;
		/// <summary>
		/// Seen during the current think.
		/// </summary>
		public bool Visible;
		public Vector3 LastKnownPosition;
		public TimeSpan LastVisibleTime;

		public Target()
		{
		}

		public Target(TileObject obj)
		{
			this.Object = obj;
		}

		/// <summary>
		/// Session time since the object was last seen.
		/// </summary>
		public TimeSpan TimeSinceLastVisible
		{
			get { return Session.Instance.Time - this.LastVisibleTime; }
		}

		public void Reflect(Reflector reflector)
		{
			reflector.Add(ref this.Object);
			reflector.Add(ref this.Visible);
			reflector.Add(ref this.LastKnownPosition);
			reflector.Add(ref this.LastVisibleTime);
		}

		/// <summary>
		/// Called every think for referenced targets, after visibility was marked: the target stays
		/// visible only if it was seen at the current time, and a visible one is tracked.
		/// </summary>
		public void Update()
		{
			this.Visible = this.LastVisibleTime == Session.Instance.Time;
			if (this.Visible)
				UpdateLastKnownInfo();
		}

		/// <summary>
		/// The object is seen now.
		/// </summary>
		public void MarkVisible()
		{
			this.LastVisibleTime = Session.Instance.Time;
			this.Visible = true;
			UpdateLastKnownInfo();
		}

		/// <summary>
		/// The object made itself known (hit us, was heard, was locked on to): seen now.
		/// </summary>
		public void OnVisible()
		{
			MarkVisible();
			Update();
		}

		public void UpdateLastKnownInfo()
		{
			if (this.Object != null)
				this.LastKnownPosition = this.Object.Position;
		}
	}
}
