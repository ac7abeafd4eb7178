using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Input and the small session-wide settings: the pause menu, the cheat menu, quick save and
	/// load, play speed, sprinting, inventory sorting and what the story has unlocked.
	/// </summary>
	public partial class Session
	{
		#region Input

		/// <summary>
		/// In-game input, once per frame while running. Session-wide keys come first; the cheat
		/// menu then takes all input while open; otherwise the HUD gets it, and what the HUD
		/// leaves moves the camera and the controlled character.
		/// </summary>
		public void HandleInput(Input input)
		{
			// Nothing more happens once the session is fading out.
			if (this.WantFinish != WantFinishState.None)
				return;

			// While a building is placed, an info screen or the cheat menu is open, Back (the same
			// key) cancels or closes it there: the key is tested last, as testing captures it.
			if (!this.Hud.Cursor.IsPlacingBuilding() && this.CheatMenu == null && !this.Hud.InfoScreen.Active && input.IsJustPressed(InputFunction.TitleMenu))
			{
				this.WantFinish = WantFinishState.PauseMenu;
				return;
			}

			if (input.IsJustPressed(InputFunction.CheatMenu))
			{
				if (this.CheatMenu != null)
					this.ForceCloseCheatMenu();
				else if (this.AreCheatsAllowed())
					this.OpenCheatMenu();
				return;
			}

			if (this.CheatMenu != null)
			{
				this.CheatMenu.HandleInput(input);
				return;
			}

			if (input.IsJustPressed(InputFunction.QuickSave))
			{
				this.AutoSave(true);
				return;
			}

			if (input.IsJustPressed(InputFunction.QuickLoad) && GameImpl.Instance.HasAnySaveGames)
			{
				this.WantFinish = WantFinishState.LoadLatestSave;
				return;
			}

			if (input.IsJustPressed(InputFunction.CommandMode_IncreasePlaySpeed))
				this.IncreasePlaySpeed();
			else if (input.IsJustPressed(InputFunction.CommandMode_DecreasePlaySpeed))
				this.DecreasePlaySpeed();

			if (this.Hud.HandleInput(input))
				return;

			this.GameCamera.HandleMovementInput(input);

			Character controlled = this.ControlledCharacter;
			if (controlled != null && !this.GameCamera.FlyCam && this.PlaySpeed != PlaySpeed.Paused)
				controlled.HandleInput(input);
		}

		/// <summary>
		/// Faster: normal, x2, x4, and from x4 back to normal speed (the prompt there reads
		/// "Normal Speed"). From paused it unpauses.
		/// </summary>
		void IncreasePlaySpeed()
		{
			switch (this.PlaySpeed)
			{
			case PlaySpeed.Normal:
				this.PlaySpeed = PlaySpeed.FastForwardx2;
				break;
			case PlaySpeed.FastForwardx2:
				this.PlaySpeed = PlaySpeed.FastForwardx4;
				break;
			default:
				this.PlaySpeed = PlaySpeed.Normal;
				break;
			}
		}

		/// <summary>
		/// Slower: x4 to x2 to normal. At normal speed it pauses and when paused it unpauses (the
		/// prompt there reads "Pause/Unpause").
		/// </summary>
		void DecreasePlaySpeed()
		{
			switch (this.PlaySpeed)
			{
			case PlaySpeed.FastForwardx4:
				this.PlaySpeed = PlaySpeed.FastForwardx2;
				break;
			case PlaySpeed.Normal:
				this.PlaySpeed = PlaySpeed.Paused;
				break;
			default:
				this.PlaySpeed = PlaySpeed.Normal;
				break;
			}
		}

		#endregion

		#region Cheat menu

		/// <summary>
		/// Cheats need the title menu's cheat option and cheat mode unlocked (or the editor).
		/// </summary>
		bool AreCheatsAllowed()
		{
			return this.Editor || (this.WantCheats && GameImpl.Instance.IsCheatModeEnabled());
		}

		/// <summary>
		/// Opens the cheat menu on the HUD's target, or on the controlled character.
		/// </summary>
		void OpenCheatMenu()
		{
			TileObject target = this.Hud.TargetObject ?? this.ControlledCharacter;
			if (target == null)
				return;

			this.CheatMenu = new CheatMenu(CheatMenu.Mode.Main);
			this.CheatMenu.Object = target;
			this.CheatMenu.Populate();
		}

		/// <summary>
		/// Closes the cheat menu and every submenu, restoring what each changed.
		/// </summary>
		public void ForceCloseCheatMenu()
		{
			if (this.CheatMenu == null)
				return;

			this.CheatMenu.ForceClose();
			this.CheatMenu = null;
		}

		/// <summary>
		/// The menu asked to close itself (Back).
		/// </summary>
		void CloseCheatMenu()
		{
			this.CheatMenu.OnFinished();
			this.CheatMenu = null;
		}

		#endregion

		#region Sprinting

		/// <summary>
		/// Sprinting is allowed for a short while after the sprint key was held or a visible
		/// character was in combat.
		/// </summary>
		public bool CanSprint()
		{
			return this._sprintFrames > 0;
		}

		public void EnableSprint()
		{
			this._sprintFrames = (int)(SprintAllowedSecs * GameImpl.FramesPerSecondf);
		}

		#endregion

		#region Inventory sorting

		/// <summary>
		/// Moves to the next (or previous) sort key, wrapping around.
		/// </summary>
		public void IncrementSortBy(int dir)
		{
			int count = (int)SortBy.Count;
			this.InventorySortBy = (SortBy)((((int)this.InventorySortBy + dir) % count + count) % count);
			this.OnInventorySortChanged();
		}

		public void SetSortOrder(SortOrder order)
		{
			this.InventorySortOrder = order;
			this.OnInventorySortChanged();
		}

		/// <summary>
		/// Open inventory pages are rebuilt in the new order.
		/// </summary>
		void OnInventorySortChanged()
		{
			if (this.Hud.InfoScreen.Active)
				this.Hud.InfoScreen.WantRepopulate = true;
		}

		#endregion

		#region Story switches

		/// <summary>
		/// Gathering becomes available once the gather-resources quest has been discovered, and
		/// is always available in the editor.
		/// </summary>
		public void UpdateGatherEnabled()
		{
			this.GatherEnabled = this.Editor || this.StoryManager.IsQuestDiscovered(ActiveQuest.QUEST_GatherResources);
		}

		#endregion

		#region HUD helpers

		/// <summary>
		/// Stick-click button icons bob by this many pixels, half a second up and half a second
		/// down, so they read as "press the stick".
		/// </summary>
		public int GetStickClickIconOffset()
		{
			int halfSecond = Math.Max(1, GameImpl.FramesPerSecond / 2);
			return ((GameImpl.Instance.Frame / halfSecond) % 2 == 0) ? 0 : GameImpl.Instance.ConvertOldScreenInt(4);
		}

		/// <summary>
		/// The font size changed in the settings: the viewports depend on it, and the HUD lays
		/// itself out again.
		/// </summary>
		public void OnFontModeChanged()
		{
			RenderTargetSizeChanged();
			this.Hud.OnFontModeChanged();
		}

		static void RenderTargetSizeChanged()
		{
			Microsoft.Xna.Framework.Graphics.RenderTarget2D scene = GameImpl.Instance.EntireSceneRenderTarget;
			SetupViewports(scene.Width, scene.Height);
		}

		#endregion
	}
}
