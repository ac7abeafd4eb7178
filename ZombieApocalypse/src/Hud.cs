using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// The in-game heads-up display. It owns the cursor, the info screen, the minimap, the
	/// picture-in-picture view, the speech bubbles, hints, notifications and the button prompt
	/// bar, picks the object the player targets, and draws the targeting, follower and action
	/// markers in the world. Input is handled in Hud.Input.cs.
	/// </summary>
	public partial class Hud
	{
		public static Hud Instance;

		public static Texture2D HealthBars;
		public static Texture2D Biohazard;
		public static Texture2D HintBackground;
		public static ButtonTimeoutEffect ButtonTimeoutEffect;

		/// <summary>
		/// Shared scratch list for target searches, so none allocates.
		/// </summary>
		public static List<TileObject> _potentialTargets = new List<TileObject>();

		/// <summary>
		/// How far a directly controlled character can target and hit in melee.
		/// </summary>
		public static float DirectControlTargetableRadius = 2.5f;
		/// <summary>
		/// Flashes per second of a health bar in its critical range.
		/// </summary>
		public static float HealthBarFlashSpeed = 2.0f;
		public static float DamageVignetteAmountWhenLosingBlood = 0.35f;
		const float DamageVignetteAmount = 1.0f;
		/// <summary>
		/// Vignette fade per second.
		/// </summary>
		const float VignetteFadeSpeed = 1.5f;
		/// <summary>
		/// Seconds the follower markers stay up after control changes.
		/// </summary>
		const float FocusedCharacterArrowTime = 3.0f;
		/// <summary>
		/// Health bar texture: each row is 8 texels high, the background row is at 24.
		/// </summary>
		const int HealthBarBackgroundRow = 24;
		const int HealthBarRowHeight = 8;

		public InfoScreen InfoScreen;
		public Cursor Cursor;
		public Pip Pip;
		public ButtonPromptBar ButtonPromptBar;
		public HintManager HintManager;
		public Minimap Minimap;
		public NotificationManager NotificationManager;
		public SpeechBubbleManager SpeechBubbleManager;

		/// <summary>
		/// The object the player's actions apply to: under the cursor in command mode, in front of
		/// a directly controlled character otherwise.
		/// </summary>
		public TileObject TargetObject;
		/// <summary>
		/// The target while aiming; it stays locked until aiming stops or it can't be targeted.
		/// </summary>
		public TileObject LockedTargetObject;
		public RaycastResult CursorRayCastResult;
		public TargettableBodyLocation TargetBodyLocationToAimFor = TargettableBodyLocation.Torso;
		public bool WantBlock;
		public bool WantLockOnTarget;
		public float FocusedCharacterArrowTimeout;
		public float VignetteAmount;

		public Hud()
		{
			Instance = this;
			this.ButtonPromptBar = new ButtonPromptBar();
			this.Cursor = new Cursor();
			this.InfoScreen = new InfoScreen();
			this.Pip = new Pip();
			this.HintManager = new HintManager();
			// The minimap is made from the terrain, once there is one (see InitMiniMap).
			if (Terrain.Instance != null) {
				this.Minimap = new Minimap();
			}
			this.NotificationManager = new NotificationManager();
			this.SpeechBubbleManager = new SpeechBubbleManager();
		}

		#region Content

		/// <summary>
		/// One of GameImpl's init steps: the widget and HUD textures, and the content of the HUD's
		/// parts.
		/// </summary>
		public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
		{
			Widget.LoadWidgetContent(graphicsDevice, content);
			Cursor.LoadContent(graphicsDevice, content);
			Minimap.LoadContent(graphicsDevice, content);
			SpeechBubble.LoadContent(graphicsDevice, content);
			DynamicGeometry.LoadContent(graphicsDevice, content);
			InfoScreen.LoadContent(graphicsDevice, content);
			// The Pip's targets; made again after a device reset (GameImpl.CheckDeviceReset).
			Pip.SetupRenderTargets(graphicsDevice);

			HealthBars = content.Load<Texture2D>("Textures\\HUD\\HealthBars");
			Biohazard = content.Load<Texture2D>("Textures\\HUD\\Biohazard");
			HintBackground = content.Load<Texture2D>("Textures\\HUD\\HintBackground");
			ButtonTimeoutEffect = new ButtonTimeoutEffect();
		}

		public static void UnloadContent()
		{
			Cursor.UnloadContent();
			Minimap.UnloadContent();
			SpeechBubble.UnloadContent();
			DynamicGeometry.UnloadContent();
			Widget.UnloadWidgetContent();
			ButtonTimeoutEffect = null;
		}

		#endregion

		#region Update

		public void Update(bool paused)
		{
			float dt = GameImpl.FrameTime;
			this.Cursor.Update(paused);
			this.HintManager.Update(paused);
			this.NotificationManager.Update();
			this.InfoScreen.Update();
			this.SpeechBubbleManager.Update(Session.TerrainRenderer.VisibleCharacters);

			this.VignetteAmount = Math.Max(0f, this.VignetteAmount - VignetteFadeSpeed * dt);
			this.FocusedCharacterArrowTimeout = Math.Max(0f, this.FocusedCharacterArrowTimeout - dt);

			// A target that has gone away is dropped.
			if (this.TargetObject != null && (this.TargetObject.Deleted || !this.TargetObject.InTerrain)) {
				this.TargetObject = null;
			}
			if (this.LockedTargetObject != null && (this.LockedTargetObject.Deleted || !this.LockedTargetObject.InTerrain)) {
				this.LockedTargetObject = null;
			}
		}

		/// <summary>
		/// Drawing that needs render targets of its own, before the scene target is bound.
		/// </summary>
		public void DrawOffscreen(GraphicsDevice graphicsDevice)
		{
			if (!this.InfoScreen.Active) {
				this.Pip.Draw(graphicsDevice);
			}
		}

		public void TriggerDamageVignette()
		{
			this.VignetteAmount = DamageVignetteAmount;
		}

		/// <summary>
		/// Shows the markers over the controlled character's squad for a while.
		/// </summary>
		public void ShowFocusedCharacterHud()
		{
			this.FocusedCharacterArrowTimeout = FocusedCharacterArrowTime;
		}

		/// <summary>
		/// The terrain has been (re)loaded: the minimap is built from it.
		/// </summary>
		public void InitMiniMap()
		{
			this.Minimap = new Minimap();
		}

		public void OnFontModeChanged()
		{
			this.Minimap.OnFontModeChanged();
			this.InfoScreen.OnFontModeChanged();
		}

		/// <summary>
		/// The skill level a directly controlled character needs to aim at a body part.
		/// </summary>
		public static int GetSkillRequiredToTargetBodyLocation(TargettableBodyLocation location)
		{
			switch (location) {
				case TargettableBodyLocation.Head:
					return 3;
				case TargettableBodyLocation.Legs:
					return 2;
				default:
					return 0;
			}
		}

		#endregion

		#region Draw

		/// <summary>
		/// The screen-space HUD over the drawn world.
		/// </summary>
		public void Draw(GraphicsDevice graphicsDevice)
		{
			GameImpl game = GameImpl.Instance;
			SpriteBatch spriteBatch = game.SpriteBatch;
			Viewport mainViewport = Session.MainViewport;

			if (this.VignetteAmount > 0f) {
				// A red border that fades in from the screen edges.
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				int edge = game.ConvertOldScreenInt(48);
				Color col = new Color(0.6f, 0f, 0f, 0.6f * this.VignetteAmount);
				Widget.DrawRect(spriteBatch, new Rectangle(0, 0, mainViewport.Width, edge), col);
				Widget.DrawRect(spriteBatch, new Rectangle(0, mainViewport.Height - edge, mainViewport.Width, edge), col);
				Widget.DrawRect(spriteBatch, new Rectangle(0, edge, edge, mainViewport.Height - edge * 2), col);
				Widget.DrawRect(spriteBatch, new Rectangle(mainViewport.Width - edge, edge, edge, mainViewport.Height - edge * 2), col);
				spriteBatch.End();
			}

			if (!this.InfoScreen.Active) {
				graphicsDevice.Viewport = Session.MinimapViewport;
				this.Minimap.Draw(graphicsDevice);
				graphicsDevice.Viewport = mainViewport;

				spriteBatch.Begin();
				this.Pip.DrawToScreen(spriteBatch);
				spriteBatch.End();
				this.SpeechBubbleManager.DrawPipSpeechBubble(graphicsDevice);
				// The player's reply choices, pointing at the controlled character.
				if (this.Cursor.SpeechOptionsBubble != null) {
					this.Cursor.SpeechOptionsBubble.Draw(graphicsDevice, null);
				}
				graphicsDevice.Viewport = mainViewport;
			}

			this.HintManager.Draw(graphicsDevice);

			spriteBatch.Begin();
			this.NotificationManager.Draw(spriteBatch);
			spriteBatch.End();

			this.InfoScreen.Draw(graphicsDevice, spriteBatch);

			// The cursor begins and ends its own sprite batch.
			if (!this.InfoScreen.Active) {
				this.Cursor.Draw(graphicsDevice, spriteBatch);
			}

			this.ButtonPromptBar.Draw(spriteBatch);
		}

		/// <summary>
		/// A marker on the ground under the target; brighter once locked on.
		/// </summary>
		public void DrawTargetingHud(ref DrawParams drawParams)
		{
			TileObject target = this.TargetObject;
			if (target == null) {
				return;
			}
			BoundingBox box = target.GetBoundingBox();
			float radius = Math.Max(box.Max.X - box.Min.X, box.Max.Z - box.Min.Z) * 0.5f + 0.25f;
			Vector3 centre = target.GetBoundingBoxCentre();
			centre.Y = box.Min.Y + 0.05f;
			Color col = (target == this.LockedTargetObject) ? Color.Red : Color.White;
			this.DrawGroundMarker(drawParams.GraphicsDevice, drawParams.Cam, Cursor.CursorSelect, centre, radius, col);
		}

		/// <summary>
		/// A marker under a member of the controlled character's squad.
		/// </summary>
		public void DrawFollowerHud(ref DrawParams drawParams, Character c)
		{
			Vector3 pos = c.Position;
			pos.Y += 0.05f;
			Color col = (c == Session.Instance.ControlledCharacter) ? Color.Yellow : Color.LightGreen;
			this.DrawGroundMarker(drawParams.GraphicsDevice, drawParams.Cam, Cursor.CursorSelect, pos, 0.6f, col);
		}

		/// <summary>
		/// The icon of what the character is doing, above its head and facing the camera.
		/// </summary>
		public void DrawOverheadActionIcon(Character c, Camera camera)
		{
			Texture2D icon = c.GetOverheadActionIcon();
			if (icon == null) {
				return;
			}
			GraphicsDevice graphicsDevice = GameImpl.Instance.GraphicsDevice;
			Vector3 centre = c.Position + new Vector3(0f, Character.StandardMaleHeight * 1.25f, 0f);
			float half = 0.3f;
			Vector3 right = camera.Right * half;
			Vector3 up = camera.Up * half;
			this.BeginWorldQuads(graphicsDevice, camera, Color.White);
			DynamicGeometry.DrawQuad(graphicsDevice, icon, centre - right + up, centre + right + up, centre + right - up, centre - right - up, 0f, 0f, 1f, 1f);
			this.EndWorldQuads(graphicsDevice);
		}

		void DrawGroundMarker(GraphicsDevice graphicsDevice, Camera camera, Texture2D tex, Vector3 centre, float radius, Color col)
		{
			this.BeginWorldQuads(graphicsDevice, camera, col);
			DynamicGeometry.DrawQuad(graphicsDevice, tex,
				centre + new Vector3(-radius, 0f, -radius), centre + new Vector3(radius, 0f, -radius),
				centre + new Vector3(radius, 0f, radius), centre + new Vector3(-radius, 0f, radius),
				0f, 0f, 1f, 1f);
			this.EndWorldQuads(graphicsDevice);
		}

		BlendState _oldBlendState;
		DepthStencilState _oldDepthState;
		RasterizerState _oldRasterizerState;

		void BeginWorldQuads(GraphicsDevice graphicsDevice, Camera camera, Color col)
		{
			this._oldBlendState = graphicsDevice.BlendState;
			this._oldDepthState = graphicsDevice.DepthStencilState;
			this._oldRasterizerState = graphicsDevice.RasterizerState;
			graphicsDevice.BlendState = BlendState.AlphaBlend;
			graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
			graphicsDevice.RasterizerState = RasterizerState.CullNone;
			if (DynamicGeometry.Effect.Col != null) {
				DynamicGeometry.Effect.Col.SetValue(col.ToVector4());
			}
			DynamicGeometry.Begin(graphicsDevice, camera);
		}

		void EndWorldQuads(GraphicsDevice graphicsDevice)
		{
			DynamicGeometry.End(graphicsDevice);
			graphicsDevice.BlendState = this._oldBlendState;
			graphicsDevice.DepthStencilState = this._oldDepthState;
			graphicsDevice.RasterizerState = this._oldRasterizerState;
		}

		/// <summary>
		/// A bar from the health bar texture: the row starting at textureRow, fraction of length
		/// long. pos moves down past the bar.
		/// </summary>
		public static void DrawHealthBar(SpriteBatch spriteBatch, ref Vector2 pos, int textureRow, float fraction, int length, Color col)
		{
			int height = GameImpl.Instance.ConvertOldScreenInt(HealthBarRowHeight);
			int width = (int)(length * MathHelper.Clamp(fraction, 0f, 1f));
			spriteBatch.Draw(HealthBars, new Rectangle((int)pos.X, (int)pos.Y, width, height), new Rectangle(0, textureRow, HealthBars.Width, HealthBarRowHeight), col);
			pos.Y += height;
		}

		/// <summary>
		/// The bar over its full-length background. A rounded bar keeps the texture's end caps
		/// unstretched.
		/// </summary>
		public static void DrawHealthBarWithBackground(SpriteBatch spriteBatch, ref Vector2 pos, int textureRow, float fraction, int length, Color bgCol, Color col, bool rounded)
		{
			int height = GameImpl.Instance.ConvertOldScreenInt(HealthBarRowHeight);
			int width = (int)(length * MathHelper.Clamp(fraction, 0f, 1f));
			if (rounded) {
				DrawRoundedBar(spriteBatch, (int)pos.X, (int)pos.Y, length, height, HealthBarBackgroundRow, bgCol);
				DrawRoundedBar(spriteBatch, (int)pos.X, (int)pos.Y, width, height, textureRow, col);
			} else {
				spriteBatch.Draw(HealthBars, new Rectangle((int)pos.X, (int)pos.Y, length, height), new Rectangle(0, HealthBarBackgroundRow, HealthBars.Width, HealthBarRowHeight), bgCol);
				spriteBatch.Draw(HealthBars, new Rectangle((int)pos.X, (int)pos.Y, width, height), new Rectangle(0, textureRow, HealthBars.Width, HealthBarRowHeight), col);
			}
			pos.Y += height;
		}

		static void DrawRoundedBar(SpriteBatch spriteBatch, int x, int y, int width, int height, int textureRow, Color col)
		{
			int cap = Math.Min(height / 2, width / 2);
			int sourceCap = HealthBarRowHeight / 2;
			spriteBatch.Draw(HealthBars, new Rectangle(x, y, cap, height), new Rectangle(0, textureRow, sourceCap, HealthBarRowHeight), col);
			spriteBatch.Draw(HealthBars, new Rectangle(x + cap, y, width - cap * 2, height), new Rectangle(sourceCap, textureRow, HealthBars.Width - sourceCap * 2, HealthBarRowHeight), col);
			spriteBatch.Draw(HealthBars, new Rectangle(x + width - cap, y, cap, height), new Rectangle(HealthBars.Width - sourceCap, textureRow, sourceCap, HealthBarRowHeight), col);
		}

		/// <summary>
		/// The d-pad with its up and/or down half lit, at a point of the 1280-wide reference
		/// screen relative to the current sprite batch transform.
		/// </summary>
		public static void DrawDPadUpDownPrompt(SpriteBatch spriteBatch, Point pos, bool up, bool down)
		{
			GameImpl game = GameImpl.Instance;
			int size = game.ConvertOldScreenInt(32);
			Rectangle rect = new Rectangle(game.ConvertOldScreenInt(pos.X), game.ConvertOldScreenInt(pos.Y), size, size * 2);
			Texture2D dpad = Widget.DPad;
			int half = dpad.Height / 2;
			spriteBatch.Draw(dpad, new Rectangle(rect.X, rect.Y, rect.Width, size), new Rectangle(0, 0, dpad.Width, half), up ? Color.White : Color.Gray);
			spriteBatch.Draw(dpad, new Rectangle(rect.X, rect.Y + size, rect.Width, size), new Rectangle(0, half, dpad.Width, dpad.Height - half), down ? Color.White : Color.Gray);
		}

		#endregion
	}
}
