using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using CoreLib;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// Deletes the save slots the session jobs wrote into the run's storage folder, and tells the
	/// program again that there are none, so the title menu after them is as before.
	/// </summary>
	public sealed class SavedGamesCleanup : IDisposable
	{
		public void Dispose()
		{
			string container = Path.Combine(StorageDevice.RootPath, GameImpl.StorageDisplayName);
			if (Directory.Exists(container)) {
				foreach (string dir in Directory.GetDirectories(container)) {
					string name = Path.GetFileName(dir);
					if (name.StartsWith("autosave") || name.StartsWith("savegame")) {
						Directory.Delete(dir, true);
					}
				}
			}
			if (GameImpl.Instance != null) {
				GameImpl.Instance.HasAnySaveGames = false;
			}
		}
	}

	/// <summary>
	/// The jobs that go through a session, worked in the running program as a player does them:
	/// a new game through its intro, pausing and resuming, saving (pause menu, quick save,
	/// autosave), loading (load menu, the title menu's latest save, quick load), quitting to the
	/// title menu, the game-over screen and the ending. Each test gets the game it needs itself;
	/// the saves they write are removed afterwards.
	/// </summary>
	[Collection("Game")]
	[TestCaseOrderer("ZombieApocalypse.Tests.InWrittenOrder", "Tests")]
	public class SessionJobTests : IClassFixture<SavedGamesCleanup>
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		// The save menu lists the two autosave slots first (SaveGameMenu.NumAutoSaveSlots).
		const int AutosaveSlots = 2;

		readonly GameDriver _game;

		public SessionJobTests(GameDriver game)
		{
			this._game = game;
		}

		GameImpl Program
		{
			get { return this._game.Game; }
		}

		GameState State
		{
			get { return this._game.Get(() => this.Program.GetState()); }
		}

		void AssertNoError()
		{
			Exception e = this._game.Get(() => this.Program.ExceptionToHandle);
			Assert.True(e == null, e == null ? "" : e.ToString());
		}

		bool WaitForState(GameState state, int maxFrames = 3000)
		{
			return this._game.RunUntil(() => this.Program.GetState() == state || this.Program.ExceptionToHandle != null, maxFrames) && this.State == state;
		}

		string SlotFile(string slot, string file)
		{
			return Path.Combine(this._game.StorageRoot, GameImpl.StorageDisplayName, slot, file);
		}

		SaveGameData SlotInfo(string slot)
		{
			using (Stream s = File.OpenRead(this.SlotFile(slot, "info.xml"))) {
				return (SaveGameData)new XmlSerializer(typeof(SaveGameData)).Deserialize(s);
			}
		}

		/// <summary>From the title menu: New Game, then the intro's text is skipped and the intro closed.</summary>
		void StartNewGame()
		{
			this._game.ToTitleMenu();
			this._game.Choose("MENU_NewGame");
			Assert.True(this.WaitForState(GameState.Intro), "state " + this.State);
			for (int i = 0; i < 6 && this.State == GameState.Intro; i++) {
				this._game.Press(InputFunction.Menu_MainAction);
				this._game.Frames(30);
			}
			Assert.True(this.WaitForState(GameState.RunningSession, 600), "state " + this.State);
			this.AssertNoError();
		}

		/// <summary>A running game, faded in: the one running now, or a new one.</summary>
		Session Running()
		{
			if (this.State == GameState.PauseMenu) {
				this._game.WaitForMenu("TitleMenu");
				this._game.Choose("MENU_Resume");
			}
			if (!this.WaitForState(GameState.RunningSession, 120)) {
				this.StartNewGame();
			}
			Assert.True(this._game.RunUntil(() => Session.Instance.Transition == Session.TransitionFrames, 300));
			return this._game.Get(() => Session.Instance);
		}

		/// <summary>Esc in the running game: the pause menu once the game has faded out.</summary>
		void Pause()
		{
			this._game.Press(InputFunction.TitleMenu);
			Assert.True(this.WaitForState(GameState.PauseMenu, 300), "state " + this.State);
			this._game.WaitForMenu("TitleMenu");
		}

		/// <summary>
		/// Marks the game so that a save of it can be told apart: its count of world updates
		/// (saved with it) jumps to a value of its own. Its clock is left alone, as the living
		/// catch up on the time gone by.
		/// </summary>
		int Mark(Session session, int mark)
		{
			int frame = mark * 1000000;
			this._game.Run(() => session.Frame = frame);
			return frame;
		}

		/// <summary>The loaded game is the marked one: its update count goes on from the mark.</summary>
		void AssertLoaded(int mark, Session loaded)
		{
			Assert.InRange(this._game.Get(() => loaded.Frame), mark, mark + 3600);
		}

		/// <summary>The save menu (loading or saving) once its slots are listed.</summary>
		BaseMenu WaitForSlots()
		{
			BaseMenu menu = null;
			Assert.True(this._game.RunUntil(() => {
				menu = this._game.ActiveMenu;
				return menu != null && menu.GetType().Name == "SaveGameMenu" && menu.GetType().GetProperty("CurrentState").GetValue(menu).ToString() == "Selecting";
			}, 600));
			return this._game.WaitForMenu("SaveGameMenu");
		}

		/// <summary>Moves the selection to the item with the menu keys and chooses it (see GameDriver.Choose).</summary>
		void ChooseItem(BaseMenu menu, int target)
		{
			this._game.Run(() => Mouse.SetPosition(0, 0));
			this._game.Frames(1);
			List<MenuItem> items = this._game.Get(() => (List<MenuItem>)typeof(BaseMenu).GetField("Items", Any).GetValue(menu));
			for (int i = 0; i < 2 * items.Count; i++) {
				int selected = this._game.Get(() => items.IndexOf(menu.SelectedMenuItem));
				if (selected == target) {
					break;
				}
				this._game.Press(selected < target ? InputFunction.Menu_Down : InputFunction.Menu_Up);
			}
			Assert.Equal(target, this._game.Get(() => items.IndexOf(menu.SelectedMenuItem)));
			this._game.Press(InputFunction.Menu_MainAction);
		}

		/// <summary>Pause menu, Save game, the manual slot; back on the pause menu once it is written.</summary>
		void SaveThroughThePauseMenu(int slot)
		{
			this.Pause();
			this._game.Choose("MENU_SaveGame");
			BaseMenu menu = this.WaitForSlots();
			// Items: autosave 1-2, then the manual slots 1-6, then Back.
			this.ChooseItem(menu, AutosaveSlots + slot);
			Assert.True(this._game.RunUntil(() => this._game.ActiveMenu is TitleMenu && this.Program.GetState() == GameState.PauseMenu && File.Exists(this.SlotFile("savegame" + slot, "info.xml")), 1200));
			this.AssertNoError();
		}

		/// <summary>F9 in the running game; the autosave thread has written the slot afterwards.</summary>
		int QuickSave()
		{
			int slot = this._game.Get(() => this.Program.NextAutosaveSlot);
			this._game.Press(InputFunction.QuickSave);
			Assert.True(this._game.RunUntil(() => !this.Program.IsAutosaving(), 600));
			return slot;
		}

		[Fact]
		public void NewGameRunsTheIntroThenTheStartedSessionFadesInAndPlays()
		{
			this._game.ToTitleMenu();
			this._game.Choose("MENU_NewGame");
			Assert.True(this.WaitForState(GameState.Intro), "state " + this.State);
			// The new world is loaded from Terrain.map and started under the intro.
			Session session = this._game.Get(() => Session.Instance);
			Assert.NotNull(session);
			Assert.Equal(SessionState.Started, this._game.Get(() => session.State));
			Assert.Equal("Intro", this._game.ActiveMenu.GetType().Name);
			Assert.NotNull(this._game.Get(() => session.ControlledCharacter));
			Assert.Same(this._game.Get(() => session.CommunityManager.PlayerCommunity), this._game.Get(() => session.ControlledCharacter.Community));

			for (int i = 0; i < 6 && this.State == GameState.Intro; i++) {
				this._game.Press(InputFunction.Menu_MainAction);
				this._game.Frames(30);
			}
			Assert.True(this.WaitForState(GameState.RunningSession, 600), "state " + this.State);
			Assert.Same(session, this._game.Get(() => Session.Instance));

			// The picture fades in and the world's clock runs.
			TimeSpan time = this._game.Get(() => session.Time);
			int frame = this._game.Get(() => session.Frame);
			Assert.True(this._game.RunUntil(() => session.Transition == Session.TransitionFrames, 300));
			this._game.Frames(10);
			Assert.True(this._game.Get(() => session.Time) > time);
			Assert.True(this._game.Get(() => session.Frame) > frame);
			this.AssertNoError();
		}

		[Fact]
		public void EscPausesTheGameAndResumeOrEscContinuesTheSameOne()
		{
			Session session = this.Running();
			this.Pause();
			// The session stays loaded under the pause menu but does not run.
			Assert.Same(session, this._game.Get(() => Session.Instance));
			Assert.Equal(SessionState.Started, this._game.Get(() => session.State));
			int frame = this._game.Get(() => session.Frame);
			this._game.Frames(20);
			Assert.Equal(frame, this._game.Get(() => session.Frame));
			// A sound error raised under the pause menu waits for the title menu; the game stays.
			GameImpl game = this._game.Game;
			bool soundError = this._game.Get(() => game.SoundError);
			this._game.Run(() => game.SoundError = true);
			this._game.Frames(5);
			GameState paused = this.State;
			this._game.Run(() => game.SoundError = soundError);
			Assert.Equal(GameState.PauseMenu, paused);

			this._game.Choose("MENU_Resume");
			Assert.True(this.WaitForState(GameState.RunningSession, 300), "state " + this.State);
			Assert.Same(session, this._game.Get(() => Session.Instance));
			Assert.True(this._game.RunUntil(() => session.Frame > frame + 5, 60));

			// Esc (Back) on the pause menu resumes too.
			this.Pause();
			this._game.Press(InputFunction.Menu_Back);
			Assert.True(this.WaitForState(GameState.RunningSession, 300), "state " + this.State);
			Assert.Same(session, this._game.Get(() => Session.Instance));
			this.AssertNoError();
		}

		[Fact]
		public void SaveGameOnThePauseMenuWritesTheChosenSlot()
		{
			Session session = this.Running();
			TimeSpan time = this._game.Get(() => session.Time);
			this.SaveThroughThePauseMenu(1);

			Assert.True(File.Exists(this.SlotFile("savegame1", "savegame.sav")));
			Assert.Equal(this._game.Get(() => this.Program.ThumbnailBytes.Length), new FileInfo(this.SlotFile("savegame1", "thumbnail.argb")).Length);
			SaveGameData info = this.SlotInfo("savegame1");
			// Saved as the pause menu came up, a few frames after.
			Assert.InRange(info.GameTimeTicks, time.Ticks, (time + TimeSpan.FromSeconds(10)).Ticks);
			Assert.Equal(3, info.CommunitySize);
			Assert.True(this._game.Get(() => this.Program.HasAnySaveGames));
			// The game goes on where it was.
			this._game.Choose("MENU_Resume");
			Assert.True(this.WaitForState(GameState.RunningSession, 300));
			Assert.Same(session, this._game.Get(() => Session.Instance));
			this.AssertNoError();
		}

		[Fact]
		public void TheNewQuestsAutosaveAndQuickSaveTakeTurnsOnTheTwoAutosaveSlots()
		{
			// A new game discovers two quests: each one's pop-up, once shown, autosaves (unforced),
			// one slot after the other.
			DateTime before = DateTime.Now.AddSeconds(-2);
			int first = this._game.Get(() => this.Program.NextAutosaveSlot);
			this.StartNewGame();
			Assert.True(this._game.RunUntil(() => this.Program.NextAutosaveSlot == first && !this.Program.IsAutosaving() && File.Exists(this.SlotFile("autosave" + (1 - first), "info.xml")) && this.SlotInfo("autosave" + (1 - first)).Timestamp >= before, 3000), "no autosaves");
			Assert.True(this.SlotInfo("autosave" + first).Timestamp >= before);
			Assert.True(File.Exists(this.SlotFile("autosave" + first, "savegame.sav")));
			Assert.True(File.Exists(this.SlotFile("autosave" + first, "thumbnail.argb")));

			// F9 then takes the older slot.
			Assert.Equal(first, this.QuickSave());
			Assert.True(this.SlotInfo("autosave" + first).Timestamp >= this.SlotInfo("autosave" + (1 - first)).Timestamp);
			Assert.Equal(GameState.RunningSession, this.State);
			this.AssertNoError();
		}

		[Fact]
		public void QuitGameOnThePauseMenuEndsTheSessionAtTheTitleMenu()
		{
			Session session = this.Running();
			this.Pause();
			this._game.Choose("MENU_QuitGame");
			Assert.True(this.WaitForState(GameState.TitleMenu, 300), "state " + this.State);
			BaseMenu menu = this._game.WaitForMenu("TitleMenu");
			Assert.Null(this._game.Get(() => Session.Instance));
			Assert.Equal(SessionState.Unloaded, this._game.Get(() => session.State));

			// On the title menu Esc is no way out: neither a game nor the exit.
			this._game.Press(InputFunction.TitleMenu);
			this._game.Frames(10);
			Assert.Equal(GameState.TitleMenu, this.State);
			Assert.Same(menu, this._game.ActiveMenu);
			Assert.False(this._game.ExitRequested);
			this.AssertNoError();
		}

		[Fact]
		public void ResumeLastSaveAndQuickLoadContinueTheNewestSaveWithoutTheIntro()
		{
			Session session = this.Running();
			this.Mark(session, 50);
			this.SaveThroughThePauseMenu(2);
			this._game.Choose("MENU_Resume");
			Assert.True(this.WaitForState(GameState.RunningSession, 300));
			// The newest save: a quick save made later.
			int newest = this.Mark(session, 75);
			this.QuickSave();

			this._game.ToTitleMenu();
			this._game.Choose("MENU_ResumeLastSave");
			Assert.True(this.WaitForState(GameState.LoadingSession, 60));
			Assert.True(this.WaitForState(GameState.RunningSession), "state " + this.State);
			Session loaded = this._game.Get(() => Session.Instance);
			Assert.NotSame(session, loaded);
			this.AssertLoaded(newest, loaded);
			Assert.NotNull(this._game.Get(() => loaded.ControlledCharacter));
			this.AssertNoError();

			// F11 in the game does the same.
			Assert.True(this._game.RunUntil(() => loaded.Transition == Session.TransitionFrames, 300));
			this._game.Press(InputFunction.QuickLoad);
			Assert.True(this.WaitForState(GameState.LoadingSession, 120), "state " + this.State);
			Assert.True(this.WaitForState(GameState.RunningSession), "state " + this.State);
			Session quickLoaded = this._game.Get(() => Session.Instance);
			Assert.NotSame(loaded, quickLoaded);
			this.AssertLoaded(newest, quickLoaded);
			this.AssertNoError();
		}

		[Fact]
		public void TheLoadMenuLoadsTheChosenSlotNotTheNewest()
		{
			Session session = this.Running();
			int chosen = this.Mark(session, 100);
			this.SaveThroughThePauseMenu(3);
			this._game.Choose("MENU_Resume");
			Assert.True(this.WaitForState(GameState.RunningSession, 300));
			int quick = this.Mark(session, 125);
			int quickSlot = this.QuickSave();

			this._game.ToTitleMenu();
			this._game.Choose("MENU_LoadGame");
			BaseMenu menu = this.WaitForSlots();
			this.ChooseItem(menu, AutosaveSlots + 3);
			Assert.True(this.WaitForState(GameState.LoadingSession, 300), "state " + this.State);
			// A saved game goes straight back into play.
			Assert.True(this.WaitForState(GameState.RunningSession), "state " + this.State);
			Session loaded = this._game.Get(() => Session.Instance);
			this.AssertLoaded(chosen, loaded);
			this.AssertNoError();

			// The pause menu's Load game, here of the autosave slot, replaces the paused game.
			Assert.True(this._game.RunUntil(() => loaded.Transition == Session.TransitionFrames, 300));
			this.Pause();
			this._game.Choose("MENU_LoadGame");
			menu = this.WaitForSlots();
			this.ChooseItem(menu, quickSlot);
			Assert.True(this.WaitForState(GameState.LoadingSession, 300), "state " + this.State);
			Assert.Equal(SessionState.Unloaded, this._game.Get(() => loaded.State));
			Assert.True(this.WaitForState(GameState.RunningSession), "state " + this.State);
			this.AssertLoaded(quick, this._game.Get(() => Session.Instance));
			this.AssertNoError();
		}

		[Fact]
		public void GameOverOffersTheLatestSaveOrTheMainMenu()
		{
			Session session = this.Running();
			int saved = this.Mark(session, 150);
			this.QuickSave();
			this.Mark(session, 160);

			// The story's game-over event (the leader died).
			this._game.Run(() => StoryManager.TriggerEvent(new Event { Type = EventType.GameOver }, null, null));
			Assert.True(this.WaitForState(GameState.GameOverMenu, 300), "state " + this.State);
			this._game.WaitForMenu("GameOverMenu");
			// HUD_LoadLatestSavegame
			this._game.Press(InputFunction.Menu_MainAction);
			Assert.True(this.WaitForState(GameState.LoadingSession, 300), "state " + this.State);
			Assert.True(this.WaitForState(GameState.RunningSession), "state " + this.State);
			Session loaded = this._game.Get(() => Session.Instance);
			this.AssertLoaded(saved, loaded);

			// Again, and HUD_MainMenu this time.
			Assert.True(this._game.RunUntil(() => loaded.Transition == Session.TransitionFrames, 300));
			this._game.Run(() => StoryManager.TriggerEvent(new Event { Type = EventType.GameOver }, null, null));
			Assert.True(this.WaitForState(GameState.GameOverMenu, 300), "state " + this.State);
			this._game.WaitForMenu("GameOverMenu");
			this._game.Press(InputFunction.Menu_Back);
			Assert.True(this.WaitForState(GameState.TitleMenu, 300), "state " + this.State);
			this._game.WaitForMenu("TitleMenu");
			Assert.Null(this._game.Get(() => Session.Instance));
			Assert.Equal(SessionState.Unloaded, this._game.Get(() => loaded.State));
			this.AssertNoError();
		}

		[Fact]
		public void TheStorysEndShowsTheEndingThenTheTitleMenu()
		{
			Session session = this.Running();
			// The ending may earn an awardment: put it back afterwards.
			int principles = this._game.Get(() => Awardments.Instance.AwardmentInfo[(int)Awardment.CompleteTheGame_Principles].Progress);
			try {
				// Next to the trader, the leader says hello and picks the reply that ends the story.
				Character trader = this._game.Get(() => session.CharacterManager.Characters.First(c => c.Trader));
				this._game.Run(() => session.ControlledCharacter.SetPosition(trader.PosXZ.X + 2f, trader.PosXZ.Y));
				this._game.Say(trader, "SPEECH_Hello");
				this._game.Say(trader, "MENU_GameComplete");
				Assert.True(this.WaitForState(GameState.GameCompleteMenu, 300), "state " + this.State);
				this._game.WaitForMenu("GameCompleteMenu");
				Assert.Same(session, this._game.Get(() => Session.Instance));
				// HUD_OK
				this._game.Press(InputFunction.Menu_MainAction);
				Assert.True(this.WaitForState(GameState.TitleMenu, 300), "state " + this.State);
				this._game.WaitForMenu("TitleMenu");
				Assert.Null(this._game.Get(() => Session.Instance));
				Assert.Equal(SessionState.Unloaded, this._game.Get(() => session.State));
				this.AssertNoError();
			} finally {
				this._game.Run(() => {
					Awardments.Instance.AwardmentInfo[(int)Awardment.CompleteTheGame_Principles].Progress = principles;
					Awardments.Instance.Dirty = true;
				});
			}
		}
	}
}
