using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// The full-screen info screen over the game: a stack of info files (the top one is shown;
	/// backing out of it shows the one below, and the screen closes with the last) and a stack of
	/// dialogs over the file, which take input first. It slides in when opened and out when
	/// closed.
	/// </summary>
	public class InfoScreen
	{
		/// <summary>
		/// Lets the map and cheats open the info of characters outside the player's community.
		/// </summary>
		public static bool AllowViewInfoOnAnyone;
		public static Texture2D Metal;
		public static Texture2D MetalTop;

		const float TransitionTime = 0.25f;

		public bool Active;
		public bool ActiveAndFullyTransitionedIn;
		public bool WantClose;
		public bool WantRepopulate;
		/// <summary>
		/// Selected once the current page has been populated again.
		/// </summary>
		public Equipment DesiredEquipmentToSelect;
		public List<WidgetSelectionOwner> DialogStack = new List<WidgetSelectionOwner>();

		readonly List<InfoFile> _fileStack = new List<InfoFile>();
		float _transition;

		public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
		{
			Metal = content.Load<Texture2D>("Textures\\HUD\\Metal");
			MetalTop = content.Load<Texture2D>("Textures\\HUD\\MetalTop");
		}

		public InfoFile GetCurrentInfoFile()
		{
			return (this._fileStack.Count > 0) ? this._fileStack[this._fileStack.Count - 1] : null;
		}

		public WidgetSelectionOwner GetCurrentDialog()
		{
			return (this.DialogStack.Count > 0) ? this.DialogStack[this.DialogStack.Count - 1] : null;
		}

		/// <summary>
		/// What the current file is about.
		/// </summary>
		public GameObject GetObjectToShow()
		{
			InfoFile file = this.GetCurrentInfoFile();
			return (file != null) ? file.CurrentObject : null;
		}

		/// <summary>
		/// Opens the screen; files are pushed onto it after.
		/// </summary>
		public void OnActivate()
		{
			if (!this.Active) {
				SoundManager.PlayMenuSound(SoundManager.WhooshSound);
			}
			this.Active = true;
			this.WantClose = false;
		}

		public void Push(InfoFile file)
		{
			InfoFile current = this.GetCurrentInfoFile();
			if (current != null) {
				current.Deactivate();
			}
			this._fileStack.Add(file);
			file.Activate();
		}

		/// <summary>
		/// Backs out of the current file; with none left the screen closes.
		/// </summary>
		public void Pop()
		{
			InfoFile current = this.GetCurrentInfoFile();
			if (current == null) {
				return;
			}
			if (this._fileStack.Count == 1) {
				// The last file stays shown while the screen slides out.
				this.WantClose = true;
				return;
			}
			current.Deactivate();
			this._fileStack.RemoveAt(this._fileStack.Count - 1);
			this.GetCurrentInfoFile().Activate();
		}

		public void ClearStack()
		{
			InfoFile current = this.GetCurrentInfoFile();
			if (current != null) {
				current.Deactivate();
			}
			this._fileStack.Clear();
		}

		public void PushDialog(WidgetSelectionOwner dialog)
		{
			this.DialogStack.Add(dialog);
			dialog.EnsureValidSelection();
		}

		public void PopDialog()
		{
			if (this.DialogStack.Count > 0) {
				this.DialogStack.RemoveAt(this.DialogStack.Count - 1);
			}
		}

		public void ClearDialogStack()
		{
			this.DialogStack.Clear();
		}

		/// <summary>
		/// The trade screen between actor and target, from a conversation.
		/// </summary>
		public void ActivateTrade(Character actor, Character target)
		{
			this.OnActivate();
			this.ClearDialogStack();
			this.ClearStack();
			this.Push(InfoFile.CreateTrade(target, actor));
		}

		/// <summary>
		/// The actor takes from what target carries.
		/// </summary>
		public void ActivateTake(Character actor, Character target)
		{
			this.OnActivate();
			this.ClearDialogStack();
			this.ClearStack();
			this.Push(InfoFile.CreateTake(target, actor));
		}

		/// <summary>
		/// Input while the screen is open: the top dialog, else the current file.
		/// </summary>
		public bool HandleInput(Input input)
		{
			if (!this.Active) {
				return false;
			}
			// A hovered icon sets its prompt again below each frame it stays hovered.
			Hud.Instance.ButtonPromptBar.HoveringIconPrompt = null;
			WidgetSelectionOwner dialog = this.GetCurrentDialog();
			if (dialog != null) {
				dialog.HandleInput(input);
				return true;
			}
			InfoFile file = this.GetCurrentInfoFile();
			if (file != null && this.ActiveAndFullyTransitionedIn) {
				file.HandleInput(input);
			}
			return true;
		}

		public void Update()
		{
			bool open = this.Active && !this.WantClose;
			this._transition = MathHelper.Clamp(this._transition + GameImpl.FrameTime / TransitionTime * (open ? 1f : -1f), 0f, 1f);
			this.ActiveAndFullyTransitionedIn = open && this._transition == 1f;

			if (this.WantClose && this._transition == 0f) {
				// Fully out: the screen closes.
				this.ClearDialogStack();
				this.ClearStack();
				this.Active = false;
				this.WantClose = false;
				return;
			}
			if (!this.Active) {
				return;
			}

			InfoFile file = this.GetCurrentInfoFile();
			if (file != null) {
				if (this.WantRepopulate) {
					this.WantRepopulate = false;
					InfoPage page = file.GetCurrentPage();
					page.Populate();
					if (this.DesiredEquipmentToSelect != null) {
						page.SelectEquipmentWidget(this.DesiredEquipmentToSelect);
						this.DesiredEquipmentToSelect = null;
					}
					page.EnsureValidSelection();
				}
				file.Update();
			}
			foreach (WidgetSelectionOwner dialog in this.DialogStack) {
				dialog.Update();
			}
		}

		/// <summary>
		/// The file slides down from above the screen as the screen opens; dialogs are drawn over
		/// it, darkened below the top one.
		/// </summary>
		public void Draw(GraphicsDevice graphicsDevice, SpriteBatch spriteBatch)
		{
			if (!this.Active || this._transition == 0f) {
				return;
			}
			InfoFile file = this.GetCurrentInfoFile();
			Viewport viewport = Session.MainViewport;
			Rectangle oldScissor = graphicsDevice.ScissorRectangle;
			graphicsDevice.ScissorRectangle = viewport.Bounds;
			spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.LinearWrap, null, Widget.ScissorEnabled);
			if (file != null) {
				float slide = (1f - this._transition) * -viewport.Height;
				file.Draw(spriteBatch, new Vector2(0f, slide), Color.White);
			}
			for (int i = 0; i < this.DialogStack.Count; i++) {
				Color tint = (i == this.DialogStack.Count - 1) ? Color.White : Color.Gray;
				this.DialogStack[i].Draw(spriteBatch, Vector2.Zero, tint * this._transition);
			}
			spriteBatch.End();
			graphicsDevice.ScissorRectangle = oldScissor;
		}

		/// <summary>
		/// Open files and dialogs are laid out again for the new font size.
		/// </summary>
		public void OnFontModeChanged()
		{
			InfoFile file = this.GetCurrentInfoFile();
			if (file != null) {
				file.OnFontModeChanged();
				this.WantRepopulate = true;
			}
		}
	}
}
