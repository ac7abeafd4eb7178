using System;

namespace ZombieApocalypse
{
	public static class Program
	{
		/// <summary>
		/// The main thread runs in a single-threaded COM apartment, as Windows window code expects.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			using (GameImpl game = new GameImpl()) {
				game.Run();
			}
		}
	}
}
