using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// The settings menu's graphics page: screen resolution and screen size in their own menus,
	/// and full screen, 60 fps and large fonts as checkboxes. SaveRequired marks settings that
	/// were changed; the settings menu then saves them as ScreenSizer does.
	/// </summary>
	public class GraphicsSettings : BaseMenu
	{
		public bool SaveRequired = false;

		MenuItem FullScreenItem;

		MenuItem SixtyFpsItem;

		MenuItem LargeFontsItem;

		public GraphicsSettings()
		{
			InitMenuItems();
		}

		void InitMenuItems()
		{
			Items.Clear();
			Items.Add(new MenuItem(GameImpl.Translate("MENU_ScreenResolution"), OnScreenResolution));
			Items.Add(new MenuItem(GameImpl.Translate("MENU_SetScreenSize"), OnScreenSize));

			GameImpl game = GameImpl.Instance;
			// Each checkbox starts from the game's current state, not from saved settings.
			FullScreenItem = new MenuItem(GameImpl.Translate("MENU_FullScreen"), OnFullScreen) { Checkbox = true, CheckboxVal = game.GraphicsDeviceManager.IsFullScreen };
			Items.Add(FullScreenItem);
			// The box is checked only at exactly 60 fps. Toggling from any other rate sets 60, and
			// toggling from 60 sets 30.
			SixtyFpsItem = new MenuItem(GameImpl.Translate("MENU_60Fps"), OnSixtyFps) { Checkbox = true, CheckboxVal = GameImpl.FramesPerSecond == 60 };
			Items.Add(SixtyFpsItem);
			LargeFontsItem = new MenuItem(GameImpl.Translate("MENU_LargeFonts"), OnLargeFonts) { Checkbox = true, CheckboxVal = game.LargeFonts };
			Items.Add(LargeFontsItem);

			Items.Add(new MenuItem(GameImpl.Translate("HUD_Back"), OnBack));
		}

		public override void OnFontModeChanged()
		{
			// Recreates the items and their layout for the new font size. The checkbox values are
			// read from the game again, so they stay correct.
			InitMenuItems();
			BuildMenu(0.5f);
			TransitionMenuItemsInImmediately();
			base.OnFontModeChanged();
		}

		public override void Populate()
		{
			base.Populate();
			PortraitGallery.Instance.ClearPortraits();
			PortraitGallery.Instance.SetPortrait(0, "UNIQUEID_IdaMarchbanks", new Color(149, 143, 71), new Vector2(0, -1f));
			PortraitGallery.Instance.SetPortrait(1, "UNIQUEID_ChrisKane", new Color(200, 103, 31), new Vector2(0, 1f));
			PortraitGallery.Instance.SetPortrait(2, "UNIQUEID_BudAnderson", new Color(115, 99, 87), new Vector2(0, -1f));
			PortraitGallery.Instance.SetupPanels(70, 740, -10, 660, 350, 880, 400, 820);
			PortraitGallery.Instance.GeneratePortraits();
		}

		void OnScreenResolution()
		{
			SoundManager.PlayMenuSound(SoundManager.SelectSound);
			ChildMenu = new ScreenResolutionMenu();
		}

		void OnScreenSize()
		{
			SoundManager.PlayMenuSound(SoundManager.SelectSound);
			ChildMenu = new ScreenSizer(false);
		}

		void OnFullScreen()
		{
			SoundManager.PlayMenuSound(SoundManager.SelectSound);
			GraphicsDeviceManager graphics = GameImpl.Instance.GraphicsDeviceManager;
			graphics.IsFullScreen = !graphics.IsFullScreen;
			// ApplyChanges switches the mode at once. The checkbox then shows what the device
			// manager reports.
			graphics.ApplyChanges();
			FullScreenItem.CheckboxVal = graphics.IsFullScreen;
			SaveRequired = true;
		}

		void OnSixtyFps()
		{
			SoundManager.PlayMenuSound(SoundManager.SelectSound);
			GameImpl.Instance.SetFramesPerSecond(GameImpl.FramesPerSecond == 60 ? 30 : 60);
			SixtyFpsItem.CheckboxVal = GameImpl.FramesPerSecond == 60;
			SaveRequired = true;
		}

		void OnLargeFonts()
		{
			SoundManager.PlayMenuSound(SoundManager.SelectSound);
			GameImpl game = GameImpl.Instance;
			game.LargeFonts = !game.LargeFonts;
			SaveRequired = true;
			// Rebuilds every open menu, this one included, for the new text sizes.
			game.OnFontModeChanged();
		}

		protected override void OnChildMenuFinished()
		{
			// Only ScreenResolutionMenu passes a change up. A finished ScreenSizer sets nothing
			// here.
			ScreenResolutionMenu resolutionMenu = ChildMenu as ScreenResolutionMenu;
			if (resolutionMenu != null && resolutionMenu.SaveRequired)
			{
				SaveRequired = true;
			}
			base.OnChildMenuFinished();
		}

		void OnBack()
		{
			SoundManager.PlayMenuSound(SoundManager.SelectSound);
			Finished = true;
		}

		/// <summary>
		/// The back input closes the page without the select sound that the Back item plays.
		/// </summary>
		public override void Back()
		{
			Finished = true;
		}
	}
}
