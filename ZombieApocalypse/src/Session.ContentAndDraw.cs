using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Drawing the running game. The world is drawn from the game camera into the main view
	/// targets (colour plus normals and mesh ids), with the sun's shadow map drawn first; an
	/// outline pass over those targets goes into the scene, then the world-space speech bubbles
	/// and the HUD are drawn on top, and the scene is presented with the session's fade.
	/// </summary>
	public partial class Session
	{
		/// <summary>
		/// Size of the sun's shadow map, and the width of ground it covers around the camera focus.
		/// </summary>
		public const int SunShadowMapSize = 1024;
		const float SunShadowMapCoverage = 80.0f;
		const float SunDistance = 200.0f;

		/// <summary>
		/// Terrain blocks each renderer keeps built, and the grass instances it can draw.
		/// </summary>
		const int MainViewCachedTileBlocks = 160;
		const int ShadowMapCachedTileBlocks = 160;
		const int MaxGrass = 16384;

		/// <summary>
		/// Background where no terrain is drawn.
		/// </summary>
		static readonly Color SkyColour = new Color(150, 185, 220);

		public static Viewport MainViewport;
		public static Viewport MinimapViewport;
		public static Viewport PipViewport;

		public static RenderTarget2D _mainViewRenderTarget;
		public static RenderTarget2D _mainViewNormalAndMeshIdRT;
		public static RenderTarget2D _mainViewOutlineRT;
		public static RenderTargetBinding[] _mainViewRenderTargetBindings;

		static RenderTarget2D _sunShadowMapRenderTarget;
		public static Texture2D SunShadowMap;

		public static TerrainRenderer TerrainRenderer;
		public static ShadowMapTerrainRenderer ShadowMapTerrainRenderer;

		static OutlineEffectWrapper _outlineEffect;
		static CopyEffectWrapper _copyEffect;
		static OrthoCamera _sunCamera;

		#region Content

		/// <summary>
		/// One of GameImpl's init steps: the world renderers, the post-processing effects and the
		/// render targets. Runs after the effects and terrain renderers have loaded their content.
		/// </summary>
		public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
		{
			SetupRenderTargets(graphicsDevice);

			TerrainRenderer = new TerrainRenderer(graphicsDevice, content, MainViewCachedTileBlocks, MaxGrass, true, true);
			ShadowMapTerrainRenderer = new ShadowMapTerrainRenderer(graphicsDevice, content, ShadowMapCachedTileBlocks, MaxGrass, true);

			_outlineEffect = new OutlineEffectWrapper();
			_copyEffect = new CopyEffectWrapper();
			_sunCamera = new OrthoCamera(SunShadowMapCoverage, SunShadowMapCoverage, 1.0f, SunDistance * 2.0f);
		}

		public static void UnloadContent()
		{
			DisposeRenderTargets();
			TerrainRenderer = null;
			ShadowMapTerrainRenderer = null;
		}

		/// <summary>
		/// Makes the render targets at the size of GameImpl's scene target, and lays out the
		/// viewports. Also called after a device reset, when the old targets are lost.
		/// </summary>
		public static void SetupRenderTargets(GraphicsDevice graphicsDevice)
		{
			DisposeRenderTargets();

			RenderTarget2D scene = GameImpl.Instance.EntireSceneRenderTarget;
			int width = scene.Width;
			int height = scene.Height;

			_mainViewRenderTarget = new RenderTarget2D(graphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.DiscardContents);
			_mainViewNormalAndMeshIdRT = new RenderTarget2D(graphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
			_mainViewOutlineRT = new RenderTarget2D(graphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
			_mainViewRenderTargetBindings = new RenderTargetBinding[] {
				new RenderTargetBinding(_mainViewRenderTarget),
				new RenderTargetBinding(_mainViewNormalAndMeshIdRT),
			};

			_sunShadowMapRenderTarget = new RenderTarget2D(graphicsDevice, SunShadowMapSize, SunShadowMapSize, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.DiscardContents);
			SunShadowMap = _sunShadowMapRenderTarget;

			SetupViewports(width, height);
		}

		/// <summary>
		/// The main view covers the scene. The minimap sits in the top left corner and the
		/// picture-in-picture view in the top right; both are laid out on the 1280-wide reference
		/// screen and scaled, and the picture-in-picture view is larger with large fonts.
		/// </summary>
		static void SetupViewports(int width, int height)
		{
			GameImpl game = GameImpl.Instance;
			MainViewport = new Viewport(0, 0, width, height);

			int border = game.ConvertOldScreenInt(24);
			int minimapSize = game.ConvertOldScreenInt(200);
			MinimapViewport = new Viewport(border, border, minimapSize, minimapSize);

			int pipWidth = game.ConvertOldScreenInt(game.LargeFonts ? 280 : 220);
			int pipHeight = game.ConvertOldScreenInt(game.LargeFonts ? 210 : 165);
			PipViewport = new Viewport(width - border - pipWidth, border, pipWidth, pipHeight);
		}

		static void DisposeRenderTargets()
		{
			if (_mainViewRenderTarget != null)
				_mainViewRenderTarget.Dispose();
			if (_mainViewNormalAndMeshIdRT != null)
				_mainViewNormalAndMeshIdRT.Dispose();
			if (_mainViewOutlineRT != null)
				_mainViewOutlineRT.Dispose();
			if (_sunShadowMapRenderTarget != null)
				_sunShadowMapRenderTarget.Dispose();

			_mainViewRenderTarget = null;
			_mainViewNormalAndMeshIdRT = null;
			_mainViewOutlineRT = null;
			_mainViewRenderTargetBindings = null;
			_sunShadowMapRenderTarget = null;
			SunShadowMap = null;
		}

		#endregion

		#region Draw

		/// <summary>
		/// Draws the frame and presents it with the fade of Transition.
		/// </summary>
		public void Draw(GraphicsDevice graphicsDevice)
		{
			this.DrawScene(graphicsDevice, false);

			GameImpl.Instance.DrawToBackBuffer((float)this.Transition / TransitionFrames);
		}

		/// <summary>
		/// Draws the world into GameImpl's scene target. A thumbnail (forThumbnail) leaves out
		/// the HUD and everything drawn over the world.
		/// </summary>
		public void DrawScene(GraphicsDevice graphicsDevice, bool forThumbnail)
		{
			this.RenderFrame++;

			Terrain terrain = Terrain.Instance;
			Camera camera = this.GameCamera.Camera;

			// The HUD's own views (picture in picture) are drawn before the scene targets are
			// bound.
			if (!forThumbnail)
				this.Hud.DrawOffscreen(graphicsDevice);

			this.PlaceSunCamera();

			// Shadow map: the terrain and objects around the focus, seen from the sun.
			ShadowMapTerrainRenderer.Reset();
			ShadowMapTerrainRenderer.UnthreadedGather(terrain, _sunCamera);
			graphicsDevice.SetRenderTarget(_sunShadowMapRenderTarget);
			ShadowMapTerrainRenderer.Draw(graphicsDevice, _sunCamera);

			// Main view: colour and normals/mesh ids together.
			TerrainRenderer.Reset();
			TerrainRenderer.UnthreadedGather(terrain, camera);

			graphicsDevice.SetRenderTargets(_mainViewRenderTargetBindings);
			graphicsDevice.Viewport = MainViewport;
			graphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, SkyColour, 1.0f, 0);

			TerrainRenderer.ConstructDrawParams(graphicsDevice, camera, _sunCamera, SunShadowMap, SunShadowMapSize);
			TerrainRenderer.Draw(graphicsDevice, camera, _sunCamera, SunShadowMap, SunShadowMapSize, true);

			if (!forThumbnail)
			{
				this.Hud.Cursor.DrawInWorld(graphicsDevice, camera, ref TerrainRenderer.DrawParams);
				if (this.CheatMenu != null)
					this.CheatMenu.DrawInWorld(ref TerrainRenderer.DrawParams);
				TerrainRenderer.DebugDraw(graphicsDevice, camera);
				this.ParticlePhysicsManager.Draw(graphicsDevice);
			}

			this.DrawOutlinePass(graphicsDevice);

			// The outlined world becomes the scene; the overlays go on top of it.
			graphicsDevice.SetRenderTarget(GameImpl.Instance.EntireSceneRenderTarget);
			graphicsDevice.Viewport = MainViewport;
			graphicsDevice.DepthStencilState = DepthStencilState.None;
			graphicsDevice.BlendState = BlendState.Opaque;
			_copyEffect.Tex.SetValue(_mainViewOutlineRT);
			_copyEffect.Copy.Apply();
			GraphicsUtil.DrawFullscreenQuad(graphicsDevice);

			if (!forThumbnail)
			{
				foreach (QuestDestination marker in this.StoryManager.CurrentQuestDestinationMarkers)
					marker.DrawOffscreen(graphicsDevice, camera);

				this.Hud.SpeechBubbleManager.DrawWorldSpeechBubbles(graphicsDevice, camera);
				this.Hud.Draw(graphicsDevice);

				// GameImpl leaves awardment popups to the session while it runs, so they fade
				// with it.
				Awardments.Instance.Draw(GameImpl.Instance.SpriteBatch);

				if (this.CheatMenu != null)
				{
					SpriteBatch spriteBatch = GameImpl.Instance.SpriteBatch;
					spriteBatch.Begin();
					this.CheatMenu.Draw(spriteBatch, Vector2.Zero, Color.White);
					spriteBatch.End();
				}
			}

			// The targets drawn above are read as textures next frame; unbind them.
			for (int i = 0; i < 8; i++)
				graphicsDevice.Textures[i] = null;
		}

		/// <summary>
		/// Edges between meshes and along creases are darkened by comparing neighbouring normals,
		/// depths and mesh ids.
		/// </summary>
		void DrawOutlinePass(GraphicsDevice graphicsDevice)
		{
			graphicsDevice.SetRenderTarget(_mainViewOutlineRT);
			graphicsDevice.DepthStencilState = DepthStencilState.None;
			graphicsDevice.BlendState = BlendState.Opaque;

			SetIfPresent(_outlineEffect.Tex, _mainViewRenderTarget);
			SetIfPresent(_outlineEffect.NormalAndMeshId, _mainViewNormalAndMeshIdRT);
			SetIfPresent(_outlineEffect.EdgeWidth, 1.0f);
			SetIfPresent(_outlineEffect.EdgeIntensity, 1.0f);
			SetIfPresent(_outlineEffect.NormalThreshold, 0.5f);
			SetIfPresent(_outlineEffect.DepthThreshold, 0.1f);
			SetIfPresent(_outlineEffect.NormalSensitivity, 1.0f);
			SetIfPresent(_outlineEffect.DepthSensitivity, 10.0f);
			SetIfPresent(_outlineEffect.MeshIdSensitivity, 1.0f);
			SetIfPresent(_outlineEffect.EyeSensitivity, 1.0f);
			if (_outlineEffect.ScreenResolution != null)
				_outlineEffect.ScreenResolution.SetValue(new Vector2(_mainViewOutlineRT.Width, _mainViewOutlineRT.Height));
			_outlineEffect.Outline.Apply();
			GraphicsUtil.DrawFullscreenQuad(graphicsDevice);
		}

		static void SetIfPresent(EffectParameter parameter, float value)
		{
			if (parameter != null)
				parameter.SetValue(value);
		}

		static void SetIfPresent(EffectParameter parameter, Texture2D value)
		{
			if (parameter != null)
				parameter.SetValue(value);
		}

		/// <summary>
		/// The sun rises in the east (+X) at 6, is highest at noon and sets in the west at 18; at
		/// night the light keeps moving along the same path like a moon, so shadows keep a
		/// direction. The shadow camera looks along that light at the camera focus.
		/// </summary>
		void PlaceSunCamera()
		{
			float hour = ((float)this.Time.TotalSeconds / Sun.DayLengthSecs * 24.0f + Sun.StartHourOfDay) % 24.0f;
			if (hour < 0)
				hour += 24.0f;
			float pathAngle = (hour - 6.0f) / 12.0f * MathHelper.Pi;

			// Never lower than about 15 degrees, so shadows stay a sensible length.
			float height = Math.Max(Math.Abs((float)Math.Sin(pathAngle)), 0.25f);
			Vector3 toSun = Vector3.Normalize(new Vector3((float)Math.Cos(pathAngle), height, 0.3f));

			Vector3 focus = this.GameCamera.Focus;
			_sunCamera.SetOrtho(SunShadowMapCoverage, SunShadowMapCoverage, 1.0f, SunDistance * 2.0f);
			_sunCamera.LookAt(focus + toSun * SunDistance, focus, Vector3.Up);
		}

		/// <summary>
		/// Casts a ray from a point on the main view (in scene pixels) into the world.
		/// </summary>
		public RaycastResult RayCastFromPointOnScreen(float x, float y, int flags)
		{
			Camera camera = this.GameCamera.Camera;
			Vector3 near = MainViewport.Unproject(new Vector3(x, y, 0.0f), camera.Proj, camera.View, Matrix.Identity);
			Vector3 far = MainViewport.Unproject(new Vector3(x, y, 1.0f), camera.Proj, camera.View, Matrix.Identity);
			Vector3 dir = far - near;
			float length = dir.Length();
			dir /= length;
			return Terrain.Instance.RayCast(new Ray(near, dir), length, flags);
		}

		#endregion
	}
}
