// Stands in for the game's missing world editor, the tool that made the new-game world: writes
// Terrain.map with the game's own classes and saves it through Session.Reflect and the game's
// CustomBinaryWriter, the code a save game goes through, so that Session.Load(reader, true) reads
// it back by construction. What the world holds is in NewWorld.cs.
//
// Usage (needs a display and sound output: xvfb-run -a, ALSOFT_DRIVERS=null):
//   WorldBuilder <game folder>
// <game folder> is the folder the game runs from (its executable's folder). It must already hold
// the ContentBuilder's output: Content/*.pak, MusicContent/, FixedTerrain.map,
// CharacterDatabase.cdb. The world is written to <game folder>/Terrain.map.
//
// The game's content managers and TitleContainer read from the folder of the running program, so
// those inputs are linked into this program's own folder first. The game itself (GameImpl) then
// runs in a window until its init steps have loaded all content and its title menu is up; the
// world is built, saved, loaded back the way a new game loads it, and the program ends. Exit code
// 0 on success, 1 on any failure.
using System;
using System.IO;
using Microsoft.Xna.Framework;
using ZombieApocalypse;

namespace WorldBuilder
{
	public static class Program
	{
		/// <summary>The inputs the game reads through TitleContainer, as the ContentBuilder writes them.</summary>
		private static readonly string[] Inputs = { "Content", "MusicContent", "FixedTerrain.map", "CharacterDatabase.cdb" };

		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: WorldBuilder <game folder>");
				return 2;
			}
			string gameFolder = Path.GetFullPath(args[0]);
			string output = Path.Combine(gameFolder, "Terrain.map");

			// WorldBuilderGame ends the program itself once the world is written (or has failed); a
			// game that stops before that has failed.
			try
			{
				LinkInputs(gameFolder);
				using (WorldBuilderGame game = new WorldBuilderGame(output))
				{
					game.Run();
				}
				Console.Error.WriteLine("The game stopped before the world was written.");
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			Environment.Exit(1);
			return 1;
		}

		/// <summary>
		/// Makes each input of the game folder visible in this program's folder, by a symbolic link.
		/// A link from an earlier run is made again; a real file or folder already there is used as
		/// it is.
		/// </summary>
		private static void LinkInputs(string gameFolder)
		{
			string ownFolder = Path.GetFullPath(AppContext.BaseDirectory);
			if (string.Equals(ownFolder.TrimEnd('/'), gameFolder.TrimEnd('/'), StringComparison.Ordinal))
			{
				return;
			}
			foreach (string name in Inputs)
			{
				string source = Path.Combine(gameFolder, name);
				string link = Path.Combine(ownFolder, name);
				bool isFolder = Directory.Exists(source);
				if (!isFolder && !File.Exists(source))
				{
					throw new FileNotFoundException("Missing game input (run the ContentBuilder on the game folder first)", source);
				}

				FileSystemInfo existing = isFolder ? new DirectoryInfo(link) : new FileInfo(link);
				if (existing.LinkTarget != null)
				{
					existing.Delete();
				}
				else if (existing.Exists)
				{
					continue;
				}

				if (isFolder)
				{
					Directory.CreateSymbolicLink(link, source);
				}
				else
				{
					File.CreateSymbolicLink(link, source);
				}
			}
		}
	}

	/// <summary>
	/// The game, run until its content is loaded; then the world is built and the game ends.
	/// </summary>
	public class WorldBuilderGame : GameImpl
	{
		/// <summary>Longest wait for the content to load before giving up.</summary>
		private static readonly TimeSpan LoadTimeout = TimeSpan.FromMinutes(10);

		private readonly string _output;
		private readonly DateTime _deadline;
		private readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();

		public WorldBuilderGame(string output)
		{
			this._output = output;
			this._deadline = DateTime.UtcNow + LoadTimeout;

			// Windowed, so the init steps run on the game's loading thread whether or not the
			// window has the focus (full screen runs them only while the window is active).
			this.GraphicsDeviceManager.IsFullScreen = false;

			// Each graphics resource made on the loading thread waits for the game loop to make it
			// on the loop's thread, which takes one frame, and the init steps make thousands of
			// them. A small window (cheap loading-screen frames under a software renderer) and
			// frames as fast as they come (no fixed 60 Hz step, no vsync) cut the load from
			// minutes to seconds. Nothing is shown or played, so neither matters otherwise.
			this.GraphicsDeviceManager.PreferredBackBufferWidth = 320;
			this.GraphicsDeviceManager.PreferredBackBufferHeight = 180;
			this.IsFixedTimeStep = false;
			this.GraphicsDeviceManager.SynchronizeWithVerticalRetrace = false;
		}

		protected override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			// The game catches what its own update throws and shows it on its error screen, which
			// would wait for input forever.
			if (this.ExceptionToHandle != null)
			{
				Console.Error.WriteLine("The game failed while loading its content: " + this.ExceptionToHandle);
				Finish(1);
				return;
			}

			if (this.GetState() == GameState.TitleMenu)
			{
				Console.WriteLine("Content loaded after " + (int)this._clock.Elapsed.TotalSeconds + " s; building the world");
				try
				{
					NewWorld.Build(this._output);
					Console.WriteLine("Written after " + (int)this._clock.Elapsed.TotalSeconds + " s; loading it back as a new game");
					Console.WriteLine("Loaded back: " + NewWorld.CheckLoadsAsNewGame(this._output));
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
					Finish(1);
				}
				Console.WriteLine("New-game world written to " + this._output + " (" + new FileInfo(this._output).Length + " bytes) after " + (int)this._clock.Elapsed.TotalSeconds + " s");
				Finish(0);
			}
			else if (DateTime.UtcNow > this._deadline)
			{
				Console.Error.WriteLine("The game's content did not finish loading within " + LoadTimeout.TotalMinutes + " minutes (state " + this.GetState() + ").");
				Finish(1);
			}
		}

		/// <summary>
		/// Ends the program at once with the exit code. Game.Exit would not do: the game's
		/// UnloadContent kills its own process, so the exit code would be lost.
		/// </summary>
		private static void Finish(int exitCode)
		{
			Console.Out.Flush();
			Environment.Exit(exitCode);
		}
	}
}
