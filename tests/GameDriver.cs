using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The running program fills singletons and static content that other test classes expect bare,
// so its tests go last (see GameLast).
[assembly: TestCollectionOrderer("ZombieApocalypse.Tests.GameLast", "Tests")]

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// Runs the real program, one <see cref="GameImpl"/> for the whole test run, the way
	/// Program.Main does, but frame by frame: each step is one pass of MonoGame's desktop run loop
	/// (pump the window's events, Tick, run work queued for the main thread). MonoGame's Run()
	/// can't be used, because it only returns through UnloadContent, which ends the process.
	/// Everything touching the game runs on one thread of its own, as the GL context belongs to
	/// the thread that made it. Keys are pressed through MonoGame's own key list, which
	/// Keyboard.GetState reads and the game's Input picks up in its Update. The window shows on
	/// Xvfb and gets the focus, so the program is active as on a desktop: it preloads one init
	/// step per frame in full screen and takes input.
	/// </summary>
	public sealed class GameDriver
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		static readonly Assembly MonoGame = typeof(Game).Assembly;
		static readonly MethodInfo PumpEvents = MonoGame.GetType("Microsoft.Xna.Framework.SdlGamePlatform").GetMethod("SdlRunLoop", Any);
		static readonly MethodInfo RunMainThreadWork = MonoGame.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", Any);
		static readonly MethodInfo DisposeContexts = typeof(Microsoft.Xna.Framework.Graphics.GraphicsDevice).GetMethod("DisposeContexts", Any);

		// One program per process (MonoGame allows one Game): every driver shares it.
		static readonly object Lock = new object();
		static BlockingCollection<Action> _work;
		static Thread _thread;
		static object _platform;
		static List<Keys> _keys;
		static GameImpl _program;
		static string _storageRoot;
		static bool _exitRequested;
		static bool _stuck;

		public GameImpl Game { get { return _program; } }
		/// <summary>The folder the storage stand-in keeps settings and saves in for this run.</summary>
		public string StorageRoot { get { return _storageRoot; } }
		/// <summary>True once the program asked MonoGame to end its run (Game.Exit).</summary>
		public bool ExitRequested { get { return _exitRequested; } }

		public GameDriver()
		{
			lock (Lock) {
				if (_program == null) {
					this.Start();
				}
			}
		}

		void Start()
		{
			// A private storage folder holding a settings file in the program's own format:
			// English, default keys, full screen at the display's size (the first-run default).
			_storageRoot = Path.Combine(Path.GetTempPath(), "za-tests-" + Environment.ProcessId);
			StorageDevice.RootPath = _storageRoot;
			string container = Path.Combine(_storageRoot, GameImpl.StorageDisplayName);
			Directory.CreateDirectory(container);
			SettingsData settings = new SettingsData {
				Version = 10, ScreenSize = 1.0f, SoundFXVolume = 10, MenuSoundVolume = 10, MusicVolume = 8,
				Language = Language.English, FullScreen = true, Is60Fps = false, MouseSensitivity = 1.0f,
				DisplaySizeX = 0, DisplaySizeY = 0, DefaultWASD = true, OverriddenControls = new List<OverriddenInput>(),
			};
			using (Stream s = File.Create(Path.Combine(container, "settings.xml"))) {
				new XmlSerializer(typeof(SettingsData)).Serialize(s, settings);
			}
			AppDomain.CurrentDomain.ProcessExit += (sender, args) => {
				try {
					Directory.Delete(_storageRoot, true);
				} catch (Exception) {
				}
			};

			// Other test classes leave bare stand-ins in the program's singletons; the program
			// starts, as in a fresh process, with none.
			Session.Instance = null;
			Hud.Instance = null;
			Terrain.Instance = null;
			GameObjectManager.Instance = null;

			_work = new BlockingCollection<Action>();
			_thread = new Thread(() => {
				foreach (Action a in _work.GetConsumingEnumerable()) {
					a();
				}
			});
			_thread.IsBackground = true;
			_thread.Start();

			this.Run(() => {
				_program = new GameImpl();
				_platform = typeof(Game).GetField("Platform", Any).GetValue(_program);
				// Game.Exit ends the run through UnloadContent, which ends the process (the test
				// host here): the harness notes the request and cancels it.
				_program.Exiting += (sender, args) => {
					_exitRequested = true;
					args.Cancel = true;
				};
				_keys = (List<Keys>)typeof(Keyboard).GetField("_keys", Any).GetValue(null);
				// What Game.Run does before its loop: initialise (device, LoadContent), start the
				// clock, and show the window.
				typeof(Game).GetMethod("DoInitialize", Any).Invoke(_program, null);
				typeof(Game).GetField("_gameTimer", Any).SetValue(_program, Stopwatch.StartNew());
				typeof(Game).GetField("_initialized", Any).SetValue(_program, true);
				// Frames follow each other without waiting out the frame time, one update each.
				// Movement, fades and menus step by FrameTime per update, but the session's clock
				// (Session.Update) moves on by the wall time the frame took (at most
				// MaxElapsedTime), so a slow frame here is a long one in the world; tests that need
				// the two in step set IsFixedTimeStep themselves (CombatAndTalkJobTests).
				_program.IsFixedTimeStep = false;
				Type sdlWindow = MonoGame.GetType("Sdl+Window");
				((Delegate)sdlWindow.GetField("Show", Any).GetValue(null)).DynamicInvoke(_program.Window.Handle);
			});
		}

		/// <summary>
		/// Runs the action on the game's thread (at once when already on it) and waits for it. A
		/// program that hangs fails this test and every later one at once, instead of the run.
		/// </summary>
		public void Run(Action action)
		{
			if (Thread.CurrentThread == _thread) {
				action();
				return;
			}
			Assert.False(_stuck, "the program's thread hung in an earlier test");
			Exception error = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			_work.Add(() => {
				try {
					action();
				} catch (Exception e) {
					error = e;
				}
				done.Set();
			});
			if (!done.Wait(TimeSpan.FromMinutes(5))) {
				_stuck = true;
				Assert.Fail("the program's thread did not finish within 5 minutes (state " + _program.GetState() + ")");
			}
			if (error != null) {
				throw new TargetInvocationException(error);
			}
		}

		public T Get<T>(Func<T> func)
		{
			T value = default(T);
			this.Run(() => value = func());
			return value;
		}

		/// <summary>One pass of the desktop run loop.</summary>
		void Step()
		{
			PumpEvents.Invoke(_platform, null);
			_program.Tick();
			RunMainThreadWork.Invoke(null, null);
			DisposeContexts.Invoke(null, null);
		}

		public void Frames(int count)
		{
			this.Run(() => {
				for (int i = 0; i < count; i++) {
					this.Step();
				}
			});
		}

		/// <summary>Runs frames until the condition holds (checked between frames) or the frames run out.</summary>
		public bool RunUntil(Func<bool> condition, int maxFrames = 1200)
		{
			return this.Get(() => {
				for (int i = 0; i < maxFrames; i++) {
					if (condition()) {
						return true;
					}
					this.Step();
				}
				return condition();
			});
		}

		/// <summary>
		/// Moves the pointer to the point of the game's screen (as the HUD reads it). The display
		/// reads the pointer back shifted by where the window first stood, so the shift seen is
		/// taken off.
		/// </summary>
		public void PointerTo(Func<Vector2> at)
		{
			Point offset = Point.Zero;
			for (int i = 0; i < 2; i++) {
				offset += this.Get(() => {
					Point want = _program.GetScreenRect().Location + at().ToPoint();
					Mouse.SetPosition(want.X - offset.X, want.Y - offset.Y);
					this.Frames(2);
					return Mouse.GetState().Position - want;
				});
			}
		}

		public static void Xdotool(string args)
		{
			using (Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false })) {
				p.WaitForExit();
			}
		}

		/// <summary>Presses a mouse button (1 left, 2 middle) for some frames and lets it go.</summary>
		public void Click(int button, int heldFrames = 1)
		{
			this.Run(() => Xdotool("mousedown " + button));
			this.Frames(heldFrames);
			this.Run(() => Xdotool("mouseup " + button));
			this.Frames(1);
			// Apart from the next click, so that the two don't make a double click.
			this.Frames(8);
		}

		/// <summary>Holds the key the program binds to the function for one frame, then lets it go for one.</summary>
		public void Press(InputFunction function)
		{
			this.PressKey(this.Get(() => _program.Input.InputMappings[(int)function].Key));
		}

		/// <summary>Holds the key for one frame, then lets it go for one.</summary>
		public void PressKey(Keys key)
		{
			this.Run(() => {
				_keys.Add(key);
				this.Step();
				_keys.Remove(key);
				this.Step();
			});
		}

		static object Field(object obj, Type type, string name)
		{
			return type.GetField(name, Any).GetValue(obj);
		}

		/// <summary>
		/// The menu now taking input: the program's current menu, followed down through its open
		/// child menus (a parent hands over to its child once it has faded out).
		/// </summary>
		public BaseMenu ActiveMenu
		{
			get {
				return this.Get(() => {
					BaseMenu menu = (BaseMenu)Field(this.Game, typeof(GameImpl), "_titleMenu");
					while (menu != null) {
						BaseMenu child = (BaseMenu)Field(menu, typeof(BaseMenu), "ChildMenu");
						if (child == null || (float)Field(menu, typeof(BaseMenu), "Transition") != 0.0f) {
							break;
						}
						menu = child;
					}
					return menu;
				});
			}
		}

		/// <summary>Waits until a menu of the named class (some are internal) is fully shown and takes input.</summary>
		public BaseMenu WaitForMenu(string className)
		{
			BaseMenu menu = null;
			bool ready = this.RunUntil(() => {
				menu = this.ActiveMenu;
				return menu != null && menu.GetType().Name == className && (float)Field(menu, typeof(BaseMenu), "Transition") == 1.0f;
			});
			Assert.True(ready, "expected " + className + ", found " + (menu == null ? "no menu" : menu.GetType().Name) + " in state " + this.Get(() => this.Game.GetState()));
			return menu;
		}

		/// <summary>
		/// On the menu now shown, moves the selection with the menu keys to the item whose caption
		/// is the text key's translation (or starts with it and a space, as "Awardments (3/40)"). The mouse is first put in the window's corner, away from
		/// the items, so that a hover does not pick one.
		/// </summary>
		public void Select(string textKey)
		{
			this.Run(() => {
				Mouse.SetPosition(0, 0);
				this.Step();
			});
			BaseMenu menu = this.ActiveMenu;
			string caption = this.Get(() => GameImpl.Translate(textKey));
			List<MenuItem> items = this.Get(() => (List<MenuItem>)Field(menu, typeof(BaseMenu), "Items"));
			int target = this.Get(() => items.FindIndex(i => i.Caption == caption || i.Caption.StartsWith(caption + " ")));
			Assert.True(target >= 0, caption + " is not on " + menu.GetType().Name);
			for (int i = 0; i < 2 * items.Count; i++) {
				int selected = this.Get(() => items.IndexOf(menu.SelectedMenuItem));
				if (selected == target) {
					break;
				}
				this.Press(selected < target ? InputFunction.Menu_Down : InputFunction.Menu_Up);
			}
			Assert.Equal(items[target].Caption, this.Get(() => menu.SelectedMenuItem.Caption));
		}

		/// <summary>Selects the item (see Select) and chooses it with the menu's main action.</summary>
		public void Choose(string textKey)
		{
			this.Select(textKey);
			this.Press(InputFunction.Menu_MainAction);
		}

		/// <summary>
		/// Chooses the title menu item that starts a game (new, latest save, cheats), skips the
		/// intro with the main action and waits for the running game, its quest pop-ups closed.
		/// </summary>
		public void Play(string textKey)
		{
			this.Choose(textKey);
			Assert.True(this.RunUntil(() => _program.GetState() == GameState.Intro || _program.GetState() == GameState.RunningSession || _program.ExceptionToHandle != null, 3000));
			for (int i = 0; i < 4 && this.Get(() => _program.GetState()) == GameState.Intro; i++) {
				this.Press(InputFunction.Menu_MainAction);
				this.Frames(30);
			}
			Assert.True(this.RunUntil(() => _program.GetState() == GameState.RunningSession || _program.ExceptionToHandle != null, 600));
			Assert.True(_program.ExceptionToHandle == null, "the program shows its error screen: " + _program.ExceptionToHandle);
			// The pop-ups of the quests the story's start discovers are closed (as their close
			// buttons do), so that they take no key or click meant for the game.
			Assert.True(this.RunUntil(() => {
				NotificationManager popups = Hud.Instance.NotificationManager;
				popups.OnContinueAnyway();
				return StoryManager.Instance.DiscoveredQuests.Count > 0 && !popups.IsDisplayingNotification() && StoryManager.Instance.DiscoveredQuests.Keys.All(q => !popups.IsNewQuestNotificationInPipeline(q));
			}, 300), "the new quests' pop-ups stay");
		}

		/// <summary>
		/// The controlled character says the line with the text key to listener, as a player picks
		/// it: once the cursor on listener offers it (frames run until then), the selection is put
		/// on it, as the speech keys move it, and the HUD carries out TalkTo.
		/// </summary>
		public void Say(Character listener, string textKey)
		{
			Cursor cursor = this.Get(() => Hud.Instance.Cursor);
			int option = -1;
			Assert.True(this.RunUntil(() => {
				Hud.Instance.TargetObject = listener;
				cursor.HandleInput(_program.Input);
				List<SpeechWithCachedPriority> options = (List<SpeechWithCachedPriority>)Field(cursor, typeof(Cursor), "SpeechOptions");
				option = options.FindIndex(o => o.Enabled && GameImpl.Translate(o.Speech.Hash) == textKey);
				return option >= 0 && cursor.GetMainAction() == CursorAction.TalkTo;
			}, 600), textKey + " is not offered: " + this.Get(() => cursor.GetMainAction()));
			this.Run(() => {
				typeof(Cursor).GetField("SelectedSpeechOption", Any).SetValue(cursor, option);
				Hud.Instance.ExecuteCursorAction(CursorAction.TalkTo);
			});
		}

		/// <summary>
		/// Sets the L33T awardment's progress (full progress is cheat mode) and rebuilds the title
		/// menu shown, as its items depend on cheat mode (the rebuild a font change makes: it
		/// also resets the count of items slid in, which a shorter list would overrun).
		/// </summary>
		public void SetCheatProgress(int progress)
		{
			this.Run(() => {
				Awardments.Instance.AwardmentInfo[(int)Awardment.L33T].Progress = progress;
				this.ActiveMenu.OnFontModeChanged();
			});
			this.WaitForMenu("TitleMenu");
		}

		/// <summary>
		/// Brings the program back to its title menu: from a running game through the pause menu's
		/// quit, as a player does.
		/// </summary>
		public void ToTitleMenu()
		{
			Assert.True(this.RunUntil(() => _program.ExceptionToHandle != null || _program.GetState() == GameState.TitleMenu || _program.GetState() == GameState.RunningSession || _program.GetState() == GameState.PauseMenu, 3000), "state " + this.Get(() => _program.GetState()));
			Assert.True(_program.ExceptionToHandle == null, "the program shows its error screen: " + _program.ExceptionToHandle);
			if (this.Get(() => _program.GetState()) == GameState.RunningSession) {
				this.Run(() => Session.Instance.ForceCloseCheatMenu());
				this.Press(InputFunction.TitleMenu);
				this.WaitForMenu("TitleMenu");
			}
			if (this.Get(() => _program.GetState()) == GameState.PauseMenu) {
				this.Choose("MENU_QuitGame");
			}
			Assert.True(this.RunUntil(() => _program.ExceptionToHandle != null || _program.GetState() == GameState.TitleMenu, 3000));
			this.WaitForMenu("TitleMenu");
		}
	}

	/// <summary>
	/// Tests that drive the one running program. They run alone, after all other test classes
	/// (the program fills singletons and static content that those set up bare): first "Game
	/// start" (its start and title menu), then "Game" (one class after another in no set order),
	/// then "Game end".
	/// </summary>
	[CollectionDefinition("Game start", DisableParallelization = true)]
	public class GameStartCollection : ICollectionFixture<GameDriver>
	{
	}

	[CollectionDefinition("Game", DisableParallelization = true)]
	public class GameCollection : ICollectionFixture<GameDriver>
	{
	}

	/// <summary>The tests that end the program's run: after the "Game" ones.</summary>
	[CollectionDefinition("Game end", DisableParallelization = true)]
	public class GameEndCollection : ICollectionFixture<GameDriver>
	{
	}

	/// <summary>Runs the program's collections after all others, in the order above.</summary>
	public class GameLast : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
		{
			return testCollections.OrderBy(c => Array.IndexOf(new[] { "Game start", "Game", "Game end" }, c.DisplayName));
		}
	}

	/// <summary>Orders a class's tests as they are written in its file.</summary>
	public class InWrittenOrder : ITestCaseOrderer
	{
		public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
		{
			return testCases.OrderBy(t => ((ReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
		}
	}
}
