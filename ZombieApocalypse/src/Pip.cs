using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// The picture-in-picture view. It shows the character the HUD focuses on (the one being
	/// talked to or targeted) in the corner of the screen; the same drawing makes character icons,
	/// portraits and screenshots. A character is drawn into the Pip's scene targets (colour plus
	/// normals and mesh ids), and the result is copied to PipRenderTarget or the given target.
	/// </summary>
	public class Pip
	{
		public enum DrawUsage
		{
			Main,
			FullBodyIcon,
			FaceIcon,
			Screenshot,
			Interior,
		}

		/// <summary>
		/// Size of the scene targets, and of the finished picture.
		/// </summary>
		const int RenderTargetWidth = 512;
		const int RenderTargetHeight = 384;
		/// <summary>
		/// Terrain blocks and grass the Pip's own terrain renderer keeps.
		/// </summary>
		const int CachedTileBlocks = 16;
		const int MaxGrass = 2048;
		/// <summary>
		/// Where the Main view's camera sits, in front of the character's face, and how far it sees.
		/// </summary>
		const float MainCamDistance = 1.6f;
		const float MainCamFar = 60f;

		public static RenderTarget2D PipRenderTarget;
		public static RenderTarget2D _pipRenderTarget;
		public static RenderTarget2D _pipNormalAndMeshIdRT;
		public static RenderTarget2D _pipOutlineRT;
		public static RenderTargetBinding[] _pipRenderTargetBindings;
		public static CopyEffectWrapper _copyEffect;
		public static TerrainRenderer TerrainRenderer;
		public static ShadowMapTerrainRenderer ShadowMapTerrainRenderer;

		static readonly PerspectiveCamera _mainCamera = new PerspectiveCamera(MathHelper.PiOver4, (float)RenderTargetWidth / RenderTargetHeight, 0.1f, MainCamFar);

		/// <summary>
		/// What the Pip shows in the game; null hides it.
		/// </summary>
		public TileObject FocusObject;

		/// <summary>
		/// Makes the targets, and the copy effect and terrain renderers on first use. Also called
		/// after a device reset, when the old targets are lost.
		/// </summary>
		public static void SetupRenderTargets(GraphicsDevice graphicsDevice)
		{
			if (PipRenderTarget != null) {
				PipRenderTarget.Dispose();
				_pipRenderTarget.Dispose();
				_pipNormalAndMeshIdRT.Dispose();
				_pipOutlineRT.Dispose();
			}
			PipRenderTarget = new RenderTarget2D(graphicsDevice, RenderTargetWidth, RenderTargetHeight, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
			_pipRenderTarget = new RenderTarget2D(graphicsDevice, RenderTargetWidth, RenderTargetHeight, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.DiscardContents);
			_pipNormalAndMeshIdRT = new RenderTarget2D(graphicsDevice, RenderTargetWidth, RenderTargetHeight, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
			_pipOutlineRT = new RenderTarget2D(graphicsDevice, RenderTargetWidth, RenderTargetHeight, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
			_pipRenderTargetBindings = new RenderTargetBinding[] {
				new RenderTargetBinding(_pipRenderTarget),
				new RenderTargetBinding(_pipNormalAndMeshIdRT),
			};
			if (_copyEffect == null) {
				_copyEffect = new CopyEffectWrapper();
			}
			// Made here and not at the first draw: Terrain.InvalidateCachedTilesInRenderersContaining
			// needs them as soon as the world changes (a building placed before the Pip ever drew).
			if (TerrainRenderer == null) {
				TerrainRenderer = new TerrainRenderer(graphicsDevice, GameImpl.Instance.Content, CachedTileBlocks, MaxGrass, true, false);
				ShadowMapTerrainRenderer = new ShadowMapTerrainRenderer(graphicsDevice, GameImpl.Instance.Content, CachedTileBlocks, MaxGrass, false);
			}
		}

		/// <summary>
		/// Draws the character for the given use into the scene targets and copies the picture to
		/// target (PipRenderTarget when null), into viewport when one is given. The Main view shows
		/// the character in the world through camera, or through a camera in front of its face.
		/// </summary>
		public static void DrawCommon(GraphicsDevice graphicsDevice, Pip.DrawUsage usage, Camera camera, Character character, RenderTarget2D target = null, Viewport? viewport = null)
		{
			graphicsDevice.SetRenderTargets(_pipRenderTargetBindings);
			graphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.Black, 1f, 0);

			if (usage == DrawUsage.Main && Terrain.Instance != null) {
				DrawWorld(graphicsDevice, camera ?? PlaceMainCamera(character));
			} else {
				DrawParams drawParams;
				character.DrawStateless(graphicsDevice, null, out drawParams, usage, false);
			}

			graphicsDevice.SetRenderTarget(target ?? PipRenderTarget);
			if (viewport.HasValue) {
				graphicsDevice.Viewport = viewport.Value;
			}
			graphicsDevice.DepthStencilState = DepthStencilState.None;
			graphicsDevice.BlendState = BlendState.Opaque;
			_copyEffect.Tex.SetValue(_pipRenderTarget);
			_copyEffect.Fade.SetValue(1f);
			_copyEffect.BilinearCopy.Apply();
			GraphicsUtil.DrawFullscreenQuad(graphicsDevice);
			graphicsDevice.Textures[0] = null;
		}

		static Camera PlaceMainCamera(Character character)
		{
			Vector3 eye = character.EyePosition;
			Vector3 forward = character.Forward;
			_mainCamera.SetPerspective(MathHelper.PiOver4, (float)_pipRenderTarget.Width / _pipRenderTarget.Height, 0.1f, MainCamFar);
			_mainCamera.LookAt(eye + forward * MainCamDistance, eye, Vector3.Up);
			return _mainCamera;
		}

		/// <summary>
		/// The world around the focus through the Pip's own terrain renderer, lit like the main view.
		/// </summary>
		static void DrawWorld(GraphicsDevice graphicsDevice, Camera camera)
		{
			Camera sunCamera = Character._statelessSunCam;
			sunCamera.LookAt(camera.Pos + new Vector3(1f, 2f, 0.5f), camera.Pos, Vector3.Up);
			TerrainRenderer.Reset();
			TerrainRenderer.UnthreadedGather(Terrain.Instance, camera);
			graphicsDevice.SetRenderTargets(_pipRenderTargetBindings);
			TerrainRenderer.ConstructDrawParams(graphicsDevice, camera, sunCamera, Session.SunShadowMap, Session.SunShadowMapSize);
			TerrainRenderer.Draw(graphicsDevice, camera, sunCamera, Session.SunShadowMap, Session.SunShadowMapSize, true);
		}

		/// <summary>
		/// Renders FocusObject, when that is a character, into PipRenderTarget; the HUD then shows
		/// the picture in its corner of the main view. A character inside a building is shown in
		/// its interior. Switching targets discards the scene target, so this runs before the
		/// scene is drawn.
		/// </summary>
		public void Draw(GraphicsDevice graphicsDevice)
		{
			Character character = this.FocusObject as Character;
			if (character == null) {
				return;
			}
			Pip.DrawUsage usage = (character.InsideBuilding != null) ? DrawUsage.Interior : DrawUsage.Main;
			DrawCommon(graphicsDevice, usage, null, character);
			graphicsDevice.SetRenderTarget(null);
		}

		/// <summary>
		/// The picture drawn this frame, framed, in the Pip's viewport.
		/// </summary>
		public void DrawToScreen(SpriteBatch spriteBatch)
		{
			if (!(this.FocusObject is Character)) {
				return;
			}
			Rectangle rect = Session.PipViewport.Bounds;
			spriteBatch.Draw(PipRenderTarget, rect, Color.White);
			Widget.DrawRectOutline(spriteBatch, rect, Color.White, 2);
		}
	}
}
