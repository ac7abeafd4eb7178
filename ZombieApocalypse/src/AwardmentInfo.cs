/*
 * Holds one awardment's counters; only Progress passes through the reflector, and a loaded
 * Progress above Required throws instead of being kept.
 */
using EasyPak;

namespace ZombieApocalypse
{
	public struct AwardmentInfo : IReflectable
	{
		public int NameHash;
		public int DescHash;
		public int Required;
		public int Progress;
		public int SortOrder;
		public bool Obtained
		{
			get { return (Progress >= Required); }
		}

		public void Reflect(Reflector reflector)
		{
			reflector.Add(ref Progress);

			if (Progress > Required)
			{
				throw new System.Exception("Invalid Awardment Data");
			}
		}

	}
}
