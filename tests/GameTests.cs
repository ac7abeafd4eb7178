using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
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

		[Fact]
		public void AllInitStepsRunAndTheProgramReachesItsTitleMenu()
		{
			this.ReachTitleMenu();

			GameImpl game = this._game.Game;
			int done = this._game.Get(() => (int)typeof(GameImpl).GetField("LoadProgress", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game));
			int steps = this._game.Get(() => ((Array)typeof(GameImpl).GetField("InitSteps", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game)).Length);
			Assert.Equal(steps, done);
			Assert.True(this._game.Get(() => game.IsActive), "the window never became active, so the menus would ignore input");
			this.AssertNoError();
		}

		[Fact]
		public void SettingsOpensTheGraphicsSettingsAndBackReturnsToTheTitleMenu()
		{
			this.ReachTitleMenu();
			this._game.Choose("MENU_Settings");
			this._game.WaitForMenu("SettingsMenu");
			this._game.Choose("MENU_GraphicsSettings");
			this._game.WaitForMenu("GraphicsSettings");

			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("SettingsMenu");
			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("TitleMenu");
			this.AssertNoError();
		}

		[Fact]
		public void ChoosingSpanishSetsTheLanguageAndLeavingSettingsSavesIt()
		{
			this.ReachTitleMenu();
			this._game.Choose("MENU_Settings");
			this._game.WaitForMenu("SettingsMenu");
			this._game.Choose("MENU_Language");
			this._game.WaitForMenu("LanguageSettings");

			this._game.Choose("MENU_Spanish");
			Assert.Equal(Language.Spanish, this._game.Get(() => this._game.Game.Language));

			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("SettingsMenu");
			// Leaving the settings after a change writes settings.xml before the title menu returns.
			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("TitleMenu");
			string file = Path.Combine(this._game.StorageRoot, GameImpl.StorageDisplayName, "settings.xml");
			using (Stream s = File.OpenRead(file)) {
				Assert.Equal(Language.Spanish, ((SettingsData)new XmlSerializer(typeof(SettingsData)).Deserialize(s)).Language);
			}

			// Back to English for the tests after this one.
			this._game.Choose("MENU_Settings");
			this._game.WaitForMenu("SettingsMenu");
			this._game.Choose("MENU_Language");
			this._game.WaitForMenu("LanguageSettings");
			this._game.Choose("MENU_English");
			Assert.Equal(Language.English, this._game.Get(() => this._game.Game.Language));
			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("SettingsMenu");
			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("TitleMenu");
			this.AssertNoError();
		}

		[Fact]
		public void CreditsRollAndAKeyReturnsToTheSettings()
		{
			this.ReachTitleMenu();
			this._game.Choose("MENU_Settings");
			this._game.WaitForMenu("SettingsMenu");
			this._game.Choose("MENU_Credits");
			this._game.WaitForMenu("Credits");
			this._game.Frames(10);

			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("SettingsMenu");
			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("TitleMenu");
			this.AssertNoError();
		}

		[Fact]
		public void SoundVolumesStepDownAndUpWithLeftAndRight()
		{
			this.ReachTitleMenu();
			GameImpl game = this._game.Game;
			int volume = this._game.Get(() => game.SoundFXVolume);
			this._game.Choose("MENU_Settings");
			this._game.WaitForMenu("SettingsMenu");
			this._game.Choose("MENU_SoundSettings");
			this._game.WaitForMenu("SoundSettings");
			this._game.Select("MENU_SoundFXVolume");

			this._game.Press(InputFunction.Menu_Left);
			Assert.Equal(volume - 1, this._game.Get(() => game.SoundFXVolume));
			this._game.Press(InputFunction.Menu_Right);
			Assert.Equal(volume, this._game.Get(() => game.SoundFXVolume));

			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("SettingsMenu");
			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("TitleMenu");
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
				this._game.Press(InputFunction.Menu_Back);
				this._game.WaitForMenu("SettingsMenu");
			}
			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("TitleMenu");
			this.AssertNoError();
		}

		[Fact]
		public void AwardmentsShowAndBackReturnsToTheTitleMenu()
		{
			this.ReachTitleMenu();
			this._game.Choose("MENU_Awardments");
			this._game.WaitForMenu("AwardmentsMenu");
			this._game.Frames(10);

			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("TitleMenu");
			this.AssertNoError();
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
