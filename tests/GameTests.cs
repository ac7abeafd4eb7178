using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// The program as a player meets it: started on the built placeholder content, it loads and
	/// shows its title menu, and its menus are worked with the menu keys through the game's own
	/// Input. One program runs for all of the program's tests; these come first, in the order
	/// written (see GameDriver).
	/// </summary>
	[Collection("Game start")]
	[TestCaseOrderer("ZombieApocalypse.Tests.InWrittenOrder", "Tests")]
	public class GameTests
	{
		readonly GameDriver _game;

		public GameTests(GameDriver game)
		{
			this._game = game;
		}

		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		void ReachTitleMenu()
		{
			this._game.ToTitleMenu();
			this.AssertNoError();
		}

		void AssertNoError()
		{
			Exception e = this._game.Get(() => this._game.Game.ExceptionToHandle);
			Assert.True(e == null, e == null ? "" : e.ToString());
		}

		/// <summary>From the title menu: Settings, then the settings page chosen with the item.</summary>
		void OpenSettingsPage(string item, string page)
		{
			this._game.Choose("MENU_Settings");
			this._game.WaitForMenu("SettingsMenu");
			this._game.Choose(item);
			this._game.WaitForMenu(page);
		}

		/// <summary>Presses Back once for each menu named, waiting for it each time.</summary>
		void BackTo(params string[] menus)
		{
			foreach (string menu in menus) {
				this._game.Press(InputFunction.Menu_Back);
				this._game.WaitForMenu(menu);
			}
		}

		void ChooseLanguage(string language)
		{
			this.OpenSettingsPage("MENU_Language", "LanguageSettings");
			this._game.Choose(language);
			// Leaving the settings after a change writes settings.xml before the title menu returns.
			this.BackTo("SettingsMenu", "TitleMenu");
		}

		string SettingsFile
		{
			get { return Path.Combine(this._game.StorageRoot, GameImpl.StorageDisplayName, "settings.xml"); }
		}

		SettingsData SavedSettings()
		{
			using (Stream s = File.OpenRead(this.SettingsFile)) {
				return (SettingsData)new XmlSerializer(typeof(SettingsData)).Deserialize(s);
			}
		}

		[Fact]
		public void AllInitStepsRunAndTheProgramReachesItsTitleMenu()
		{
			this.ReachTitleMenu();

			GameImpl game = this._game.Game;
			int done = this._game.Get(() => (int)typeof(GameImpl).GetField("LoadProgress", Any).GetValue(game));
			int steps = this._game.Get(() => ((Array)typeof(GameImpl).GetField("InitSteps", Any).GetValue(game)).Length);
			Assert.Equal(steps, done);
			Assert.True(this._game.Get(() => game.IsActive), "the window never became active, so the menus would ignore input");
			this.AssertNoError();
		}

		[Fact]
		public void SettingsOpensTheGraphicsSettingsAndBackReturnsToTheTitleMenu()
		{
			this.ReachTitleMenu();
			this.OpenSettingsPage("MENU_GraphicsSettings", "GraphicsSettings");
			this.BackTo("SettingsMenu", "TitleMenu");
			this.AssertNoError();
		}

		[Fact]
		public void ChoosingSpanishSetsTheLanguageAndLeavingSettingsSavesIt()
		{
			this.ReachTitleMenu();
			this.ChooseLanguage("MENU_Spanish");
			Assert.Equal(Language.Spanish, this._game.Get(() => this._game.Game.Language));
			Assert.Equal(Language.Spanish, this.SavedSettings().Language);

			// Back to English for the tests after this one.
			this.ChooseLanguage("MENU_English");
			Assert.Equal(Language.English, this._game.Get(() => this._game.Game.Language));
			this.AssertNoError();
		}

		[Fact]
		public void CreditsRollAndAKeyReturnsToTheSettings()
		{
			this.ReachTitleMenu();
			this.OpenSettingsPage("MENU_Credits", "Credits");
			this._game.Frames(10);
			this.BackTo("SettingsMenu", "TitleMenu");
			this.AssertNoError();
		}

		[Fact]
		public void SoundVolumesStepDownAndUpWithLeftAndRightAndAreSaved()
		{
			this.ReachTitleMenu();
			GameImpl game = this._game.Game;
			int volume = this._game.Get(() => game.SoundFXVolume);
			this.OpenSettingsPage("MENU_SoundSettings", "SoundSettings");
			this._game.Select("MENU_SoundFXVolume");
			this._game.Press(InputFunction.Menu_Left);
			Assert.Equal(volume - 1, this._game.Get(() => game.SoundFXVolume));
			// A page left unchanged after it keeps the save pending.
			this.BackTo("SettingsMenu");
			this._game.Choose("MENU_Language");
			this._game.WaitForMenu("LanguageSettings");
			this.BackTo("SettingsMenu", "TitleMenu");
			Assert.Equal(volume - 1, this.SavedSettings().SoundFXVolume);

			this.OpenSettingsPage("MENU_SoundSettings", "SoundSettings");
			this._game.Select("MENU_SoundFXVolume");
			this._game.Press(InputFunction.Menu_Right);
			Assert.Equal(volume, this._game.Get(() => game.SoundFXVolume));
			this.BackTo("SettingsMenu", "TitleMenu");
			Assert.Equal(volume, this.SavedSettings().SoundFXVolume);
			this.AssertNoError();
		}

		[Fact]
		public void UpdateNotesAndContactDetailsShowAndBackCloses()
		{
			this.ReachTitleMenu();
			this._game.Choose("MENU_Settings");
			this._game.WaitForMenu("SettingsMenu");
			foreach (string page in new[] { "UpdateNotes", "ContactDetails" }) {
				this._game.Choose("MENU_" + page);
				this._game.WaitForMenu(page);
				this._game.Frames(10);
				this.BackTo("SettingsMenu");
			}
			this.BackTo("TitleMenu");
			this.AssertNoError();
		}

		[Fact]
		public void AKeyPressedOnAControlsRowBecomesItsBindingAndIsSaved()
		{
			this.ReachTitleMenu();
			Input input = this._game.Get(() => this._game.Game.Input);
			Keys kick = this._game.Get(() => input.InputMappings[(int)InputFunction.Kick].Key);
			this.OpenSettingsPage("MENU_ControlsSettings", "ControlsSettings");
			BaseMenu menu = this._game.ActiveMenu;
			Func<InputFunction?> row = () => this._game.Get(() => (menu.Selected as ControlBindingWidget)?.InputFunction);
			// The rows stand above the menu items, where the selection starts.
			for (int i = 0; i < 20 && row() != InputFunction.Kick; i++) {
				this._game.Press(InputFunction.Menu_Up);
			}
			Assert.Equal(InputFunction.Kick, row());

			// Chosen, the row waits for a key; the next key pressed is its binding.
			this._game.Press(InputFunction.Menu_MainAction);
			this._game.PressKey(Keys.K);
			Assert.Equal(Keys.K, this._game.Get(() => input.InputMappings[(int)InputFunction.Kick].Key));
			this.BackTo("SettingsMenu", "TitleMenu");
			Assert.Contains(this.SavedSettings().OverriddenControls, c => c.InputFunction == InputFunction.Kick && c.Key == Keys.K);

			// The default key back for the tests after this one.
			this._game.Run(() => input.SetInputMappingKey(InputFunction.Kick, kick));
			this.AssertNoError();
		}

		[Fact]
		public void TheGamepadHelpTurnsItsPageWithCommandModeAndBackCloses()
		{
			this.ReachTitleMenu();
			this.OpenSettingsPage("MENU_ControlsSettings", "ControlsSettings");
			this._game.Choose("MENU_GamepadControls");
			BaseMenu help = this._game.WaitForMenu("ControlsHelp");
			Func<string> page = () => this._game.Get(() => help.GetType().GetField("CurrentPage", Any).GetValue(help).ToString());
			Assert.Equal("DirectControl", page());

			this._game.Press(InputFunction.CommandMode);
			Assert.Equal("Fly", page());
			this.BackTo("ControlsSettings", "SettingsMenu", "TitleMenu");
			this.AssertNoError();
		}

		[Fact]
		public void AChosenScreenResolutionIsAppliedAndSaved()
		{
			this.ReachTitleMenu();
			GraphicsDeviceManager graphics = this._game.Game.GraphicsDeviceManager;
			this._game.Run(() => File.Delete(this.SettingsFile));
			this.OpenSettingsPage("MENU_GraphicsSettings", "GraphicsSettings");
			this._game.Choose("MENU_ScreenResolution");
			BaseMenu menu = this._game.WaitForMenu("ScreenResolutionMenu");
			// The list opens on the display mode in use.
			DisplayMode mode = this._game.Get(() => ((DisplayModeWidget)menu.Selected).DisplayMode);

			this._game.Press(InputFunction.Menu_MainAction);
			Assert.Equal(mode.Width, this._game.Get(() => graphics.PreferredBackBufferWidth));
			Assert.Equal(mode.Height, this._game.Get(() => graphics.PreferredBackBufferHeight));
			// The choice makes the settings save on the way out.
			this.BackTo("GraphicsSettings", "SettingsMenu", "TitleMenu");
			SettingsData saved = this.SavedSettings();
			Assert.Equal(mode.Width, saved.DisplaySizeX);
			Assert.Equal(mode.Height, saved.DisplaySizeY);
			this.AssertNoError();
			// The next tests point at the screen as they found it: under Xvfb, a full-screen change
			// leaves an 800x480 window, which going windowed and back puts right.
			this._game.Run(() => { graphics.IsFullScreen = false; graphics.ApplyChanges(); });
			this._game.Run(() => { graphics.IsFullScreen = true; graphics.ApplyChanges(); });
		}

		[Fact]
		public void TheScreenSizeShrinksWithDownAndIsSavedOnContinue()
		{
			this.ReachTitleMenu();
			GameImpl game = this._game.Game;
			this.OpenSettingsPage("MENU_GraphicsSettings", "GraphicsSettings");
			this._game.Choose("MENU_SetScreenSize");
			this._game.WaitForMenu("ScreenSizer");

			// Each frame Down is held takes 0.002 off, down to 0.9.
			for (int i = 0; i < 5; i++) {
				this._game.Press(InputFunction.Menu_Down);
			}
			Assert.Equal(0.99f, this._game.Get(() => game.ScreenSize), 3);
			this._game.Press(InputFunction.Menu_MainAction);
			this._game.WaitForMenu("GraphicsSettings");
			Assert.Equal(0.99f, this.SavedSettings().ScreenSize, 3);

			this._game.Run(() => game.ScreenSize = 1.0f);
			this.BackTo("SettingsMenu", "TitleMenu");
			this.AssertNoError();
		}

		[Fact]
		public void AwardmentsShowAndBackReturnsToTheTitleMenu()
		{
			this.ReachTitleMenu();
			this._game.Choose("MENU_Awardments");
			this._game.WaitForMenu("AwardmentsMenu");
			this._game.Frames(10);

			this.BackTo("TitleMenu");
			this.AssertNoError();
		}

		[Fact]
		public void TheCheatCodeTypedOnTheAwardmentsScreenUnlocksCheatMode()
		{
			this.ReachTitleMenu();
			int progress = this._game.Get(() => Awardments.Instance.AwardmentInfo[(int)Awardment.L33T].Progress);
			// The code is the hash of the Steam persona name (the stand-in's is the user name).
			string code = this._game.Get(() => StringUtil.JenkinsHash(SteamFriends.GetPersonaName() + " is l33t").ToString("x"));
			TextReader stdin = Console.In;
			try {
				// The dialog stand-in reads the typed code from standard input.
				Console.SetIn(new StringReader(code + "\n"));
				this._game.Choose("MENU_Awardments");
				this._game.WaitForMenu("AwardmentsMenu");
				this._game.Press(InputFunction.Inventory);
				Assert.True(this._game.RunUntil(() => this._game.Game.IsCheatModeEnabled(), 300));

				// Back on the title menu, the cheats item is there.
				this.BackTo("TitleMenu");
				this._game.Select("MENU_Cheats");
				this.AssertNoError();
			} finally {
				Console.SetIn(stdin);
				this._game.SetCheatProgress(progress);
			}
		}

		[Fact]
		public void CheatsStartAGameWhoseCheatMenuMakesTheLeaderInvincibleAndGivesItems()
		{
			this.ReachTitleMenu();
			int progress = this._game.Get(() => Awardments.Instance.AwardmentInfo[(int)Awardment.L33T].Progress);
			this._game.SetCheatProgress(this._game.Get(() => Awardments.Instance.AwardmentInfo[(int)Awardment.L33T].Required));
			try {
				this._game.Play("MENU_Cheats");
				Session session = this._game.Get(() => Session.Instance);
				Character leader = this._game.Get(() => session.ControlledCharacter);
				this._game.Press(InputFunction.CheatMenu);
				CheatMenu menu = this._game.Get(() => session.CheatMenu);
				Assert.NotNull(menu);
				// The pointer, moved to the menu, leaves the camera looking where it looked.
				Assert.False(this._game.Get(() => session.GameCamera.FlyCam));
				FieldInfo yaw = typeof(GameCamera).GetField("_yaw", BindingFlags.NonPublic | BindingFlags.Instance);
				float looking = this._game.Get(() => (float)yaw.GetValue(session.GameCamera));
				this._game.Run(() => GameDriver.Xdotool("mousemove_relative 120 40"));
				this._game.Frames(5);
				Assert.Equal(looking, this._game.Get(() => (float)yaw.GetValue(session.GameCamera)));

				// Chooses the button with the text key's caption on the menu shown (the deepest child).
				Action<string> choose = key => {
					string caption = this._game.Get(() => GameImpl.Translate(key));
					Func<string> selected = () => this._game.Get(() => {
						CheatMenu m = session.CheatMenu;
						while (m.ChildMenu != null)
							m = m.ChildMenu;
						return (m.Selected as CheatButton)?._caption;
					});
					for (int i = 0; i < 10 && selected() != caption; i++) {
						this._game.Press(InputFunction.Menu_Down);
					}
					Assert.Equal(caption, selected());
					this._game.Press(InputFunction.Menu_MainAction);
				};
				choose("CHEAT_Invincible");
				Assert.True(this._game.Get(() => leader.God));
				Assert.True(this._game.Get(() => session.Cheated));

				// The same key closes the menu.
				this._game.Press(InputFunction.CheatMenu);
				Assert.Null(this._game.Get(() => session.CheatMenu));

				// A stack spawned onto the leader's page is given whole, at once, closing the menu.
				int bandages = this._game.Get(() => leader.Inventory.CountItemsOfType(GameObjectType.Bandages));
				this._game.Press(InputFunction.CheatMenu);
				choose("CHEAT_SpawnEquipment");
				choose("CHEAT_Medical");
				choose("EQUIPMENT_Bandages");
				Assert.Null(this._game.Get(() => session.CheatMenu));
				Assert.True(this._game.Get(() => leader.Inventory.CountItemsOfType(GameObjectType.Bandages)) > bandages + 1);
				// The page stays open on them; its key closes it.
				this._game.Press(InputFunction.Inventory);
				Assert.True(this._game.RunUntil(() => !session.Hud.InfoScreen.Active, 120));

				// A spawn mode puts the view in fly-cam, where the movement keys carry it along.
				this._game.Press(InputFunction.CheatMenu);
				choose("CHEAT_SpawnInfected");
				choose("HUD_GreenStrain");
				Assert.True(this._game.Get(() => session.GameCamera.FlyCam));
				Vector3 focus = this._game.Get(() => session.GameCamera.Focus);
				for (int i = 0; i < 10; i++) {
					this._game.Press(InputFunction.MoveRight);
				}
				Assert.True(Vector3.Distance(focus, this._game.Get(() => session.GameCamera.Focus)) > 0.5f);
				this._game.Press(InputFunction.CheatMenu);
				Assert.False(this._game.Get(() => session.GameCamera.FlyCam));
				this.AssertNoError();
			} finally {
				this._game.ToTitleMenu();
				this._game.SetCheatProgress(progress);
			}
		}

		[Fact]
		public void TheErrorScreenSendsItsReportAndReturnsToTheTitleMenu()
		{
			this.ReachTitleMenu();
			GameImpl game = this._game.Game;
			// An error caught as the program catches them, with its stack trace.
			this._game.Run(() => {
				try {
					throw new InvalidOperationException("a test's error");
				} catch (InvalidOperationException e) {
					game.SetExceptionToHandle(e);
				}
				Mouse.SetPosition(0, 0);
			});
			this._game.Frames(5);
			Assert.NotNull(this._game.Get(() => game.ExceptionToHandle));

			// Sending starts the mail client (none here) and goes back to the title menu.
			this._game.Press(InputFunction.Menu_MainAction);
			Assert.Null(this._game.Get(() => game.ExceptionToHandle));
			this._game.WaitForMenu("TitleMenu");

			// An error in a thread pool's task reaches the screen, and the pool is not left busy.
			MyThreadPool pool = new MyThreadPool();
			pool.AddTask(() => throw new InvalidOperationException("a task's error"));
			Assert.True(SpinWait.SpinUntil(() => !pool.IsBusy(), 5000));
			pool.Dispose();
			Assert.NotNull(this._game.Get(() => game.ExceptionToHandle));
			this._game.Press(InputFunction.Menu_MainAction);
			this._game.WaitForMenu("TitleMenu");
		}

		[Fact]
		public void SoundAndMusicErrorsAreShownOnceAndOKReturnsToTheTitleMenu()
		{
			this.ReachTitleMenu();
			GameImpl game = this._game.Game;
			bool[] flags = this._game.Get(() => new[] { game.MediaPlayerError, game.MediaPlayerErrorMessageShown, game.SoundError, game.SoundErrorMessageShown });
			try {
				this._game.Run(() => {
					game.MediaPlayerError = true;
					game.MediaPlayerErrorMessageShown = false;
				});
				this._game.WaitForMenu("MediaPlayerErrorMenu");
				this._game.Press(InputFunction.Menu_MainAction);
				this._game.WaitForMenu("TitleMenu");
				Assert.True(this._game.Get(() => game.MediaPlayerErrorMessageShown));

				this._game.Run(() => {
					game.SoundError = true;
					game.SoundErrorMessageShown = false;
				});
				this._game.WaitForMenu("SoundErrorMenu");
				this._game.Press(InputFunction.Menu_MainAction);
				this._game.WaitForMenu("TitleMenu");
				Assert.True(this._game.Get(() => game.SoundErrorMessageShown));
				this.AssertNoError();
			} finally {
				this._game.Run(() => {
					game.MediaPlayerError = flags[0];
					game.MediaPlayerErrorMessageShown = flags[1];
					game.SoundError = flags[2];
					game.SoundErrorMessageShown = flags[3];
				});
			}
		}
	}

	/// <summary>Last of all: the program ends its run.</summary>
	[Collection("Game end")]
	public class GameEndTests
	{
		readonly GameDriver _game;

		public GameEndTests(GameDriver game)
		{
			this._game = game;
		}

		[Fact]
		public void QuitToWindowsEndsTheProgram()
		{
			this._game.ToTitleMenu();
			this._game.Choose("MENU_QuitToWindows");

			Assert.True(this._game.RunUntil(() => this._game.ExitRequested, 120));
			Assert.Null(this._game.Game.ExceptionToHandle);
		}
	}
}
