namespace ZombieApocalypse
{
	/// <summary>
	/// Data versions that Reflect methods compare reflector.Version against.
	/// </summary>
	public static class GameVersion
	{
		public const int v220 = 220;
		public const int v230 = 230;

		/// <summary>
		/// The version of the data this build writes; data from a later version can't be read.
		/// </summary>
		public const int Current = 233;
	}
}
