using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// A speech option with the priority it had when the options were evaluated. A priority of
	/// float.MinValue means its conditions fail: it is disabled, and only shown (greyed out) when
	/// the speech is flagged VisibleEvenIfDisabled. The speaker is already part of the priority.
	/// </summary>
	public struct SpeechWithCachedPriority
	{
		public Speech Speech;
		public float CachedPriority;
		/// <summary>
		/// Authored order, used to break priority ties.
		/// </summary>
		public int BaseOrder;
		public bool Visible;
		public bool Enabled;
		public bool Disabled;

		public SpeechWithCachedPriority(Speech speech, float priority, int baseOrder, Character speaker)
		{
			this.Speech = speech;
			this.CachedPriority = priority;
			this.BaseOrder = baseOrder;
			this.Enabled = priority != float.MinValue;
			this.Disabled = !this.Enabled;
			this.Visible = this.Enabled || speech.VisibleEvenIfDisabled;
		}
	}
}
