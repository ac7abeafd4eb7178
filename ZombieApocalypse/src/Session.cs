using System;
using System.Collections.Generic;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// The running game: the world (terrain and every game object), the managers that run it, the
	/// camera and the HUD. GameImpl makes one per new game, loaded game or editor run, loads it on
	/// a thread (Load or LoadBlank), Starts it when play begins, calls Update, Draw and
	/// HandleInput while it runs, and Finishes and Unloads it when play ends. WantFinish asks
	/// GameImpl to leave the running state once the fade out (Transition) has reached 0.
	/// This file holds the life cycle, saving and loading, and the per-frame update; drawing is
	/// in Session.ContentAndDraw.cs and input and the small helpers in Session.InputAndCheats.cs.
	/// </summary>
	public partial class Session
	{
		/// <summary>
		/// What GameImpl should do once the session has faded out.
		/// </summary>
		public enum WantFinishState
		{
			None,
			PauseMenu,
			GameOverMenu,
			GameCompleteMenu,
			DemoTimeoutMenu,
			LoadLatestSave,
		}

		/// <summary>
		/// Frames the fade in and fade out take: BaseMenu.FadeTime at the current frame rate.
		/// </summary>
		public static int TransitionFrames
		{
			get { return Math.Max(1, (int)(BaseMenu.FadeTime * GameImpl.FramesPerSecondf)); }
		}

		public static Session Instance;

		#region State

		public bool Editor;
		public SessionState State = SessionState.None;
		public WantFinishState WantFinish = WantFinishState.None;

		/// <summary>
		/// Fade level in frames: 0 is black, TransitionFrames is fully shown. It rises after
		/// OnStartRunning and falls to 0 while WantFinish is set.
		/// </summary>
		public int Transition;

		/// <summary>
		/// Game time, scaled by the play speed.
		/// </summary>
		public TimeSpan Time;

		/// <summary>
		/// Updates of the world so far (paused frames don't count). Saved, so a map that was
		/// never played has Frame 0.
		/// </summary>
		public int Frame;

		/// <summary>
		/// Frames drawn so far; renderers stamp their caches with it.
		/// </summary>
		public int RenderFrame;

		/// <summary>
		/// Counts every update, paused or not.
		/// </summary>
		public int PlaySpeedIndependantUpdateFrame;

		public PlaySpeed PlaySpeed = PlaySpeed.Normal;

		public bool WantCheats;
		public bool Cheated;
		public bool GatherEnabled;
		public bool FollowerCommandsEnabled;

		public SortBy InventorySortBy = SortBy.Time;
		public SortOrder InventorySortOrder = SortOrder.Ascending;

		/// <summary>
		/// Wind for the grass, in tiles per second over the ground.
		/// </summary>
		public Vector2 Wind;

		public Character ControlledCharacter;

		#endregion

		#region World and managers

		private GameObjectManager _gameObjectManager;
		public CommunityManager CommunityManager;
		public CharacterManager CharacterManager;
		public BuildingManager BuildingManager;
		public MaizeManager MaizeManager;
		public StoryManager StoryManager;
		public SoundManager SoundManager;
		public SpecialEffectManager SpecialEffectManager;
		public ParticlePhysicsManager ParticlePhysicsManager;
		public AISoundManager AISoundManager;
		public Sun Sun;
		public GameCamera GameCamera;
		public Hud Hud;
		public CheatMenu CheatMenu;

		private Terrain _terrain;

		/// <summary>
		/// Objects read by the last Load, in saved order, until OnLoaded initialises them.
		/// </summary>
		private List<GameObject> _loadedObjects = new List<GameObject>();

		/// <summary>
		/// Frames left during which sprinting stays allowed after EnableSprint.
		/// </summary>
		private int _sprintFrames;

		/// <summary>
		/// Sprinting stays allowed for this long after the last EnableSprint.
		/// </summary>
		private const float SprintAllowedSecs = 1.0f;

		#endregion

		/// <summary>
		/// Becomes the current session. The managers, camera and HUD exist from here on, so the
		/// load that follows can register objects with them (the terrain builds the HUD's minimap
		/// in its Init).
		/// </summary>
		public Session(bool editor)
		{
			Session.Instance = this;
			this.Editor = editor;

			this._gameObjectManager = new GameObjectManager();
			this.StoryManager = new StoryManager();
			this.CommunityManager = new CommunityManager();
			this.CharacterManager = new CharacterManager();
			this.BuildingManager = new BuildingManager();
			this.MaizeManager = new MaizeManager();
			this.SpecialEffectManager = new SpecialEffectManager();
			this.ParticlePhysicsManager = new ParticlePhysicsManager();
			this.AISoundManager = new AISoundManager();
			this.SoundManager = new SoundManager();
			this.Sun = new Sun();
			this.GameCamera = new GameCamera();
			this.Hud = new Hud();
		}

		#region Loading and saving

		/// <summary>
		/// Reads a world: Terrain.map for a new game or the editor (newGame true), or a save game.
		/// A new game then gets its characters' starting goals and the story's start events.
		/// Runs on the loading thread.
		/// </summary>
		public void Load(CustomBinaryReader reader, bool newGame)
		{
			this.Reflect(reader);
			this.OnLoaded(newGame);

			// The minimap is made by the terrain's Init, so its camera is read last, after
			// OnLoaded (Reflect writes it last).
			this.Hud.Minimap.Reflect(reader);
		}

		/// <summary>
		/// An empty world for the editor: flat terrain of the default size and a player community.
		/// </summary>
		public void LoadBlank()
		{
			this._terrain = Terrain.Spawn(Terrain.DefaultSize);
			this.CommunityManager.PlayerCommunity = this.CommunityManager.CreateCommunity(CommunityType.Player);
			this.UpdateGatherEnabled();
			this.State = SessionState.Loaded;
		}

		/// <summary>
		/// The save format, in this order: version, session values, the terrain, every other game
		/// object (see GameObjectManager.Reflect), then the managers that refer to them, and last
		/// the minimap's camera (which Load reads once the terrain has made the minimap). The
		/// frame count comes before the terrain because the terrain decides from it whether fog
		/// of war is stored.
		/// </summary>
		public void Reflect(Reflector reflector)
		{
			// A save starts with its data version; fields added later are read only from saves
			// that are new enough (Reflector.AddAfter).
			if (!reflector.IsDeserialising)
				reflector.Version = GameVersion.Current;
			reflector.Add(ref reflector.Version);

			reflector.Add(ref this.Time);
			reflector.Add(ref this.Frame);
			reflector.Add(ref this.Cheated);
			reflector.Add(ref this.FollowerCommandsEnabled);
			reflector.Add(ref this.PlaySpeed);
			reflector.Add(ref Sun.StartHourOfDay);

			if (reflector.IsDeserialising)
				this._terrain = new Terrain();
			this._terrain.Reflect(reflector);

			this._gameObjectManager.Reflect(reflector, this._loadedObjects);

			this.CommunityManager.Reflect(reflector);
			this.MaizeManager.Reflect(reflector);
			this.StoryManager.Reflect(reflector);
			reflector.Add<Character>(ref this.ControlledCharacter);
			this.Hud.HintManager.Reflect(reflector);

			if (reflector.IsSerialising)
				this.ReflectMinimap(reflector);
		}

		/// <summary>
		/// The minimap's camera positions. A world saved before it has a minimap stores the
		/// default positions.
		/// </summary>
		private void ReflectMinimap(Reflector reflector)
		{
			if (this.Hud.Minimap != null)
			{
				this.Hud.Minimap.Reflect(reflector);
			}
			else
			{
				Vector3 cameraPos = Vector3.Zero;
				Vector3 bigMapCameraPos = Vector3.Zero;
				reflector.Add(ref cameraPos);
				reflector.AddAfter(ref bigMapCameraPos, 215);
			}
		}

		/// <summary>
		/// Initialises what Reflect read: the terrain first, because the other objects put
		/// themselves on it, then every object in saved order.
		/// </summary>
		private void OnLoaded(bool newGame)
		{
			this._terrain.Init();

			foreach (GameObject obj in this._loadedObjects)
				obj.Init();
			this._loadedObjects.Clear();

			if (this.ControlledCharacter == null)
				this.ControlledCharacter = this.FindStartingCharacter();

			if (newGame && !this.Editor)
			{
				this.CharacterManager.OnNewGame();
				this.StoryManager.OnNewGame();
			}

			this.Sun.Update(this.Time);
			this.UpdateGatherEnabled();
			this.State = SessionState.Loaded;
		}

		/// <summary>
		/// The player community's leader if alive, else its first living member.
		/// </summary>
		private Character FindStartingCharacter()
		{
			Community player = this.CommunityManager.PlayerCommunity;
			if (player == null)
				return null;
			if (player.Leader != null && player.Leader.Alive)
				return player.Leader;
			foreach (Character member in player.Members)
			{
				if (member.Alive && !member.Zombie)
					return member;
			}
			return null;
		}

		/// <summary>
		/// Saves the session into memory on the main thread, renders the thumbnail, and hands both
		/// to GameImpl's autosave thread. Nothing is saved in the editor, while another autosave is
		/// still being written, or (unless forced) when the controlled character is dead.
		/// </summary>
		public void AutoSave(bool force)
		{
			GameImpl game = GameImpl.Instance;
			if (this.Editor || game.IsAutosaving())
				return;
			if (!force && (this.ControlledCharacter == null || !this.ControlledCharacter.Alive))
				return;

			CustomBinaryWriterToMemory writer = new CustomBinaryWriterToMemory(4 * 1024 * 1024);
			this.Reflect(writer);
			SaveGameMenu.DrawThumbnail();
			game.StartAutosave(writer);
		}

		#endregion

		#region Life cycle

		/// <summary>
		/// Play begins (GameImpl enters the intro or the running game): characters see the world
		/// and join their trigger zones.
		/// </summary>
		public void Start()
		{
			this.CharacterManager.OnStart();

			// The camera jumps to the controlled character, so the first frame already shows it.
			this.GameCamera.SetFlyCamMode(false, true);
			this.GameCamera.Update(TimeSpan.Zero);
			this.State = SessionState.Started;
		}

		/// <summary>
		/// Play ends: the cheat menu closes and every sound stops.
		/// </summary>
		public void Finish()
		{
			if (this.CheatMenu != null)
				this.ForceCloseCheatMenu();

			this.CharacterManager.Unload();
			this.SpecialEffectManager.Dispose();
			this.State = SessionState.Finished;
		}

		/// <summary>
		/// Releases the world. The session is no longer current afterwards.
		/// </summary>
		public void Unload()
		{
			this.SoundManager.Dispose();
			if (this._terrain != null)
			{
				this._terrain.Dispose();
				this._terrain = null;
			}
			this.StoryManager.Dispose();

			if (Session.TerrainRenderer != null)
				Session.TerrainRenderer.Reset();
			if (Session.ShadowMapTerrainRenderer != null)
				Session.ShadowMapTerrainRenderer.Reset();
			Terrain.InvalidateCachedTilesInRenderers();

			this.State = SessionState.Unloaded;
			if (Session.Instance == this)
				Session.Instance = null;
			if (GameObjectManager.Instance == this._gameObjectManager)
				GameObjectManager.Instance = null;
		}

		/// <summary>
		/// The running state is entered (after the intro, or back from the pause menu): the
		/// picture fades in again. Input clips the mouse again by itself while the game runs.
		/// </summary>
		public void OnStartRunning()
		{
			this.Transition = 0;
		}

		/// <summary>
		/// The running state is left for a menu: the cheat menu closes (putting the camera back
		/// the way it was) and the mouse is let go at once, so the menu can use it.
		/// </summary>
		public void OnStopRunning()
		{
			if (this.CheatMenu != null)
				this.ForceCloseCheatMenu();

			GameImpl.Instance.Input.SetCursorClip(false);
		}

		#endregion

		#region Update

		/// <summary>
		/// Game time runs this many frames per real frame: 0 paused, then 1, 2 or 4.
		/// </summary>
		public float GetFramesPerFrame()
		{
			switch (this.PlaySpeed)
			{
			case PlaySpeed.Paused:
				return 0;
			case PlaySpeed.FastForwardx2:
				return 2;
			case PlaySpeed.FastForwardx4:
				return 4;
			default:
				return 1;
			}
		}

		/// <summary>
		/// One frame of the running game. The world steps by dt times the play speed; the camera,
		/// the HUD and the fade run at real time.
		/// </summary>
		public void Update(TimeSpan dt)
		{
			this.PlaySpeedIndependantUpdateFrame++;
			this.UpdateTransition();

			float framesPerFrame = this.GetFramesPerFrame();
			bool paused = framesPerFrame == 0;
			TimeSpan worldDt = TimeSpan.FromTicks((long)(dt.Ticks * framesPerFrame));

			if (!paused)
			{
				this.Frame++;
				this.Time += worldDt;

				if (this._sprintFrames > 0)
					this._sprintFrames--;

				this.UpdateWind();
				this.Sun.Update(this.Time);

				this.StoryManager.Update(worldDt);
				this.CommunityManager.Update(worldDt);

				this.CharacterManager.Think();
				this.CharacterManager.Update();
				this.CharacterManager.ProcessMovers(4);

				this.ParticlePhysicsManager.Update();
				this.SpecialEffectManager.Update(worldDt);
				this.BuildingManager.Update(worldDt);
				this.MaizeManager.Update();
				this.AISoundManager.Update();
			}

			if (this.CheatMenu != null)
			{
				this.CheatMenu.Update();
				if (this.CheatMenu.Finished)
					this.CloseCheatMenu();
			}

			this.GameCamera.Update(dt);
			this.UpdateListener();

			this.Hud.Update(paused);

			// The controlled character may have died or been deleted during the update.
			if (this.ControlledCharacter != null && this.ControlledCharacter.Deleted)
				this.ControlledCharacter = this.FindStartingCharacter();
		}

		/// <summary>
		/// Fades in while running, and out while WantFinish is set.
		/// </summary>
		private void UpdateTransition()
		{
			if (this.WantFinish != WantFinishState.None)
				this.Transition = Math.Max(0, this.Transition - 1);
			else
				this.Transition = Math.Min(TransitionFrames, this.Transition + 1);
		}

		/// <summary>
		/// A slow breeze that turns about once a game day and gusts a little.
		/// </summary>
		private void UpdateWind()
		{
			float t = (float)this.Time.TotalSeconds;
			float angle = t / Sun.DayLengthSecs * MathHelper.TwoPi;
			float strength = 0.5f + 0.25f * (float)Math.Sin(t * 0.37f);
			this.Wind = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * strength;
		}

		/// <summary>
		/// Sounds are heard from the camera.
		/// </summary>
		private void UpdateListener()
		{
			Camera camera = this.GameCamera.Camera;
			this.SoundManager.SetListenerPosition(ListenerType.Main, camera.Pos, camera.Forward, camera.Up, Vector3.Zero);
		}

		#endregion
	}
}
