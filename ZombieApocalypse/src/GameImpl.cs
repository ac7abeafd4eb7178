/*
 * Runs the game's main loop as a state machine. The constructor sets up Steam, a full-screen
 * device, pak-backed content managers and worker pools. LoadContent loads fonts and render targets
 * and enters the Loading state, and Update then runs one init step per frame before moving on to
 * the title menu. Menus, session loading on a background thread, the running session and the crash
 * screen are each a GameState; SetState tears down the old state, starts or finishes the Session,
 * builds the new menu and starts or stops music on each change. Every frame is drawn into a 16:9
 * scene render target that DrawToBackBuffer copies to the back buffer with fade and screen shake,
 * while autosaves run on their own thread woken by an event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using CoreLib;
using EasyPak;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Steamworks;

namespace ZombieApocalypse
{
	/// <summary>
	/// Game subclass that owns the graphics device, content managers, music, loading and the
	/// current Session; the single live instance is reached through Instance.
	/// </summary>
	public class GameImpl : Game
	{
		/// <summary>
		/// Frame timing uses a fixed step; these statics start at 30 fps, and SetFramesPerSecond
		/// keeps all three in step.
		/// </summary>
		public const int DefaultFramesPerSecond = 30;
		public static int FramesPerSecond = DefaultFramesPerSecond;
		public static float FramesPerSecondf = DefaultFramesPerSecond;
		public static float FrameTime = 1.0f / DefaultFramesPerSecond;

		/// <summary>
		/// Text scale in old layout units; SetupRenderTarget multiplies it by
		/// OldCoordinateConverter, so 0.5 becomes 0.75 for a 1920-wide scene target.
		/// </summary>
		public const float MiramonteDefaultScaleInOldCoordinates = 0.5f;

		public static float MiramonteDefaultScale = MiramonteDefaultScaleInOldCoordinates;

		public const float MiramonteOutlinedDoubleDefaultScaleInOldCoordinates = 0.5f;

		public static float MiramonteOutlinedDoubleDefaultScale = MiramonteOutlinedDoubleDefaultScaleInOldCoordinates;

		/// <summary>
		/// Song asset names in MusicContent, parallel to SongTitles: CurSongIndex selects the same
		/// entry in both, and entry 0 also serves as the menu song.
		/// </summary>
		public static string[] SongNames = new string[] {
			"Photeum-Alive_for_one_day",
			"06 Break Down in the Cold",
			"08 The True Meaning of Life",
			"crystal_stars",
			"dougkaufman-well-meant_arson",
			"SynthR - The Last Prophecy",
			"Missing you",
			"financial_manager",
			"buying_power",
			"Never",
			"no_light",
			"The_End",
			"when_there_is_no_tomorrow",
			"Survivalists 1",
			"Survivalists 2",
			"Survivalists 3",
			"Survivalists 4",
		};

		/// <summary>
		/// Now-playing titles, one per SongNames entry and in the same order.
		/// </summary>
		public static string[] SongTitles = new string[] {
			"Alive For One Day by Gary Newgrosh",
			"Break Down in the Cold by James Opie",
			"The True Meaning of Life by James Opie",
			"Crystal Stars by Ken 'coda' Snyder",
			"Well-Meant Arson by Doug Kaufman",
			"The Last Prophecy by SynthR",
			"Missing you by Roald Strauss",
			"Financial Manager by Craig Riley",
			"Buying Power by Craig Riley",
			"Never by Ultimate Doomer",
			"No Light by Ultimate Doomer",
			"The End by Ultimate Doomer",
			"When There Is No Tomorrow by Ultimate Doomer",
			"Survivalists 1 by Sounds of Circumstance",
			"Survivalists 2 by Sounds of Circumstance",
			"Survivalists 3 by Sounds of Circumstance",
			"Survivalists 4 by Sounds of Circumstance",
		};

		/// <summary>
		/// Container name passed to BeginOpenContainer when save data is read.
		/// </summary>
		public const string StorageDisplayName = "Survivalist - Saved Data";

		/// <summary>
		/// Set in the constructor and cleared in UnloadContent; static helpers such as Translate
		/// read through it.
		/// </summary>
		public static GameImpl Instance;
		/// <summary>
		/// Scales the final quad in DrawToBackBuffer, where 1.0 fills the viewport; the constructor
		/// loads the saved value through ScreenSizer.
		/// </summary>
		public float ScreenSize = 1.0f;
		public bool LargeFonts = true;
		/// <summary>
		/// Raised to the largest GameTimeTicks found while scanning save info files for the latest
		/// save.
		/// </summary>
		public TimeSpan LongestSaveGame = TimeSpan.Zero;
		public Language Language = LanguageDefault;
		public bool DefaultWASD = true;

		/// <summary>
		/// Change this only through SetState, which runs the exit and enter work for each state.
		/// </summary>
		private GameState _state;
		/// <summary>
		/// Denominator of the preload progress bar, with LoadProgress as the numerator.
		/// </summary>
		private const int LoadTotal = 24;

		/// <summary>
		/// One preload step: Name labels it for timing and InitFunc does the loading.
		/// </summary>
		private struct InitStep {
			public string Name;
			public InitFunc InitFunc;

			public InitStep(string name, InitFunc initFunc)
			{
				this.Name = name;
				this.InitFunc = initFunc;
			}
		}

		/// <summary>
		/// Each preload step receives the graphics device and the main Content manager.
		/// </summary>
		private delegate void InitFunc(GraphicsDevice graphicsDevice, ContentManager content);

		/// <summary>
		/// Preload steps run in array order, one per Update once the loading screen has faded in;
		/// LoadProgress indexes the next step to run.
		/// </summary>
		private InitStep[] InitSteps = new InitStep[] {
			new InitStep("GameImpl Load Time", InitThreaded),
			new InitStep("EffectWrapper Load Time", EffectWrapper.LoadContent),
			new InitStep("TerrainRenderer Load Time", TerrainRenderer.LoadContent),
			new InitStep("ShadowMapTerrainRenderer Load Time", ShadowMapTerrainRenderer.LoadContent),
			new InitStep("SpecialEffectRenderer Load Time", SpecialEffectRenderer.LoadContent),
			new InitStep("GraphicsUtil Load Time", GraphicsUtil.LoadContent),
			new InitStep("StoryManager Load Time", StoryManager.LoadContent),
			new InitStep("Session Load Time", ZombieApocalypse.Session.LoadContent),
			new InitStep("Terrain Load Time", Terrain.LoadContent),
			new InitStep("BasicModelObject Load Time", BasicModelObject.LoadBasicModelContent),
			new InitStep("Character Load Time", Character.LoadCharacterContent),
			new InitStep("Equipment Load Time", Equipment.LoadEquipmentContent),
			new InitStep("Building Load Time", Building.LoadBuildingContent),
			new InitStep("Prop Load Time", Prop.LoadPropContent),
			new InitStep("SingleTileProp Load Time", SingleTileProp.LoadPropContent),
			new InitStep("Maize Load Time", Maize.LoadMaizeContent),
			new InitStep("BaseFence Load Time", BaseFence.LoadFenceContent),
			new InitStep("Buildable Load Time", Buildable.LoadBuildableContent),
			new InitStep("Hud Load Time", Hud.LoadContent),
			new InitStep("TitleMenu Load Time", TitleMenu.LoadContent),
			new InitStep("SoundManager Load Time", SoundManager.LoadSoundContent),
			new InitStep("DebugGraphics Load Time", DebugGraphics.LoadContent),
			new InitStep("RagdollObject Load Time", ParticleRagdoll.Init),
			new InitStep("Songs Load Time", LoadSongs),
			new InitStep("Awardments Load Time", ZombieApocalypse.Awardments.LoadContent),
			new InitStep("Portrait Gallery Load Time", PortraitGallery.Load),
		};

		public GraphicsDeviceManager GraphicsDeviceManager;
		public SpriteBatch SpriteBatch;
		public SpriteFont MiramonteLarge;
		public SpriteFont MiramonteOutlinedDoubleLarge;
		public Texture2D LoadingScreenTex;
		public Texture2D SavingIcon;
		public Texture2D ControlsHelpDirect;
		public Texture2D ControlsHelpFly;
		public Texture2D ScreenSizerArrow;
		/// <summary>
		/// Fade level of the loading screen, from 0 to 1; Update moves it by FrameTime/FadeTime per
		/// tick, and DrawLoadingScreen passes it to DrawToBackBuffer.
		/// </summary>
		public float LoadingScreenTransition;
		/// <summary>
		/// Every scene is drawn into this 16:9 target first, and DrawToBackBuffer copies it to the
		/// screen with letterbox bars.
		/// </summary>
		public RenderTarget2D EntireSceneRenderTarget;
		/// <summary>
		/// Thumbnails render here at twice the save-menu thumbnail size and are reduced into the
		/// downsampled target; ThumbnailBytes holds 4 bytes per pixel of the smaller target.
		/// </summary>
		public RenderTarget2D ThumbnailRenderTarget;
		public RenderTarget2D ThumbnailRenderTargetDownSampled;
		public byte[] ThumbnailBytes;
		public CopyEffectWrapper FinalCopyEffect;
		private Input _input;
		/// <summary>
		/// Set by OnActivated and OnDeactivated; while it is false, HandleInput and the
		/// crash-screen input ignore all input.
		/// </summary>
		private bool _active = false;

		private Thread _loadingThread;
		private Thread _loadingSessionThread;
		/// <summary>
		/// A value of -1 means no save slot is chosen. The latest-save search fills it, and Update
		/// treats -1 after a finished load as a new game that gets the intro.
		/// </summary>
		private int _loadingSaveGameSlot = -1;
		/// <summary>
		/// Save info whose day count is shown on the session loading screen; the loading thread
		/// replaces it under lock.
		/// </summary>
		private SaveGameData _loadingSaveGameData = new SaveGameData();
		private bool _loadingAutosave = false;
		/// <summary>
		/// When true, the save thread searches every slot for the newest save before loading.
		/// </summary>
		private bool _loadingLatestSave;
		/// <summary>
		/// Set by the save-loading thread on any failure; Update then returns to the title menu
		/// instead of starting the session.
		/// </summary>
		private bool _loadingSessionFail;
		public MyThreadPool UpdateThreadPool;
		public MyThreadPool DrawThreadPool;
		public MyThreadPool FogOfWarThreadPool;

		private Session _session;
		private BaseMenu _titleMenu;
		private Thread _autosaveThread;
		/// <summary>
		/// Wakes AutosaveThreadFunc. StartAutosave and UnloadContent signal it, and each Set
		/// releases one wait.
		/// </summary>
		public AutoResetEvent _autosaveEvent = new AutoResetEvent(false);
		/// <summary>
		/// Pending autosave buffer: non-null from StartAutosave until the autosave thread has
		/// written it.
		/// </summary>
		private CustomBinaryWriterToMemory _autosave;
		public int AutoSaveIconFakeFrames = 0;
		/// <summary>
		/// Alternates 0, 1, 0, ... after each successful autosave, so the two autosave slots are
		/// overwritten in turn.
		/// </summary>
		public int NextAutosaveSlot = 0;
		private bool _quitting;
		/// <summary>
		/// First unhandled exception; while it is non-null, Update and Draw run only the crash
		/// screen.
		/// </summary>
		public Exception ExceptionToHandle = null;
		/// <summary>
		/// _frame counts Update ticks and _renderFrame counts Draw calls; Update skips its work
		/// until a Draw has happened since the last tick.
		/// </summary>
		private int _frame = 0;
		private int _renderFrame = 0;
		private TimeSpan _time = new TimeSpan();

		/// <summary>
		/// Scene target width divided by 1280, set in SetupRenderTarget; all layout values given in
		/// old coordinates are multiplied by it, e.g. by 1.5 at 1920 wide.
		/// </summary>
		public float OldCoordinateConverter;

		private Profiler _totalDrawTimer = new Profiler("Draw.Total");
		private StringBuilder _sb = new StringBuilder(50);

		/// <summary>
		/// Keeps the three static timing values and the Game's fixed timestep in step; at 60 fps
		/// FrameTime becomes about 0.0167 s.
		/// </summary>
		public void SetFramesPerSecond(int fps)
		{
			FramesPerSecond = fps;
			FramesPerSecondf = fps;
			FrameTime = 1.0f / fps;
			this.TargetElapsedTime = TimeSpan.FromSeconds(FrameTime);
		}

		/// <summary>
		/// Integer ratio of the current rate to 30 fps: 1 at 30, 2 at 60, and 1 at 45 because the
		/// division truncates.
		/// </summary>
		public static int OneAt30Fps
		{
			get
			{
				return FramesPerSecond / DefaultFramesPerSecond;
			}
		}

		public SpriteFont Miramonte
		{
			get
			{
				return this.MiramonteLarge;
			}
		}

		public SpriteFont MiramonteOutlinedDouble
		{
			get
			{
				return this.MiramonteOutlinedDoubleLarge;
			}
		}

		/// <summary>
		/// Text line height in scene pixels: 33 old units with large fonts or 26 otherwise, times
		/// the converter, so 49.5 at 1920 wide with large fonts.
		/// </summary>
		public float LineHeight
		{
			get
			{
				return OldCoordinateConverter * (LargeFonts ? 33 : 26);
			}
		}

		/// <summary>
		/// Keeps only the first exception, so the crash screen shows the earliest error rather than
		/// later ones.
		/// </summary>
		public void SetExceptionToHandle(Exception e)
		{
			if (this.ExceptionToHandle == null) {
				this.ExceptionToHandle = e;
			}
		}

		/// <summary>
		/// Always loaded, and used as the fallback for every Translate lookup.
		/// </summary>
		private Translation EnglishTranslation;

		/// <summary>
		/// Null for languages without a translation file, which makes Translate go straight to
		/// English.
		/// </summary>
		private Translation ForeignTranslation;

		public Awardments Awardments;

		public Input Input
		{
			get {
				return this._input;
			}
		}

		/// <summary>
		/// Starting value of Language; the constructor may replace it based on the UI culture.
		/// </summary>
		public static Language LanguageDefault {
			get {
				return Language.Default;
			}
		}

		/// <summary>
		/// Gates every Steam call: RunCallbacks in Update and Shutdown in UnloadContent.
		/// </summary>
		public bool SteamInitialized;
		public Session Session
		{
			get {
				return this._session;
			}
		}

		public int Frame
		{
			get {
				return this._frame;
			}
		}

		public TimeSpan Time
		{
			get {
				return this._time;
			}
		}

		public GameTime GameTime;

		/// <summary>
		/// Held in a field so the delegate passed to Steam stays referenced for the life of the
		/// game.
		/// </summary>
		SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

		/// <summary>
		/// Registers the singleton first so that later steps and static helpers can reach Instance,
		/// then starts Steam, sizes a full-screen back buffer to the primary screen, picks a
		/// language and opens the content packs.
		/// </summary>
		public GameImpl()
		{
			GameImpl.Instance = this;

			// A Steam failure is not fatal: the game carries on after a message box.
			SteamInitialized = SteamAPI.Init();

			if (SteamInitialized) {
				m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
				SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
			} else {
				System.Windows.Forms.MessageBox.Show("To make use of Steam features make sure the Steam Client is running, and Survivalist is running under the same user context as the Steam Client, including admin privileges.", "Could not initialize Steamworks!");
			}

			this.GraphicsDeviceManager = new GraphicsDeviceManager(this);
			this._input = new Input();

			System.Drawing.Rectangle screenBounds = Screen.PrimaryScreen.Bounds;
			this.GraphicsDeviceManager.PreferredBackBufferHeight = screenBounds.Height;
			this.GraphicsDeviceManager.PreferredBackBufferWidth = screenBounds.Width;
			this.GraphicsDeviceManager.IsFullScreen = true;

			bool shouldWriteOut = false;
			ScreenSizer.LoadSettingsThreadFuncStatic(ref shouldWriteOut, ref this.ScreenSize);
			// Runs only while Language still holds the default. A UI culture such as es-MX, ru-RU
			// or hu-HU selects the matching language by its two-letter prefix; any other culture
			// keeps the default.
			if (this.Language == LanguageDefault) {
				string language = System.Globalization.CultureInfo.CurrentUICulture.Name;
				if (language.StartsWith("es")) {
					this.Language = Language.Spanish;
				}
				if (language.StartsWith("ru")) {
					this.Language = Language.Russian;
				}
				if (language.StartsWith("hu")) {
					this.Language = Language.Hungarian;
				}
			}

			// Fixed timestep taken from the static FrameTime, 1/30 s unless changed.
			this.TargetElapsedTime = TimeSpan.FromSeconds(FrameTime);
			// Reset handling is split: DeviceResetting waits for loading, and DeviceReset only
			// raises a flag that the next Draw acts on.
			this.GraphicsDeviceManager.DeviceReset += this.GraphicsDevice_DeviceReset;
			this.GraphicsDeviceManager.DeviceResetting += this.GraphicsDevice_DeviceResetting;
			// Each pack has its own manager, so SetState can release every pack file once
			// preloading ends; music loads from a plain folder instead.
			this.Content = new PakContentManager(Services, "Content/content.pak");
			this.AnimationsContent = new PakContentManager(Services, "Content/animations.pak");
			this.EffectsContent = new PakContentManager(Services, "Content/effects.pak");
			this.SoundsContent = new PakContentManager(Services, "Content/sounds.pak");
			this.StoryContent = new PakContentManager(Services, "Content/story.pak");
			this.MusicContent = new ContentManager(Services, "MusicContent");
			// Created here, then disposed and set to null in UnloadContent.
			this.UpdateThreadPool = new MyThreadPool();
			this.DrawThreadPool = new MyThreadPool();
			this.FogOfWarThreadPool = new MyThreadPool();

			ZombieApocalypse.SoundManager.InitMenuSounds();
			// Lets MediaPlayer_MediaStateChanged choose the next song when the current one stops.
			MediaPlayer.MediaStateChanged += MediaPlayer_MediaStateChanged;

		}

		private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
		{
		}

		private void GraphicsDevice_DeviceResetting(object sender, EventArgs e)
		{
			// if I'm in the middle of loading a game, need to wait for that to finish
			if (this._state == GameState.Loading && this._loadingThread != null) {
				this._loadingThread.Join();
			}
		}

		/// <summary>
		/// Raised from the DeviceReset event and consumed by CheckDeviceReset during Draw.
		/// </summary>
		public bool DeviceHasReset;

		private void GraphicsDevice_DeviceReset(object sender, EventArgs e)
		{
			this.DeviceHasReset = true;
		}

		/// <summary>
		/// Runs at the start of each Draw on the main thread and does the work deferred from
		/// DeviceReset: it puts all 8 sampler slots back to point clamp, resets the icon pools,
		/// invalidates cached terrain and rebuilds every render target, including portraits when
		/// the gallery is valid.
		/// </summary>
		private void CheckDeviceReset()
		{
			if (!this.DeviceHasReset) {
				return;
			}
			// The flag is cleared before rebuilding, so a reset raised during the rebuild is
			// handled on the next Draw.
			this.DeviceHasReset = false;
			for (int i = 0; i < 8; i++) {
				GraphicsDevice.SamplerStates[i] = SamplerState.PointClamp;
			}
			if (Prop.PropIconPool != null) {
				Prop.PropIconPool.Reset();
			}
			if (Character.FaceIconPool != null) {
				Character.FaceIconPool.Reset();
			}
			if (Character.FullIconPool != null) {
				Character.FullIconPool.Reset();
			}

			Terrain.InvalidateCachedTilesInRenderers();
			// Recreates the scene target and recomputes OldCoordinateConverter and the font scales
			// from the new viewport.
			SetupRenderTarget();

			ZombieApocalypse.Session.SetupRenderTargets(GraphicsDevice);
			Pip.SetupRenderTargets(GraphicsDevice);
			if (PortraitGallery.Instance != null && PortraitGallery.Instance.IsValid) {
				PortraitGallery.Instance.SetupRenderTargets();
				PortraitGallery.Instance.GeneratePortraits();
			}
		}

		/// <summary>
		/// Fits the largest 16:9 rectangle into the viewport. At 1920x1200 the ratio 0.625 exceeds
		/// 0.5625, so the height becomes 1080; at 2560x1080 the ratio is below it, so the width
		/// becomes 1920. In both cases the converter is 1.5.
		/// </summary>
		private void SetupRenderTarget()
		{
			// Make width and height match aspect ratio exactly, and add letterboxed bars if the display is widescreen
			float DEFAULT_ASPECT_RATIO = 16.0f / 9.0f;

			float actualWidth, actualHeight;
			actualWidth = GraphicsDevice.Viewport.Width;
			actualHeight = GraphicsDevice.Viewport.Height;
			// Height over width, compared against 9/16 = 0.5625.
			float aspectRatio = actualHeight / actualWidth;
			if (aspectRatio > 1.0f / DEFAULT_ASPECT_RATIO) {
				// this means the screen is taller than DEFAULT_ASPECT_RATIO, and we should add bars at top and bottom
				actualHeight = actualWidth * (1.0f / DEFAULT_ASPECT_RATIO);
			} else if (aspectRatio < 1.0f / DEFAULT_ASPECT_RATIO) {
				// this means the screen is wider than DEFAULT_ASPECT_RATIO, and we should add bars to the right and left
				actualWidth = actualHeight / (1.0f / DEFAULT_ASPECT_RATIO);
			}

			// With DiscardContents the target's contents are not kept once another target is set,
			// so each frame must fill it before the final copy.
			this.EntireSceneRenderTarget = new RenderTarget2D(GraphicsDevice, (int)actualWidth, (int)actualHeight, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);

			OldCoordinateConverter = actualWidth / 1280.0f;
			GameImpl.MiramonteDefaultScale = MiramonteDefaultScaleInOldCoordinates * OldCoordinateConverter;
			GameImpl.MiramonteOutlinedDoubleDefaultScale = MiramonteOutlinedDoubleDefaultScaleInOldCoordinates * OldCoordinateConverter;
		}

		/// <summary>
		/// Scales an old-coordinate value and truncates toward zero, e.g. 64 becomes 96 at a
		/// converter of 1.5.
		/// </summary>
		public int ConvertOldScreenInt(int v)
		{
			return (int)(v * OldCoordinateConverter);
		}

		public float ConvertOldScreenX(float x)
		{
			return x * OldCoordinateConverter;
		}

		public float ConvertOldScreenY(float y)
		{
			return y * OldCoordinateConverter;
		}

		public Vector2 ConvertOldScreenPos(Vector2 pos)
		{
			return new Vector2(pos.X * OldCoordinateConverter, pos.Y * OldCoordinateConverter);
		}

		/// <summary>
		/// Position and size are scaled and truncated separately, so the right edge can land a
		/// pixel away from scaling X+Width as one value.
		/// </summary>
		public Rectangle ConvertOldScreenRect(Rectangle rect)
		{
			return new Rectangle((int)(rect.X * OldCoordinateConverter), (int)(rect.Y * OldCoordinateConverter), (int)(rect.Width * OldCoordinateConverter), (int)(rect.Height * OldCoordinateConverter));
		}

		/// <summary>
		/// Size of the 16:9 scene target, which can be smaller than the window in one dimension.
		/// </summary>
		public Vector2 GetScreenSize()
		{
			return new Vector2(this.EntireSceneRenderTarget.Width, this.EntireSceneRenderTarget.Height);
		}

		/// <summary>
		/// Full viewport size, letterbox bars included.
		/// </summary>
		public Vector2 GetWindowSize()
		{
			Viewport viewport = GraphicsDevice.Viewport;
			return new Vector2(viewport.Width, GraphicsDevice.Viewport.Height);
		}

		public Point GetScreenSizeInt()
		{
			return new Point(this.EntireSceneRenderTarget.Width, this.EntireSceneRenderTarget.Height);
		}

		public Point GetWindowSizeInt()
		{
			Viewport viewport = GraphicsDevice.Viewport;
			return new Point(viewport.Width, GraphicsDevice.Viewport.Height);
		}

		/// <summary>
		/// Centres the scene size in the window: a 1920x1200 window with a 1920x1080 scene gives a
		/// rectangle at (0, 60).
		/// </summary>
		public Rectangle GetScreenRect()
		{
			Point windowSize = GameImpl.Instance.GetWindowSizeInt();
			Point screenSize = GameImpl.Instance.GetScreenSizeInt();
			return new Rectangle(windowSize.X / 2 - screenSize.X / 2,
								 (int)(windowSize.Y / 2 - screenSize.Y / 2),
								 screenSize.X,
								 screenSize.Y);
		}

		protected override void Initialize()
		{
			base.Initialize();
		}

		/// <summary>
		/// Loads what the loading screen itself needs (fonts, translations, render targets, copy
		/// effect), starts the autosave thread, then enters Loading so that Update runs the
		/// remaining init steps.
		/// </summary>
		protected override void LoadContent()
		{
			try {
				this._input.Init(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
				this.SpriteBatch = new SpriteBatch(GraphicsDevice);
				this.MiramonteLarge = this.Content.Load<SpriteFont>(@"Fonts\OpenSansExtrabold");
				this.MiramonteOutlinedDoubleLarge = this.Content.Load<SpriteFont>(@"Fonts\OpenSansExtrabold_Outlined");

				this.EnglishTranslation = GameImpl.Instance.StoryContent.Load<Translation>(@"Translations\English");
				this.LoadForeignTranslation();
				this.SavingIcon = this.Content.Load<Texture2D>(@"Textures\HUD\SavingIcon");

				// HUD textures are also loaded (again) in UnloadableTextures.LoadContent() but that won't know what resolution the game is running in
				// these are on the asset load list
				Hud.HealthBars = this.Content.Load<Texture2D>(@"Textures\HUD\HealthBars");

				Widget.White = this.Content.Load<Texture2D>(@"Textures\HUD\White");
				Cursor.CursorDefault = this.Content.Load<Texture2D>(@"Textures\HUD\Cursor");

				SetupRenderTarget();
				this.ThumbnailRenderTarget = new RenderTarget2D(GraphicsDevice, SaveGameMenu.ThumbnailWidth * 2, SaveGameMenu.ThumbnailHeight * 2, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
				this.ThumbnailRenderTargetDownSampled = new RenderTarget2D(GraphicsDevice, SaveGameMenu.ThumbnailWidth, SaveGameMenu.ThumbnailHeight, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);

				// 4 bytes per pixel, matching the Color surface format of the downsampled
				// thumbnail target.
				this.ThumbnailBytes = new byte[SaveGameMenu.ThumbnailWidth * SaveGameMenu.ThumbnailHeight * 4];

				FinalCopyEffect = new CopyEffectWrapper();

				// The autosave thread lives until UnloadContent sets _quitting and wakes it.
				this._autosaveThread = new Thread(this.AutosaveThreadFunc);
				this._autosaveThread.Start();

				this.SetState(GameState.Loading);
			} catch (Exception e) {
				this.GraphicsDeviceManager.IsFullScreen = false;
				this.GraphicsDeviceManager.ApplyChanges();
				System.Windows.Forms.MessageBox.Show("Last Asset Opened: " + PakContentManager.LastAssetName + "\n\n" + e.ToString(), "Epic Fail! - Please report this to bugreports@studio.example!");
				System.Diagnostics.Process.GetCurrentProcess().Kill();
			}
		}

		/// <summary>
		/// Loads the translation for Language into ForeignTranslation, or sets it to null for
		/// languages without a file.
		/// </summary>
		private void LoadForeignTranslation()
		{
			switch (this.Language) {
				case Language.Hungarian:
				this.ForeignTranslation = this.StoryContent.Load<Translation>(@"Translations\Hungarian");
				break;
				case Language.Polish:
				this.ForeignTranslation = this.StoryContent.Load<Translation>(@"Translations\Polish");
				break;
				case Language.Spanish:
				this.ForeignTranslation = this.StoryContent.Load<Translation>(@"Translations\Spanish");
				break;
				case Language.Russian:
				this.ForeignTranslation = this.StoryContent.Load<Translation>(@"Translations\Russian");
				break;
				default:
				this.ForeignTranslation = null;
				break;
			}
		}

		/// <summary>
		/// Loads the new translation through a fresh StoryContent manager, then calls
		/// ReleasePakFile on it, as SetState does for every pack when preloading ends;
		/// EnglishTranslation is kept as it was.
		/// </summary>
		public void SetLanguage(Language language)
		{
			this.Language = language;
			this.StoryContent = new PakContentManager(this.Services, "Content/story.pak");
			this.LoadForeignTranslation();
			((PakContentManager)this.StoryContent).ReleasePakFile();
		}

		/// <summary>
		/// Passes a font-mode change to every live UI owner: the session only once it has started,
		/// then the awardments and the current menu.
		/// </summary>
		public void OnFontModeChanged()
		{
			if (this._session != null && this._session.State == SessionState.Started) {
				this._session.OnFontModeChanged();
			}
			if (Awardments.Instance != null) {
				Awardments.Instance.OnFontModeChanged();
			}
			if (this._titleMenu != null) {
				this._titleMenu.OnFontModeChanged();
			}
		}

		/// <summary>
		/// Hands a filled save buffer to the autosave thread and wakes it; the thread clears
		/// _autosave when done, which ends IsAutosaving.
		/// </summary>
		public void StartAutosave(CustomBinaryWriterToMemory autosave)
		{
			this._autosave = autosave;
			this._autosaveEvent.Set();
		}

		/// <summary>
		/// True while an autosave buffer is pending or the awardments still need saving.
		/// </summary>
		public bool IsAutosaving()
		{
			return (this._autosave != null) || ZombieApocalypse.Awardments.Instance.Dirty;
		}

		/// <summary>
		/// Loops until _quitting. Each wake writes any pending buffer to the next autosave slot,
		/// then saves the awardments if they are dirty. Save errors are swallowed; the buffer is
		/// still cleared, but the slot only advances on success.
		/// </summary>
		private void AutosaveThreadFunc()
		{
			while (!this._quitting) {
				this._autosaveEvent.WaitOne();
				if (this._autosave != null) {
					try {
						SaveGameMenu.Save(this.NextAutosaveSlot, this._autosave);
						this.NextAutosaveSlot = (this.NextAutosaveSlot + 1) % 2;
					} catch (Exception) {
					}
					this._autosave = null;
				}

				// The flag is cleared before saving, so a change marked while the save runs sets
				// it again and is saved on a later wake.
				if (Awardments.Instance.Dirty) {
					ZombieApocalypse.Awardments.Instance.Dirty = false;
					ZombieApocalypse.Awardments.Instance.Save();
				}
			}
		}

		/// <summary>
		/// Index of the next InitSteps entry and the numerator of the loading bar; volatile so a
		/// read on any thread sees the latest count.
		/// </summary>
		volatile int LoadProgress = 0;

		private void LoadThreaded()
		{
			using (StopWatchMarker s = new StopWatchMarker("Total Preload Time")) {
				this.LoadProgress = 0;
				while (this.LoadProgress < this.InitSteps.Length) {
					using (StopWatchMarker t = new StopWatchMarker(this.InitSteps[this.LoadProgress].Name)) {
						this.InitSteps[this.LoadProgress].InitFunc(this.GraphicsDevice, this.Content);
					}

					this.LoadProgress++;
				}
			}
		}

		/// <summary>
		/// First init step: loads the control-help and screen-sizer textures and records the byte
		/// length of FixedTerrain.map as TerrainSize, the second part of the session loading bar
		/// total.
		/// </summary>
		private static void InitThreaded(GraphicsDevice graphicsDevice, ContentManager content)
		{
			Instance.ControlsHelpDirect = content.Load<Texture2D>(@"Textures\Screens\Controls_Direct");
			Instance.ControlsHelpFly = content.Load<Texture2D>(@"Textures\Screens\Controls_Fly");
			Instance.ScreenSizerArrow = content.Load<Texture2D>(@"Textures\Screens\ScreenSizeArrow");

			// Get filesize
			using (Stream sfb = TitleContainer.OpenStream("FixedTerrain.map")) {
				Instance.TerrainSize = (int)sfb.Length;
			}
		}

		/// <summary>
		/// A CurSongIndex of -1 means the menu song is playing, so its separate title is used.
		/// </summary>
		public string GetCurrentSongTitle()
		{
			return Translate(HUD_NowPlaying) + ((this.CurSongIndex >= 0) ? SongTitles[this.CurSongIndex] : this.MenuSongTitle);
		}

		/// <summary>
		/// Songs ends up with one entry per SongNames item, index for index, so StartGameMusic can
		/// pick a number below SongNames.Length.
		/// </summary>
		private static void LoadSongs(GraphicsDevice graphicsDevice, ContentManager content)
		{
			// The menu song is the first entry, and it is also added again to the in-game list.
			// MonoGame opens the sound device when a song loads: with no device the songs stay
			// unloaded and the music error screen is shown, as for other media player errors.
			try {
				Instance.MenuSong = Instance.MusicContent.Load<Song>(SongNames[0]);

				for (int i = 0 ; i < SongNames.Length; ++i) {
					Instance.Songs.Add(Instance.MusicContent.Load<Song>(SongNames[i]));
				}
			} catch (NoAudioHardwareException) {
				Instance.MediaPlayerError = true;
			}
		}

		/// <summary>
		/// Filled by LoadSongs; stays empty when there is no audio hardware, which StartGameMusic
		/// checks.
		/// </summary>
		public List<Song> Songs = new List<Song>();
		public int CurSongIndex = -1;
		public string MenuSongTitle = "Alive For One Day by Gary Newgrosh";
		public Song MenuSong;
		/// <summary>
		/// Translation key hash for the now-playing prefix.
		/// </summary>
		public int HUD_NowPlaying = StringUtil.JenkinsHash("HUD_NowPlaying");

		/// <summary>
		/// Set on any media player failure; from the title menu, Update switches to the
		/// MediaPlayerError menu until MediaPlayerErrorMessageShown is set.
		/// </summary>
		public bool MediaPlayerError = false;
		public bool MediaPlayerErrorMessageShown = false;

		public bool SoundError = false;
		public bool SoundErrorMessageShown = false;

		/// <summary>
		/// Volumes run from 0 to MaxVolume, so a music volume of 8 plays at 0.8.
		/// </summary>
		public int SoundFXVolume = 10;
		public int MenuSoundVolume = 10;
		public int MusicVolume = 8;

		public const int MaxVolume = 10;

		public const int DefaultSoundFXVolume = 10;
		public const int DefaultMenuSoundVolume = 10;
		public const int DefaultMusicVolume = 8;

		public void StartGameMusic()
		{
			try {
				// Music only plays while the game controls the media player. An
				// InvalidOperationException sets MediaPlayerError, and the title menu then
				// switches to the error screen once.
				if (MediaPlayer.GameHasControl && this.Songs.Count > 0) {
					// Any index can come up, including 0, the menu song. Songs do not repeat, so
					// the media state handler picks another when one ends.
					this.CurSongIndex = MathUtil.Rand.Next(SongNames.Length);
					MediaPlayer.Play(Songs[this.CurSongIndex]);

					MediaPlayer.IsRepeating = false;
					MediaPlayer.Volume = this.MusicVolume / (float)MaxVolume;
				}
			} catch (System.InvalidOperationException) {
				this.MediaPlayerError = true;
			}
		}

		/// <summary>
		/// Plays the menu song on repeat and sets CurSongIndex to -1 for GetCurrentSongTitle.
		/// </summary>
		public void StartMenuMusic()
		{
			try {
				if (MediaPlayer.GameHasControl && this.MenuSong != null) {
					this.CurSongIndex = -1;
					MediaPlayer.Play(this.MenuSong);

					MediaPlayer.IsRepeating = true;
					MediaPlayer.Volume = this.MusicVolume / (float)MaxVolume;
				}
			} catch (System.InvalidOperationException) {
				this.MediaPlayerError = true;
			}
		}

		public void StopMusic()
		{
			try {
				if (MediaPlayer.GameHasControl) {
					MediaPlayer.Stop();
				}
			} catch (System.InvalidOperationException) {
				this.MediaPlayerError = true;
			}
		}

		public void NextSong()
		{
			this.StopMusic();
			this.StartGameMusic();
		}

		/// <summary>
		/// When playback stops, restarts whichever music the current state wants: the menu song on
		/// the title menu, a random song in a running or paused non-editor session, and nothing
		/// otherwise.
		/// </summary>
		public void MediaPlayer_MediaStateChanged(object sender, System.EventArgs e)
		{
			if (MediaPlayer.State == MediaState.Stopped) {
				if (this.WantMenuMusic()) {
					this.StartMenuMusic();
				} else if (this.WantInGameMusic()) {
					this.StartGameMusic();
				}
			}
		}

		/// <summary>
		/// Readers of the session load in progress. Draw reads their Progress through
		/// GetReaderProgress, and the finished flags keep a closed reader counted as complete.
		/// </summary>
		private CustomBinaryReader _currentReader;
		private CustomBinaryReader _currentReader2;

		private bool _reader1Finished;
		private bool _reader2Finished;

		/// <summary>
		/// Editor load with no file: no reader is set, so the progress bar stays empty.
		/// </summary>
		private void LoadSessionBlankThreaded()
		{
			this._session.LoadBlank();
		}

		/// <summary>
		/// New-game or editor load from Terrain.map; an exception here goes to the crash screen,
		/// not to _loadingSessionFail.
		/// </summary>
		private void LoadSessionNewThreaded()
		{
			try {
				using (Stream stream = TitleContainer.OpenStream("Terrain.map")) {
					using (CustomBinaryReader r = new CustomBinaryReader(stream)) {
						this.SetCurrentReader(r);
						this._session.Load(r, true);
						this.SetCurrentReader(null);
					}

					stream.Close();
				}
			} catch (Exception e) {
				this.SetExceptionToHandle(e);
			}
		}

		/// <summary>
		/// Reads XML with DTDs prohibited and no resolver, so a document containing a DTD throws
		/// and no external entity is fetched.
		/// </summary>
		private static XmlReader CreateSafeXmlReader(Stream stream)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			return XmlReader.Create(stream, settings);
		}

		/// <summary>
		/// Opens the storage container by waiting on the async call, optionally finds the newest
		/// save, then loads it into the session. Any exception, including no save being found, sets
		/// _loadingSessionFail and shows a message box, after which Update returns to the title
		/// menu.
		/// </summary>
		private void LoadSessionFromSavedThreaded()
		{
			try {
				var deviceResult = this.Device.BeginOpenContainer(GameImpl.StorageDisplayName, null, null);

				deviceResult.AsyncWaitHandle.WaitOne();

				using (StorageContainer container = this.Device.EndOpenContainer(deviceResult)) {
					deviceResult.AsyncWaitHandle.Close();

					// if we are loading the latest save, we must find it now
					if (this._loadingLatestSave) {
						SaveGameData latest;
						latest = new SaveGameData();
						// MinValue makes any real save newer; if none exists, latestSlot stays -1
						// and the load throws below.
						latest.Timestamp = DateTime.MinValue;

						int latestSlot = -1;
						bool latestAutosave = false;
						// Two autosave slots are scanned, then six save slots. The newest
						// Timestamp wins, and because the test is strictly greater, an autosave
						// scanned first keeps a tie. Every info file read also raises
						// LongestSaveGame.
						for (int i = 0; i < 2; ++i) {
							string saveDir = "autosave" + i;
							string saveInfoPath = saveDir + "/info.xml";

							if (!container.DirectoryExists(saveDir)) {
								continue;
							}

							XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
							using (Stream fstream = container.OpenFile(saveInfoPath, FileMode.Open)) {
								SaveGameData data = (SaveGameData)serializer.Deserialize(CreateSafeXmlReader(fstream));
								GameImpl.Instance.LongestSaveGame = TimeSpan.FromTicks(Math.Max(GameImpl.Instance.LongestSaveGame.Ticks, data.GameTimeTicks));
								if (data.Timestamp > latest.Timestamp) {
									latest = data;
									latestSlot = i;
									latestAutosave = true;
								}
							}
						}

						for (int i = 0; i < 6; ++i) {
							string saveDir = "savegame" + i;
							string saveInfoPath = saveDir + "/info.xml";

							if (!container.DirectoryExists(saveDir)) {
								continue;
							}

							XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
							using (Stream fstream = container.OpenFile(saveInfoPath, FileMode.Open)) {
								SaveGameData data = (SaveGameData)serializer.Deserialize(CreateSafeXmlReader(fstream));
								GameImpl.Instance.LongestSaveGame = TimeSpan.FromTicks(Math.Max(GameImpl.Instance.LongestSaveGame.Ticks, data.GameTimeTicks));
								if (data.Timestamp > latest.Timestamp) {
									latest = data;
									latestSlot = i;
									latestAutosave = false;
								}
							}
						}
						// Written under the lock so that GetReaderProgress in Draw sees the chosen
						// save data in one piece.
						lock (this) {
							this._loadingSaveGameSlot = latestSlot; ; ;
							this._loadingAutosave = latestAutosave; ; ;
							this._loadingSaveGameData = latest; ; ;
						}
					}

					if (this._loadingSaveGameSlot != -1) {
						// Gives paths such as autosave1/savegame.sav or savegame3/savegame.sav.
						string saveDir = (this._loadingAutosave ? "autosave" : "savegame") + this._loadingSaveGameSlot;
						string saveDataPath = saveDir + "/savegame.sav";

						using (Stream fstream = container.OpenFile(saveDataPath, FileMode.Open)) {
							using (CustomBinaryReader r = new CustomBinaryReader(fstream)) {
								this.SetCurrentReader(r);
								this._session.Load(r, false);
								this.SetCurrentReader(null);
							}
						}
					} else {
						throw new Exception("Savegame not found!");
					}
				}
			} catch (Exception e) {
				this._loadingSessionFail = true;
				GameImpl.ShowBlockingErrorMessage(e.Message, "Error loading game");
			}
		}

		/// <summary>
		/// Publishes the primary reader for progress and takes SaveGameSize from its TotalSize;
		/// setting null marks it finished, so its full size still counts.
		/// </summary>
		private void SetCurrentReader(CustomBinaryReader reader)
		{
			lock (this) {
				this._currentReader = reader;
				if (reader == null) {
					this._reader1Finished = true;
				} else {
					this.SaveGameSize = reader.TotalSize;
				}
			}
		}

		/// <summary>
		/// Second progress reader, whose finished share counts as TerrainSize; setting null marks
		/// it finished.
		/// </summary>
		public void SetCurrentReader2(CustomBinaryReader reader)
		{
			lock (this) {
				this._currentReader2 = reader;
				if (reader == null) {
					this._reader2Finished = true;
				}
			}
		}

		private int SaveGameSize;
		private int TerrainSize;

		/// <summary>
		/// Worked example: SaveGameSize 1000 with reader 1 finished and TerrainSize 4000 with
		/// reader 2 at 2000 gives 3000 of 5000, a 60% bar. Before any reader is set, both parts
		/// count as 0.
		/// </summary>
		private void GetReaderProgress(out int progress, out int total, out SaveGameData data)
		{
			CustomBinaryReader currentReader;
			CustomBinaryReader currentReader2;

			// Only the references and the data are copied under the lock; Progress is read outside
			// it.
			lock (this) {
				currentReader = this._currentReader;
				currentReader2 = this._currentReader2;
				data = this._loadingSaveGameData;
			}
			progress = ((currentReader != null) ? currentReader.Progress : (this._reader1Finished ? this.SaveGameSize : 0)) + ((currentReader2 != null) ? currentReader2.Progress : (this._reader2Finished ? this.TerrainSize : 0));
			total = this.SaveGameSize + this.TerrainSize;
		}

		/// <summary>
		/// Both helpers call MessageBox.Show, which blocks the calling thread until the box is
		/// dismissed.
		/// </summary>
		public static void ShowNonBlockingErrorMessage(string msg, string title)
		{
			System.Windows.Forms.MessageBox.Show(msg, title);
		}

		public static void ShowBlockingErrorMessage(string msg, string title)
		{
			System.Windows.Forms.MessageBox.Show(msg, title);
		}

		/// <summary>
		/// Moving to None runs the current state's exit work, such as disposing the menu or closing
		/// the session, before the menu sounds are destroyed.
		/// </summary>
		protected override void EndRun()
		{
			this.SetState(GameState.None);
			SoundManager.DestroyMenuSounds();
			base.EndRun();
		}

		/// <summary>
		/// Stops the autosave thread after any pending save, unloads shared content, disposes the
		/// pools and shuts Steam down before ending the process.
		/// </summary>
		protected override void UnloadContent()
		{
			this._quitting = true;

			// Without this Set the thread would stay blocked in WaitOne, and Join would never
			// return.
			this._autosaveEvent.Set();
			this._autosaveThread.Join();

			TitleMenu.UnloadContent();
			Hud.UnloadContent();
			Equipment.UnloadEquipmentContent();
			Character.UnloadCharacterContent();
			Building.UnloadBuildingContent();
			Prop.UnloadPropContent();
			SingleTileProp.UnloadPropContent();
			Maize.UnloadMaizeContent();
			BaseFence.UnloadFenceContent();
			BasicModelObject.UnloadBasicModelContent();
			Buildable.UnloadBuildableContent();
			Terrain.UnloadContent();
			ZombieApocalypse.Session.UnloadContent();

			this.UpdateThreadPool.Dispose();
			this.UpdateThreadPool = null;
			this.DrawThreadPool.Dispose();
			this.DrawThreadPool = null;
			this.FogOfWarThreadPool.Dispose();
			this.FogOfWarThreadPool = null;

			GameImpl.Instance = null;
			base.UnloadContent();

			if (SteamInitialized) {
				SteamAPI.Shutdown();
			}

			// killing process so all threads exit
			System.Diagnostics.Process.GetCurrentProcess().Kill();
		}

		protected override void OnActivated(object sender, EventArgs args)
		{
			this._active = true;
			base.OnActivated(sender, args);
		}

		/// <summary>
		/// Releases the cursor clip so the mouse can leave the window while the game is in the
		/// background.
		/// </summary>
		protected override void OnDeactivated(object sender, EventArgs args)
		{
			if (this._input != null) {
				this._input.SetCursorClip(false);
			}
			this._active = false;
			base.OnDeactivated(sender, args);
		}

		public void Resume()
		{
			this.SetState(GameState.RunningSession);
		}

		/// <summary>
		/// Starts an editor session, empty or from Terrain.map, on a background thread; when it
		/// finishes, Update goes straight to RunningSession because editor loads skip the intro.
		/// </summary>
		public void RunEditor(bool blank)
		{
			// SetState comes first so the previous state's exit work runs before _session is
			// replaced.
			this.SetState(GameState.LoadingSession);
			this._session = new Session(true);
			GC.Collect();

			this._reader1Finished = false;
			this._reader2Finished = false;
			if (blank) {
				this._loadingSessionThread = new Thread(this.LoadSessionBlankThreaded);
			} else {
				this._loadingSessionThread = new Thread(this.LoadSessionNewThreaded);
			}
			this._loadingSessionThread.Start();
		}

		/// <summary>
		/// New game from Terrain.map; all save-load fields are cleared so that Update sends it
		/// through the intro.
		/// </summary>
		public void NewGame()
		{
			this.SetState(GameState.LoadingSession);
			GC.Collect();
			this._session = new Session(false);
			this._reader1Finished = false;
			this._reader2Finished = false;
			this._loadingSaveGameSlot = -1;
			this._loadingSaveGameData = new SaveGameData();
			this._loadingAutosave = false;
			this._loadingLatestSave = false;
			this._loadingSessionThread = new Thread(this.LoadSessionNewThreaded);
			this._loadingSessionThread.Start();
		}

		/// <summary>
		/// savegame_slot indexes the autosave or savegame folder selected by autosave, and data
		/// supplies the day shown while loading.
		/// </summary>
		public void LoadGame(int savegame_slot, bool autosave, SaveGameData data)
		{
			this.SetState(GameState.LoadingSession);
			GC.Collect();
			this._session = new Session(false);
			this._reader1Finished = false;
			this._reader2Finished = false;
			this._loadingSaveGameSlot = savegame_slot;
			this._loadingSaveGameData = data;
			this._loadingAutosave = autosave;
			this._loadingLatestSave = false;
			this._loadingSessionThread = new Thread(this.LoadSessionFromSavedThreaded);
			this._loadingSessionThread.Start();
		}

		/// <summary>
		/// Loads whichever save is newest: the thread fills in slot, autosave flag and data, and
		/// the load fails if the slot is left at -1.
		/// </summary>
		public void LoadLatestSaveGame()
		{
			this.SetState(GameState.LoadingSession);
			GC.Collect();
			this._session = new Session(false);
			this._reader1Finished = false;
			this._reader2Finished = false;
			this._loadingSaveGameSlot = -1;
			this._loadingSaveGameData = new SaveGameData();
			this._loadingAutosave = false;
			this._loadingLatestSave = true;
			this._loadingSessionThread = new Thread(this.LoadSessionFromSavedThreaded);
			this._loadingSessionThread.Start();
		}

		/// <summary>
		/// Going to TitleMenu from a session state makes SetState finish and unload the session
		/// before the collect.
		/// </summary>
		public void QuitGame()
		{
			this.SetState(GameState.TitleMenu);

			// do a full garbage collect to make sure everything is released
			GC.Collect();
		}

		/// <summary>
		/// True once any of the three game-completion awardments or the L33T awardment has been
		/// obtained.
		/// </summary>
		public bool IsCheatModeEnabled()
		{
            return (Awardments.Instance.IsObtained(Awardment.CompleteTheGame_Money)
				|| Awardments.Instance.IsObtained(Awardment.CompleteTheGame_Power)
				|| Awardments.Instance.IsObtained(Awardment.CompleteTheGame_Love)
				|| Awardments.Instance.IsObtained(Awardment.L33T));
		}

		public GameState GetState()
		{
			return this._state;
		}

		/// <summary>
		/// States in which the session is live. Entering this set from outside starts the session,
		/// and leaving it finishes and unloads it. LoadingSession is outside the set, so the Intro
		/// or RunningSession that follows a load starts the session.
		/// </summary>
		private bool IsStateInSession(GameState state)
		{
			switch (state) {
				case GameState.RunningSession:
				case GameState.PauseMenu:
				case GameState.GameOverMenu:
				case GameState.GameCompleteMenu:
				case GameState.DemoTimeoutMenu:
				case GameState.Intro:
				return true;
				default:
				return false;
			}
		}

		/// <summary>
		/// Menu music plays only on the title menu itself; pause and other menus get in-game music
		/// or none.
		/// </summary>
		private bool WantMenuMusic()
		{
			switch (this._state) {
				case GameState.TitleMenu:
				return true;
			}
			return false;
		}

		/// <summary>
		/// In-game music is wanted while running or paused, except in editor sessions.
		/// </summary>
		private bool WantInGameMusic()
		{
			switch (this._state) {
				case GameState.RunningSession:
				case GameState.PauseMenu:
				return !this._session.Editor;
			}
			return false;
		}

		/// <summary>
		/// Steps, in order: record the old music wishes, run the old state's exit work, finish or
		/// start the session across the in-session boundary, run the new state's enter work,
		/// populate any new menu, then stop or start music only where a wish changed. Example:
		/// LoadingSession to Intro keeps the session, starts it and creates the Intro menu; music
		/// was wanted neither before nor after, so it is left alone.
		/// </summary>
		private void SetState(GameState state)
		{
			bool wasWantMenuMusic = this.WantMenuMusic();
			bool wasWantInGameMusic = this.WantInGameMusic();

			switch (this._state) {
				case GameState.Loading:
				// Waits up to 60 s for any preload thread, then releases all five pack files now
				// that preloading is over.
				if (this._loadingThread != null) {
					this._loadingThread.Join(60000);
					this._loadingThread = null;
				}

				((PakContentManager)this.Content).ReleasePakFile();
				((PakContentManager)this.AnimationsContent).ReleasePakFile();
				((PakContentManager)this.EffectsContent).ReleasePakFile();
				((PakContentManager)this.SoundsContent).ReleasePakFile();
				((PakContentManager)this.StoryContent).ReleasePakFile();
				break;

				case GameState.StartScreen:
				case GameState.StartScreenSizer:
				case GameState.TitleMenu:
				case GameState.PauseMenu:
				case GameState.GameOverMenu:
				case GameState.GameCompleteMenu:
				case GameState.DemoTimeoutMenu:
				case GameState.Intro:
				case GameState.MediaPlayerError:
				case GameState.SoundError:
				// Menu states own _titleMenu; it is disposed on every exit, even into another menu
				// state, and a new one is built below.
				if (this._titleMenu != null) {
					this._titleMenu.Dispose();
				}
				this._titleMenu = null;
				break;

				case GameState.LoadingSession:
				// Update only leaves LoadingSession after Join(0) has succeeded, so this join
				// returns at once there; every load field is reset for the next load.
				this._loadingSessionThread.Join(60000);
				this._loadingSessionThread = null;
				this._loadingSessionFail = false;
				this._loadingSaveGameSlot = -1;
				this._loadingSaveGameData = new SaveGameData();
				this._loadingAutosave = false;
				this._loadingLatestSave = false;
				// The loaded session survives only into Intro or RunningSession; any other target,
				// such as TitleMenu after a failure, unloads it.
				switch (state) {
					case GameState.RunningSession:
					case GameState.Intro:
					break;
					default:
					this._session.Unload();
					this._session = null;
					break;
				}
				break;

				case GameState.RunningSession:
				this._session.OnStopRunning();
				break;
			}

			bool wasInSession = this.IsStateInSession(this._state);
			bool isInSession = this.IsStateInSession(state);
			if (wasInSession && !isInSession) {
				this._session.Finish();
				this._session.Unload();
				this._session = null;
			}

			this._state = state;
			if (isInSession && !wasInSession) {
				this._session.Start();
			}

			switch (this._state) {
				case GameState.Loading:
				// No loading thread is made, in a window either: MonoGame runs each graphics call
				// of another thread on the main thread, one per frame, so a loading thread takes
				// minutes. The init steps run one per Update on the main thread, and
				// _loadingThread stays null. Update, DrawCursor and DeviceResetting all branch on
				// that null.
				break;

				case GameState.StartScreen:
				this._titleMenu = new StartScreen();
				break;

				case GameState.StartScreenSizer:
				this._titleMenu = new ScreenSizer(true);
				break;

				case GameState.TitleMenu:
				this._titleMenu = new TitleMenu(false);
				break;

				// Clears any finish request so the resumed session does not leave again at once.
				case GameState.RunningSession:
				this._session.OnStartRunning();
				this._session.WantFinish = Session.WantFinishState.None;
				break;

				case GameState.PauseMenu:
				this._titleMenu = new TitleMenu(true);
				break;

				case GameState.GameOverMenu:
				this._titleMenu = new GameOverMenu();
				break;

				case GameState.GameCompleteMenu:
				this._titleMenu = new GameCompleteMenu();
				break;

				case GameState.DemoTimeoutMenu:
				this._titleMenu = new DemoTimeoutMenu();
				break;

				case GameState.MediaPlayerError:
				this._titleMenu = new MediaPlayerErrorMenu();
				break;

				case GameState.SoundError:
				this._titleMenu = new SoundErrorMenu();
				break;

				case GameState.Intro:
				this._titleMenu = new Intro();
				break;
			}

			// Fills the newly created menu before its first Update or Draw.
			if (this._titleMenu != null) {
				this._titleMenu.Populate();
			}

			bool wantMenuMusic = this.WantMenuMusic();
			bool wantInGameMusic = this.WantInGameMusic();

			// Music stops only where a wish ended and starts only where one began, so moving
			// between states with the same wish keeps the song playing, e.g. RunningSession to
			// PauseMenu.
			if (wasWantMenuMusic && !wantMenuMusic) {
				this.StopMusic();
			}
			if (wasWantInGameMusic && !wantInGameMusic) {
				this.StopMusic();
			}

			if (!wasWantMenuMusic) {
				if (wantMenuMusic) {
					this.StartMenuMusic();
				}
			}

			if (!wasWantInGameMusic) {
				if (wantInGameMusic) {
					this.StartGameMusic();
				}
			}
		}

		/// <summary>
		/// Skips the whole tick until Draw has run since the last one, so a late frame never gets
		/// several updates in a row; it then runs Steam callbacks and either the crash-screen input
		/// or the current state's update.
		/// </summary>
		protected override void Update(GameTime gameTime)
		{
			this.GameTime = gameTime;

			if (this._frame >= this._renderFrame) {
				return;
			}

			if (SteamInitialized) {
				SteamAPI.RunCallbacks();
			}

			if (this.ExceptionToHandle != null) {
				this._input.Update();
				this.ExceptionHandlerHandleInput(this._input);
				// Frame count and time still advance while the crash screen is up.
				this._frame++;
				this._time += gameTime.ElapsedGameTime;
				base.Update(gameTime);
				return;
			}
			// Any exception from input or a state update is caught and shown on the crash screen
			// from the next frame on.
			try {
				this._input.Update();
				this.HandleInput(this._input);

				this._frame++;
				this._time += gameTime.ElapsedGameTime;

				switch (this._state) {
					case GameState.Loading:
					bool finished = false;

					if (this._loadingThread == null) {
						// kind of a crude way to scroll preload one thing after another
						if (this.LoadProgress < this.InitSteps.Length) {
							// if we're all the way faded in, allow progress; otherwise, fade in first
							if (this.LoadingScreenTransition >= 1.0f) {
								// loading progress
								// only do it when the window is active, so that we can alt-tab during loading without messing up any loading files that might have been open
								if (this.IsActive) {
									this.InitSteps[this.LoadProgress].InitFunc(this.GraphicsDevice, this.Content);
									this.LoadProgress++;
								}
							} else {
								// Fading in by FrameTime/FadeTime per tick takes
								// FadeTime/FrameTime ticks, e.g. 15 ticks for a 0.5 s fade at 30
								// fps.
								this.LoadingScreenTransition = MathHelper.Min(this.LoadingScreenTransition + FrameTime / BaseMenu.FadeTime, 1.0f);
							}
						} else {
							// when done, fade out and end loading
							this.LoadingScreenTransition = MathHelper.Max(this.LoadingScreenTransition - FrameTime / BaseMenu.FadeTime, 0.0f);
							if (this.LoadingScreenTransition == 0) {
								finished = true;
							}
						}
					} else if (this._loadingThread.Join(0)) {
						this.LoadingScreenTransition = MathHelper.Max(this.LoadingScreenTransition - FrameTime / BaseMenu.FadeTime, 0.0f);
						if (this.LoadingScreenTransition == 0) {
							finished = true;
						}
					} else {
						this.LoadingScreenTransition = MathHelper.Min(this.LoadingScreenTransition + FrameTime / BaseMenu.FadeTime, 1.0f);
					}
					// Reached only when the fade-out hits exactly 0; the SetState call also
					// releases the pack files.
					if (finished) {
						this.SetState(GameState.TitleMenu);
					}
					break;

					case GameState.StartScreen:
					this._titleMenu.Update();
					if (this._titleMenu.IsFinished()) {
						this.SetState(GameState.TitleMenu);
					}
					break;

					case GameState.StartScreenSizer:
					this._titleMenu.Update();
					if (this._titleMenu.IsFinished()) {
						this.SetState(GameState.TitleMenu);
					}
					break;

					case GameState.TitleMenu:
					case GameState.PauseMenu:
					// Error menus replace the title menu until their Shown flag is set, and a
					// sound error takes priority over a media player error. After the switch, the
					// new error menu's Update runs in this same tick.
					if (this._state == GameState.TitleMenu && this.SoundError && !this.SoundErrorMessageShown) {
						this.SetState(GameState.SoundError);
					} else if (this._state == GameState.TitleMenu && this.MediaPlayerError && !this.MediaPlayerErrorMessageShown) {
						this.SetState(GameState.MediaPlayerError);
					}

					this._titleMenu.Update();
					if (this._titleMenu.IsFinished()) {
						// Only TitleMenu carries choices, and the first true one wins in this
						// order: new game, latest save, load slot, quit.
						TitleMenu titleMenu = this._titleMenu as TitleMenu;
						if (titleMenu != null && titleMenu.WantNewGame) {
							this.NewGame();

							// Set on Session.Instance right after NewGame has created the session.
							Session.Instance.WantCheats = titleMenu.WantCheats;
						} else if (titleMenu != null && titleMenu.WantLatestSave) {
							this.LoadLatestSaveGame();

							Session.Instance.WantCheats = titleMenu.WantCheats;
						} else if (titleMenu != null && titleMenu.WantLoadSlot != -1) {
							// autosaves 0 through 1 are games 0-1
							// savegames start at game 2
							bool autosave = titleMenu.WantLoadSlot < 2;
							// Menu slot 1 loads autosave 1, and menu slot 3 loads savegame 1.
							this.LoadGame(autosave ? titleMenu.WantLoadSlot : titleMenu.WantLoadSlot - 2, autosave, titleMenu.WantLoadSlotData);
						} else if (titleMenu != null && titleMenu.WantQuit) {
							this.QuitGame();
						} else {
							// A menu closed with no choice resumes from pause, or exits the game
							// from the title menu.
							if (this._state == GameState.PauseMenu) {
								this.Resume();

								Session.Instance.WantCheats = titleMenu.WantCheats;
							} else {
								this.Exit();
							}
						}
					}
					break;

					case GameState.GameOverMenu:
					this._titleMenu.Update();
					if (this._titleMenu.IsFinished()) {
						GameOverMenu gameOverMenu = this._titleMenu as GameOverMenu;
						if (gameOverMenu.LoadLatestSave) {
							this.LoadLatestSaveGame();
						} else {
							this.QuitGame();
						}
					}
					break;

					case GameState.GameCompleteMenu:
					case GameState.DemoTimeoutMenu:
					this._titleMenu.Update();
					if (this._titleMenu.IsFinished()) {
						this.QuitGame();
					}
					break;

					case GameState.MediaPlayerError:
					case GameState.SoundError:
					this._titleMenu.Update();
					if (this._titleMenu.IsFinished()) {
						this.SetState(GameState.TitleMenu);
					}
					break;

					case GameState.Intro:
					this._titleMenu.Update();
					if (this._titleMenu.IsFinished()) {
						this.SetState(GameState.RunningSession);
					}
					break;

					case GameState.LoadingSession:
					// Join(0) polls without blocking: the screen fades in while loading runs and
					// fades out afterwards, and the next state is chosen only once the fade-out is
					// complete.
					if (this._loadingSessionThread.Join(0)) {
						this.LoadingScreenTransition = Math.Max(this.LoadingScreenTransition - FrameTime / BaseMenu.FadeTime, 0.0f);
						if (this.LoadingScreenTransition == 0) {
							// Failure returns to the title menu, and a new non-editor game with no
							// save slot plays the intro. Saves and editor sessions run directly,
							// including a latest-save search that found a slot.
							if (this._loadingSessionFail) {
								this.SetState(GameState.TitleMenu);
							} else if (this._loadingSaveGameSlot == -1 && !this._session.Editor) {
								this.SetState(GameState.Intro);
							} else {
								this.SetState(GameState.RunningSession);
							}
						}
					} else {
						this.LoadingScreenTransition = MathHelper.Min(this.LoadingScreenTransition + FrameTime / BaseMenu.FadeTime, 1.0f);
					}
					break;

					case GameState.RunningSession:
					this._session.Update(gameTime.ElapsedGameTime);
					// A finish request from the session waits until its own Transition reaches 0
					// before the state changes.
					if (this._session.WantFinish != Session.WantFinishState.None && this._session.Transition == 0) {
						switch (this._session.WantFinish) {
							case Session.WantFinishState.PauseMenu:
							this.SetState(GameState.PauseMenu);
							break;

							case Session.WantFinishState.GameOverMenu:
							this.SetState(GameState.GameOverMenu);
							break;

							case Session.WantFinishState.GameCompleteMenu:
							this.SetState(GameState.GameCompleteMenu);
							break;

							case Session.WantFinishState.DemoTimeoutMenu:
							this.SetState(GameState.DemoTimeoutMenu);
							break;

							case Session.WantFinishState.LoadLatestSave:
							this.LoadLatestSaveGame();
							break;
						}
					}
					break;
				}

				// Awardments are left alone during preload, when their init step may not have run
				// yet.
				if (this._state != GameState.Loading) {
					Awardments.Instance.Update();
				}
			} catch (Exception e) {
				this.SetExceptionToHandle(e);
			}
			base.Update(gameTime);
		}

		/// <summary>
		/// Routes input to the menu or the session only while the window is active and either the
		/// cursor is inside it or a pad is in use; StartScreen and the loading states get no input
		/// here.
		/// </summary>
		private void HandleInput(Input input)
		{
			if (!this._active) {
				return;
			}
			if (!input.CursorInWindow && !input.IsUsingPad) {
				return;
			}
			switch (this._state) {
				case GameState.StartScreenSizer:
				case GameState.TitleMenu:
				case GameState.PauseMenu:
				case GameState.GameOverMenu:
				case GameState.GameCompleteMenu:
				case GameState.DemoTimeoutMenu:
				case GameState.Intro:
				case GameState.MediaPlayerError:
				case GameState.SoundError:
				this._titleMenu.HandleInput(input);
				break;

				case GameState.RunningSession:
				this._session.HandleInput(input);
				break;
			}
		}

		protected override bool BeginDraw()
		{
			return base.BeginDraw();
		}

		protected override void EndDraw()
		{
			base.EndDraw();
		}

		/// <summary>
		/// Handles deferred device resets first and counts the draw for Update's pacing. It then
		/// draws the crash screen or the current state, with awardment popups over anything except
		/// preload and the running session. The cursor is drawn outside the try, so it still
		/// appears in a frame whose drawing threw.
		/// </summary>
		protected override void Draw(GameTime gameTime)
		{
			this.CheckDeviceReset();
			this._renderFrame++;
			if (this.ExceptionToHandle != null) {
				this.DrawExceptionHandler();
				base.Draw(gameTime);
				return;
			}
			try {
				switch (this._state) {
					case GameState.Loading:
					// Preload bar: completed init steps out of LoadTotal.
					this.DrawLoadingScreen(this.LoadProgress, LoadTotal, new SaveGameData());
					break;

					case GameState.LoadingSession:
					SaveGameData data;
					int progress, total;
					GetReaderProgress(out progress, out total, out data);
					DrawLoadingScreen(progress, total, data);
					break;

					case GameState.StartScreen:
					case GameState.StartScreenSizer:
					case GameState.TitleMenu:
					case GameState.PauseMenu:
					case GameState.GameOverMenu:
					case GameState.GameCompleteMenu:
					case GameState.DemoTimeoutMenu:
					case GameState.Intro:
					case GameState.MediaPlayerError:
					case GameState.SoundError:
					this._titleMenu.Draw(this.GraphicsDevice);
					break;

					case GameState.RunningSession:
					this._session.Draw(this.GraphicsDevice);
					break;
				}

				if (this._state != GameState.Loading) {
					if (this._state != GameState.RunningSession) {
						Awardments.Instance.Draw(this.SpriteBatch);
					}
				}
			} catch (Exception e) {
				this.SetExceptionToHandle(e);
			}

			if (this.WantDrawCursor()) {
				this.DrawCursor();
			}

			base.Draw(gameTime);
		}

		public bool HoveringOverLink = false;

		/// <summary>
		/// Draws a 64-unit cursor centred on the mouse (96 px at a converter of 1.5) and then
		/// resets HoveringOverLink, so code wanting the link cursor must set it again every frame.
		/// </summary>
		private void DrawCursor()
		{
			int cursorSize = ConvertOldScreenInt(64);
			int half = cursorSize / 2;
			int x = ZombieApocalypse.Input.Instance.CurrentMouseState.X;
			int y = ZombieApocalypse.Input.Instance.CurrentMouseState.Y;

			SpriteBatch.Begin();
			SpriteBatch.Draw(this.HoveringOverLink ? Cursor.CursorLink : Cursor.CursorDefault, new Rectangle(x - half, y - half, cursorSize, cursorSize), Color.White);
			SpriteBatch.End();

			HoveringOverLink = false;
		}

		/// <summary>
		/// Decides whether to draw the game cursor. It is hidden when a pad is in use or the cursor
		/// is outside the window, during preload without a thread, over the map page of a fully
		/// open info screen, in fly camera with no notification showing, and while the mouse is
		/// forced to the centre. An open cheat menu shows it, provided the first two checks pass.
		/// </summary>
		private bool WantDrawCursor()
		{
			Input input = ZombieApocalypse.Input.Instance;
			if (input.IsUsingPad) {
				return false;
			}
			if (!input.CursorInWindow) {
				return false;
			}

			switch (this._state) {
				case GameState.Loading:
				if (this._loadingThread == null) {
					return false;
				}
				break;

				case GameState.RunningSession:
				if (Session.Instance.CheatMenu != null) {
					return true;
				}

				if (Hud.Instance.InfoScreen.ActiveAndFullyTransitionedIn) {
					MapPage mapPage = Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage() as MapPage;
					if (mapPage != null) {
						if (mapPage.GetViewport().Bounds.Contains(input.CursorPos)) {
							return false;
						}
					}
				} else {
					if (Session.Instance.GameCamera.FlyCam && !ZombieApocalypse.Session.Instance.Hud.NotificationManager.IsDisplayingNotification()) {
						return false;
					}
				}
				break;
			}

			if (input.MouseForceCentre) {
				return false;
			}
			return true;
		}

		public static bool GetDebugShowFPS()
		{
			return ShowFPS;
		}
		public static bool ShowFPS = false;

		public static void SetDebugShowFPS(bool on)
		{
			ShowFPS = on;
		}

		/// <summary>
		/// Translation key hashes, computed once.
		/// </summary>
		public static int MENU_Loading = StringUtil.JenkinsHash("MENU_Loading");
		public static int MENU_Saving = StringUtil.JenkinsHash("MENU_Saving");

		/// <summary>
		/// Draws the loading text centred at 75% of the height, a half-width bar of progress/total
		/// when total is non-zero, and the save's in-game day when known, then copies the result to
		/// the screen faded by LoadingScreenTransition.
		/// </summary>
		private void DrawLoadingScreen(int progress, int total, SaveGameData data)
		{
			GraphicsDevice.SetRenderTarget(this.EntireSceneRenderTarget);
			GraphicsDevice.Clear(Color.Black);

			int screenWidth = EntireSceneRenderTarget.Width;
			int screenHeight = EntireSceneRenderTarget.Height;
			Vector2 position = new Vector2(screenWidth * 0.5f, screenHeight * 0.75f);

			SpriteBatch.Begin();

			string loading = Translate(MENU_Loading);
			Vector2 stringSize = MiramonteOutlinedDouble.MeasureString(loading) * MiramonteOutlinedDoubleDefaultScale;
			SpriteBatch.DrawString(MiramonteOutlinedDouble, loading, position + new Vector2(-stringSize.X * 0.5f, 0), Color.White, 0.0f, Vector2.Zero, MiramonteOutlinedDoubleDefaultScale, SpriteEffects.None, 0.0f);

			position.Y += stringSize.Y + 6;
			// A zero total skips the bar rather than divide by it.
			if (total != 0) {
				int barWidth = screenWidth / 2;
				Vector2 barPosition = new Vector2(position.X - barWidth / 2, position.Y);
				Hud.DrawHealthBarWithBackground(SpriteBatch, ref barPosition, 0, (float)progress / total, barWidth, Color.White, Color.White, true);
				position.Y += 16;
			}

			if (data.GameTimeTicks != 0) {
				// Day numbers start at 1: 2.5 day lengths of game time show day 3.
				int day = (int)((data.GameTimeTicks / Sun.DayLength.Ticks) + 1);
				// Reuses the one StringBuilder every frame instead of building a new string.
				_sb.Length = 0;
				_sb.Append(Translate(SaveGameMenu.HUD_SaveData_Day));
				_sb.AppendWithoutGarbage(day);
				Vector2 stringSize2 = MiramonteOutlinedDouble.MeasureString(_sb) * MiramonteOutlinedDoubleDefaultScale;
				SpriteBatch.DrawString(MiramonteOutlinedDouble, _sb, position + new Vector2(-stringSize2.X * 0.5f, 0), Color.White, 0.0f, Vector2.Zero, MiramonteOutlinedDoubleDefaultScale, SpriteEffects.None, 0.0f);
			}
			SpriteBatch.End();

			this.DrawToBackBuffer(this.LoadingScreenTransition);
		}

		/// <summary>
		/// The shake is a damped spring in Verlet form: each update adds the last step times
		/// ScreenShakeDamping and pulls back by the current value times ScreenShakeAccel.
		/// </summary>
		private static float ScreenShakeAccel = 0.4f;
		private static float ScreenShakeDamping = 0.6f;

		private float ScreenShakeAngle;
		private float ScreenShakeOldAngle;
		private Vector2 ScreenShakePos;
		private Vector2 ScreenShakeOldPos;

		private static Vector2 TextShadowOffset = new Vector2(-1, 1);

		/// <summary>
		/// Trace from rest after ScreenShake(0.1, ...): the old angle is -0.1, so the angle goes
		/// 0.06, 0.072, 0.0504, 0.0173, ... and decays toward 0. Both values snap to exactly 0 once
		/// each is within 0.0001 (for positions, a squared length within 1e-8).
		/// </summary>
		public void UpdateScreenShake()
		{
			float tempAngle = this.ScreenShakeAngle;
			this.ScreenShakeAngle += (this.ScreenShakeAngle - this.ScreenShakeOldAngle) * ScreenShakeDamping - this.ScreenShakeAngle * ScreenShakeAccel;
			this.ScreenShakeOldAngle = tempAngle;

			if ((Math.Abs(this.ScreenShakeOldAngle) <= 0.0001f) && (Math.Abs(this.ScreenShakeAngle) <= 0.0001f)) {
				this.ScreenShakeOldAngle = 0;
				this.ScreenShakeAngle = 0;
			}

			Vector2 tempPos = this.ScreenShakePos;
			this.ScreenShakePos += (this.ScreenShakePos - this.ScreenShakeOldPos) * ScreenShakeDamping - this.ScreenShakePos * ScreenShakeAccel;
			this.ScreenShakeOldPos = tempPos;

			if ((this.ScreenShakeOldPos.LengthSquared() <= 0.00000001f) && (this.ScreenShakePos.LengthSquared() <= 0.00000001f)) {
				this.ScreenShakeOldPos = Vector2.Zero;
				this.ScreenShakePos = Vector2.Zero;
			}
		}

		/// <summary>
		/// Moves the old values rather than the current ones, which gives the spring a starting
		/// velocity of angle and dir on the next update.
		/// </summary>
		public void ScreenShake(float angle, Vector2 dir)
		{
			this.ScreenShakeOldAngle -= angle;
			this.ScreenShakeOldPos -= dir;
		}

		/// <summary>
		/// Copies the scene target to the back buffer as one quad through the fade effect, rotated
		/// and shifted by the screen shake, then steps the shake once per copy. Corners are scaled
		/// to clip space by 2*ScreenSize/viewport: a 1920x1080 scene in a 1920x1200 viewport spans
		/// x from -1 to 1 and y from -0.9 to 0.9, leaving bars at top and bottom.
		/// </summary>
		public void DrawToBackBuffer(float fade)
		{
			GraphicsDevice.SetRenderTarget(null);
			GraphicsDevice.Clear(Color.Black);
			GraphicsDevice.DepthStencilState = DepthStencilState.None;
			GraphicsDevice.BlendState = BlendState.Opaque;

			this.FinalCopyEffect.Tex.SetValue(this.EntireSceneRenderTarget);
			this.FinalCopyEffect.Fade.SetValue(fade);
			this.FinalCopyEffect.BilinearCopyWithFade.Apply();

			float width = this.EntireSceneRenderTarget.Width;
			float height = this.EntireSceneRenderTarget.Height;

			//adding shake to here
			Matrix shake = Matrix.CreateRotationZ(this.ScreenShakeAngle) * Matrix.CreateTranslation(this.ScreenShakePos.ToXY0());

			Vector2 originBL = Vector2.Transform(new Vector2(width * 0.5f, height * 0.5f), shake);
			Vector2 originBR = Vector2.Transform(new Vector2(width * 0.5f, -height * 0.5f), shake);
			Vector2 originTR = Vector2.Transform(new Vector2(-width * 0.5f, -height * 0.5f), shake);
			Vector2 originTL = Vector2.Transform(new Vector2(-width * 0.5f, height * 0.5f), shake);

			Vector2 out_scale = new Vector2(2 * this.ScreenSize / GraphicsDevice.Viewport.Width, 2 * this.ScreenSize / GraphicsDevice.Viewport.Height);
			GraphicsUtil.DrawQuad(this.GraphicsDevice, originBL * out_scale, originBR * out_scale, originTR * out_scale, originTL * out_scale);

			this.UpdateScreenShake();
		}

		public void PrintFreeGraphicsMemory()
		{
			List<Texture2D> textures = new List<Texture2D>();
			int size = 1024;
			int total = 0;
			while (true) {
				try {
					Texture2D skyboxTexture = new Texture2D(GraphicsDevice, size, size, false, SurfaceFormat.Alpha8);
					textures.Add(skyboxTexture);
					total += size * size;
				} catch (OutOfMemoryException) {
					if (size <= 256) {
						break;
					}
					size = size >> 1;
				}
			}
			foreach (Texture2D texture in textures) {
				texture.Dispose();
			}
		}

		/// <summary>
		/// Crash screen: fixed text plus the exception message and stack trace, wrapped to the
		/// scene width less two borders, drawn with the cursor into the scene target and copied
		/// unfaded. largeScale is two thirds of smallScale, so the message and trace draw smaller
		/// than the instructions.
		/// </summary>
		private void DrawExceptionHandler()
		{
			GraphicsDevice.SetRenderTarget(this.EntireSceneRenderTarget);
			GraphicsDevice.Clear(Color.CornflowerBlue);

			const float border = 32.0f;
			const float yspacing = 16.0f;

			float oldYSpacing = yspacing * OldCoordinateConverter;
			float x = EntireSceneRenderTarget.Width - (int)(border * OldCoordinateConverter * 2);
			Vector2 position = new Vector2(border, border) * OldCoordinateConverter;

			float smallScale = MiramonteOutlinedDoubleDefaultScale;
			float largeScale = MiramonteOutlinedDoubleDefaultScale * 0.666f;

			this.SpriteBatch.Begin();
			position.Y += GameStringUtil.DrawString(this.SpriteBatch, this.MiramonteOutlinedDouble, "The game encountered an unexpected error and had to shut down.  Sorry about that.", x, position, Color.White, GameStringUtil.Justify.Left, 1.0f, smallScale).Y + oldYSpacing;
			position.Y += GameStringUtil.DrawString(this.SpriteBatch, this.MiramonteOutlinedDouble, "You can help out by pressing [Menu_MainAction] to email this error message to bugreports@studio.example.", x, position, Color.White, GameStringUtil.Justify.Left, 1.0f, smallScale).Y + oldYSpacing;
			position.Y += GameStringUtil.DrawString(this.SpriteBatch, this.MiramonteOutlinedDouble, "Press [Menu_Back] to return to the main menu.", x, position, Color.White, GameStringUtil.Justify.Left, 1.0f, smallScale).Y + oldYSpacing;
			position.Y += GameStringUtil.DrawString(this.SpriteBatch, this.MiramonteOutlinedDouble, this.ExceptionToHandle.Message, x, position, Color.White, GameStringUtil.Justify.Left, 1.0f, largeScale).Y + oldYSpacing;
			position.Y += GameStringUtil.DrawString(this.SpriteBatch, this.MiramonteOutlinedDouble, this.ExceptionToHandle.StackTrace, x, position, Color.White, GameStringUtil.Justify.Left, 1.0f, largeScale, 30).Y + oldYSpacing;
			this.SpriteBatch.End();

			DrawCursor();
			this.DrawToBackBuffer(1.0f);
		}

		private const int ReleaseVersion = 38;

		/// <summary>
		/// The main action opens the default mail handler with the exception text as a prefilled
		/// crash report. Either key then returns to the title menu, except that an out-of-memory
		/// exception exits the game.
		/// </summary>
		private void ExceptionHandlerHandleInput(Input input)
		{
			if (!this._active) {
				return;
			}
			if (!input.CursorInWindow && !input.IsUsingPad) {
				return;
			}

			if (input.IsJustPressed(InputFunction.Menu_MainAction)) {
				string saveMessage = this.ExceptionToHandle.ToString();
				// An ampersand would end the body parameter and raw newlines cannot appear in the
				// URI, so ampersands are dropped and newlines are encoded as %0A.
				saveMessage = saveMessage.Replace("&", "");
				saveMessage = saveMessage.Replace("\n", "%0A");
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mailto:bugreports@studio.example?subject=Crash%20Report&body=v" + ReleaseVersion + " " + saveMessage) { UseShellExecute = true });

				// Looks like the mail client can't deal with an out of memory error, so exiting the game instead
				if (this.ExceptionToHandle as System.OutOfMemoryException != null) {
					this.Exit();
				} else {
					// Clearing the exception re-enables normal Update and Draw; SetState then
					// leaves whatever state was active when the exception was raised.
					this.ExceptionToHandle = null;
					this.SetState(GameState.TitleMenu);
				}
			} else if (input.IsJustPressed(InputFunction.Menu_Back)) {
				if (this.ExceptionToHandle as System.OutOfMemoryException != null) {
					this.Exit();
				} else {
					this.ExceptionToHandle = null;
					this.SetState(GameState.TitleMenu);
				}
			}
		}

		/// <summary>
		/// Keeps a device that is still connected. Otherwise it shows the selector for the current
		/// pad, or player one before Input exists, and blocks until it closes; returns false when
		/// no device was chosen.
		/// </summary>
		public bool SelectStorageDevice()
		{
			if (this.Device != null && this.Device.IsConnected) {
				return true;
			}

			var result = StorageDevice.BeginShowSelector((ZombieApocalypse.Input.Instance != null) ? ZombieApocalypse.Input.Instance.PadIndex : PlayerIndex.One, null, null);

			result.AsyncWaitHandle.WaitOne();

			this.Device = StorageDevice.EndShowSelector(result);
			result.AsyncWaitHandle.Close();

			return this.Device != null;
		}
		public StorageDevice Device;
		public bool HasAnySaveGames = false;
		public ContentManager AnimationsContent;

		public ContentManager EffectsContent;
		public ContentManager SoundsContent;
		public ContentManager StoryContent;

		public ContentManager MusicContent;

		/// <summary>
		/// Hashes the key with JenkinsHash and looks it up the same way as Translate(int).
		/// </summary>
		public static string Translate(string key)
		{
			string s;
			if (GameImpl.Instance.ForeignTranslation != null && GameImpl.Instance.ForeignTranslation.Keys.TryGetValue(StringUtil.JenkinsHash(key), out s)) {
				return s;
			} else {
				return GameImpl.Instance.EnglishTranslation.Keys[StringUtil.JenkinsHash(key)];
			}
		}

		/// <summary>
		/// Foreign text wins when the foreign table has the hash; otherwise the English table is
		/// indexed directly, with no check that the hash is present.
		/// </summary>
		public static string Translate(int hash)
		{
			string s;
			if (GameImpl.Instance.ForeignTranslation != null && GameImpl.Instance.ForeignTranslation.Keys.TryGetValue(hash, out s)) {
				return s;
			} else {
				return GameImpl.Instance.EnglishTranslation.Keys[hash];
			}
		}
	}
}
