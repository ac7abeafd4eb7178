/*
 * The menu lists the adapter's Color-format display modes in a scrollable, centered box, and
 * selecting one applies it through the graphics device manager. The row widgets are created once
 * in the constructor. Populate lays them out again, scrolls so the current mode sits mid-box, and
 * selects it. Click applies the chosen mode and sets Resized and SaveRequired. UpdateImpl then
 * rebuilds the layout once the device is not reporting a reset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
	public class ScreenResolutionMenu : BaseMenu
	{
        private WidgetContainer DisplayModeList;
		private List<DisplayModeWidget> DisplayModeWidgets = new List<DisplayModeWidget>();

		public bool SaveRequired;

		/// <summary>
		/// Because it starts true, the first UpdateImpl builds the layout.
		/// </summary>
		public bool Resized = true;

		public ScreenResolutionMenu()
		{
			foreach (DisplayMode mode in GameImpl.Instance.GraphicsDevice.Adapter.SupportedDisplayModes)
			{
				if (mode.Format == SurfaceFormat.Color)
				{
					DisplayModeWidget w = new DisplayModeWidget(mode);
					DisplayModeWidgets.Add(w);
				}
			}

			Items.Add(new MenuItem(GameImpl.Translate("HUD_Back"), new MenuItemSelected(OnBack)));
		}

		public override void Populate()
		{
			BuildMenu(0.8f);

			Vector2 screenSize = GameImpl.Instance.GetScreenSize();

            DisplayModeList = new WidgetContainer(new Vector2(screenSize.X * 0.5f, screenSize.Y * 0.5f));
            DisplayModeList.Style = Widget.StyleType.OutlineAndBackground;
            DisplayModeList.BackgroundCol = new Color(0f, 0f, 0f, 0.5f);
			DisplayModeList.Scrollable = true;

			DisplayModeList.AllowCursorUpDownToLeaveMe = true;

			UpdateDisplayListPos();

			// Rows start 4 units down and are separated by 4-unit gaps. The final yAccum becomes
			// the scrollable content height.
			float yAccum = 4;

			foreach (DisplayModeWidget w in DisplayModeWidgets)
			{
				w.LocalOffset = new Vector2(0, yAccum);

				w.Size.X = DisplayModeList.Size.X - Widget.ScrollbarWidth;

				w.Populate();

				DisplayModeList.AddChild(w);

				if (w.IsCurrentDisplaySize())
				{
					// The offset puts the current mode's row at the middle of the box. Example:
					// for yAccum 100 and box height 400, the offset is -100 + 200 = 100.
					DisplayModeList.ContentsOffset.Y = -yAccum + DisplayModeList.Size.Y * 0.5f;
					Selected = w;
				}

				yAccum += w.Size.Y + 4;
			}

			DisplayModeList.ContentsSize = new Vector2(DisplayModeList.Size.X, yAccum);
			DisplayModeList.Scroll(0);

			AddChild(DisplayModeList);

			BtnPromptBar = new ButtonPromptBarWidget();
			BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_Select"), InputFunction.Menu_MainAction));
			BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_Back"), InputFunction.Menu_Back));

			PortraitGallery.Instance.ClearPortraits();
			PortraitGallery.Instance.SetPortrait(0, "UNIQUEID_IdaMarchbanks", new Color(149, 143, 71), new Vector2(0, -1f));
			PortraitGallery.Instance.SetPortrait(1, "UNIQUEID_ChrisKane", new Color(200, 103, 31), new Vector2(0, 1f));
			PortraitGallery.Instance.SetPortrait(2, "UNIQUEID_BudAnderson", new Color(115, 99, 87), new Vector2(0, -1f));
			PortraitGallery.Instance.SetupPanels(70, 740, -10, 660, 350, 880, 400, 820);
			PortraitGallery.Instance.GeneratePortraits();
        }

        private new void UpdateDisplayListPos()
        {
			Vector2 screenSize = GameImpl.Instance.GetScreenSize();
            DisplayModeList.LocalOffset.X = screenSize.X * 0.5f - DisplayModeList.Size.X * 0.5f;
            // Math.Max(0, Transition*2-1) keeps the box just above the screen for the first half
            // of the transition and slides it to center during the second half. At Transition 0.75
            // the factor is 0.5, which places the box halfway between those two positions.
            DisplayModeList.LocalOffset.Y = MathHelper.Lerp(
                -DisplayModeList.Size.Y - 1, screenSize.Y * 0.5f - DisplayModeList.Size.Y * 0.5f, Math.Max(0, Transition * 2 - 1));
        }

        public override void UpdateImpl()
		{
			// The rebuild waits while DeviceHasReset is set and keeps Resized true until it can
			// run.
			if (Resized && !GameImpl.Instance.DeviceHasReset)
			{
				Populate();

				if (Session.Instance != null)
				{
					if (Hud.Instance.InfoScreen.Active)
					{
						Hud.Instance.InfoScreen.ClearDialogStack();
						Hud.Instance.InfoScreen.ClearStack();
					}
					Session.Instance.ForceCloseCheatMenu();
				}

				// This runs after every applied resize, whether or not a session exists.
				GameImpl.Instance.OnFontModeChanged();

				Resized = false;
			}

			UpdateDisplayListPos();

			base.UpdateImpl();
		}

		public override void Click()
		{
			DisplayModeWidget w = Selected as DisplayModeWidget;
			if (w != null)
			{
				SoundManager.PlayMenuSound(SoundManager.SelectSound);

				GameImpl impl = GameImpl.Instance;
				impl.GraphicsDeviceManager.PreferredBackBufferWidth = w.DisplayMode.Width;
				impl.GraphicsDeviceManager.PreferredBackBufferHeight = w.DisplayMode.Height;
				impl.GraphicsDeviceManager.PreferredBackBufferFormat = w.DisplayMode.Format;
				impl.GraphicsDeviceManager.ApplyChanges();

				// These are set only when the selected item is a display mode row, so clicking the
				// Back item changes neither flag.
				SaveRequired = true;
				Resized = true;
			}

			base.Click();
		}

		private void OnBack()
		{
			SoundManager.PlayMenuSound(SoundManager.SelectSound);

			Finished = true;
		}

		public override void Back()
		{
			// Unlike OnBack, this closes the menu without playing a sound.
			Finished = true;
		}
	}
}
