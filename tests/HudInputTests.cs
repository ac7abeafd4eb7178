using System;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// In-game input in the running program (the one GameDriver runs for the "Game" tests):
	/// the graphics page of the settings, and a new game's Inventory key. (Talking, follower
	/// orders and switching control are in CombatAndTalkJobTests.) They leave the program
	/// at its title menu with its settings as they were.
	/// </summary>
	[Collection("Game")]
	[TestCaseOrderer("ZombieApocalypse.Tests.InWrittenOrder", "Tests")]
	public class HudInGameTests
	{
		readonly GameDriver _game;

		public HudInGameTests(GameDriver game)
		{
			this._game = game;
		}

		void AssertNoError()
		{
			Exception e = this._game.Get(() => this._game.Game.ExceptionToHandle);
			Assert.True(e == null, e == null ? "" : e.ToString());
		}

		SettingsData SavedSettings()
		{
			string file = Path.Combine(this._game.StorageRoot, GameImpl.StorageDisplayName, "settings.xml");
			using (Stream s = File.OpenRead(file))
				return (SettingsData)new XmlSerializer(typeof(SettingsData)).Deserialize(s);
		}

		/// <summary>
		/// Settings, then Graphics: chooses the items, backs out to the title menu (saving).
		/// </summary>
		void ChooseOnTheGraphicsPage(params string[] items)
		{
			this._game.Choose("MENU_Settings");
			this._game.WaitForMenu("SettingsMenu");
			this._game.Choose("MENU_GraphicsSettings");
			this._game.WaitForMenu("GraphicsSettings");
			foreach (string item in items)
				this._game.Choose(item);
			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("SettingsMenu");
			this._game.Press(InputFunction.Menu_Back);
			this._game.WaitForMenu("TitleMenu");
		}

		[Fact]
		public void TheGraphicsPagesChoicesReachTheGameAndAreSaved()
		{
			this._game.ToTitleMenu();
			GameImpl game = this._game.Game;
			int fps = this._game.Get(() => GameImpl.FramesPerSecond);
			bool largeFonts = this._game.Get(() => game.LargeFonts);
			bool fullScreen = this._game.Get(() => game.GraphicsDeviceManager.IsFullScreen);

			this.ChooseOnTheGraphicsPage("MENU_60Fps", "MENU_LargeFonts", "MENU_FullScreen");
			int newFps = fps == 60 ? 30 : 60;
			Assert.Equal(newFps, this._game.Get(() => GameImpl.FramesPerSecond));
			Assert.Equal(1.0 / newFps, this._game.Get(() => game.TargetElapsedTime.TotalSeconds), 3);
			Assert.Equal(!largeFonts, this._game.Get(() => game.LargeFonts));
			Assert.Equal(!fullScreen, this._game.Get(() => game.GraphicsDeviceManager.IsFullScreen));
			Assert.Equal(newFps == 60, this.SavedSettings().Is60Fps);
			Assert.Equal(!fullScreen, this.SavedSettings().FullScreen);

			// Chosen again, each goes back, and so does the saved file.
			this.ChooseOnTheGraphicsPage("MENU_60Fps", "MENU_LargeFonts", "MENU_FullScreen");
			Assert.Equal(fps, this._game.Get(() => GameImpl.FramesPerSecond));
			Assert.Equal(largeFonts, this._game.Get(() => game.LargeFonts));
			Assert.Equal(fullScreen, this._game.Get(() => game.GraphicsDeviceManager.IsFullScreen));
			Assert.Equal(fps == 60, this.SavedSettings().Is60Fps);
			Assert.Equal(fullScreen, this.SavedSettings().FullScreen);
			this.AssertNoError();
		}

		[Fact]
		public void InventoryOpensTheControlledCharactersPage()
		{
			this._game.ToTitleMenu();
			this._game.Play("MENU_NewGame");
			this._game.Frames(30);

			this._game.Press(InputFunction.Inventory);
			Hud hud = this._game.Get(() => Session.Instance.Hud);
			Assert.True(this._game.Get(() => hud.InfoScreen.Active));
			InfoFile file = this._game.Get(() => hud.InfoScreen.GetCurrentInfoFile());
			Assert.Same(this._game.Get(() => Session.Instance.ControlledCharacter), file.CurrentObject);
			Assert.IsType<CharacterPage>(this._game.Get(() => file.GetCurrentPage()));

			// The same key closes it again.
			this._game.Press(InputFunction.Inventory);
			Assert.True(this._game.RunUntil(() => !hud.InfoScreen.Active, 120));

			// Esc (Back, also the pause menu's key) closes it as well, and the game runs on.
			this._game.Press(InputFunction.Inventory);
			Assert.True(this._game.RunUntil(() => hud.InfoScreen.ActiveAndFullyTransitionedIn, 120));
			this._game.Press(InputFunction.Menu_Back);
			Assert.True(this._game.RunUntil(() => !hud.InfoScreen.Active, 120));
			Assert.Equal(GameState.RunningSession, this._game.Get(() => this._game.Game.GetState()));

			// Back to the title menu through the pause menu.
			this._game.ToTitleMenu();
			this.AssertNoError();
		}
	}
}
