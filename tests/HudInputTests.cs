using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// In-game input as the session hands it to the HUD: the cursor picks its action for what it
	/// is on, and a press carries it out. The world is a small flat terrain with the session's
	/// real camera, cursor and info screen; characters are bare objects with the state the cursor
	/// and the goals read. Input frames are put in place the way Input.Update leaves them.
	/// </summary>
	[Collection("GameObjectManager")]
	public class HudInputTests : IDisposable
	{
		const int Size = 32;
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		// The singletons replaced here, put back for the other tests.
		readonly Session _session = Session.Instance;
		readonly Terrain _terrain = Terrain.Instance;
		readonly GameImpl _game = GameImpl.Instance;
		readonly Hud _hud = Hud.Instance;
		readonly Input _input = Input.Instance;
		readonly GameObjectManager _objects = GameObjectManager.Instance;
		readonly StoryManager _storyManager = StoryManager.Instance;
		readonly Story _story = StoryManager.Story;
		readonly Viewport _viewport = Session.MainViewport;
		readonly TerrainRenderer _renderer = Session.TerrainRenderer;

		public void Dispose()
		{
			Session.Instance = this._session;
			Terrain.Instance = this._terrain;
			GameImpl.Instance = this._game;
			Hud.Instance = this._hud;
			typeof(Input).GetField("_instance", Any).SetValue(null, this._input);
			GameObjectManager.Instance = this._objects;
			typeof(StoryManager).GetField("_instance", Any).SetValue(null, this._storyManager);
			StoryManager.Story = this._story;
			Session.MainViewport = this._viewport;
			Session.TerrainRenderer = this._renderer;
		}

		static T Bare<T>()
		{
			return (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
		}

		static void SetField(object obj, string name, object value)
		{
			Type type = obj.GetType();
			while (type.GetField(name, Any) == null)
				type = type.BaseType;
			type.GetField(name, Any).SetValue(obj, value);
		}

		Session _world;
		Input _keys;
		Community _player;
		Translation _english;

		/// <summary>
		/// A 1280 x 720 main view over a flat terrain; the session has its camera, the player's
		/// community, an empty story and a HUD with its cursor and info screen.
		/// </summary>
		void NewWorld()
		{
			Session.MainViewport = new Viewport(0, 0, 1280, 720);
			new GameObjectManager();
			new StoryManager();
			StoryManager.Story = new Story();

			GameImpl game = Bare<GameImpl>();
			this._english = new Translation();
			SetField(game, "EnglishTranslation", this._english);
			RenderTarget2D scene = Bare<RenderTarget2D>();
			SetField(scene, "width", 1280);
			SetField(scene, "height", 720);
			game.EntireSceneRenderTarget = scene;
			GameImpl.Instance = game;

			Session session = Bare<Session>();
			session.PlaySpeed = PlaySpeed.Normal;
			session.Time = TimeSpan.FromSeconds(100);
			session.CommunityManager = new CommunityManager();
			session.CharacterManager = new CharacterManager();
			Session.Instance = session;
			this._player = session.CommunityManager.CreateCommunity(CommunityType.Player);
			session.CommunityManager.PlayerCommunity = this._player;

			Terrain terrain = new Terrain();
			terrain.InitSize(Size);
			SetField(terrain, "_raycastTracer", new TerrainRayCastTracer(terrain, false));
			SetField(terrain, "_aStar", new AStar(terrain));
			// The player's people see the whole of this small map.
			for (int x = 0; x < Size; ++x)
				for (int y = 0; y < Size; ++y)
					terrain.FogOfWar.AddVisibleTileRef(x, y);
			session.GameCamera = new GameCamera();
			// What the main view drew last: the cursor looks there for fighting on screen.
			Session.TerrainRenderer = Bare<TerrainRenderer>();
			SetField(Session.TerrainRenderer, "_visibleCharacters", new List<Character>());

			Hud hud = Bare<Hud>();
			hud.Cursor = new Cursor();
			hud.InfoScreen = new InfoScreen();
			hud.Pip = Bare<Pip>();
			hud.NotificationManager = Bare<NotificationManager>();
			hud.HintManager = Bare<HintManager>();
			hud.ButtonPromptBar = Bare<ButtonPromptBar>();
			Hud.Instance = hud;
			session.Hud = hud;

			this._world = session;
			this._keys = new Input();
		}

		/// <summary>
		/// A living survivor standing on the tile, facing north (-Z), registered on the terrain.
		/// </summary>
		static Character MakeCharacter(TerrainCoord tile, Community community)
		{
			Character c = Bare<Character>();
			SetField(c, "<AStarRequester>k__BackingField", new AStarRequester());
			SetField(c, "<Targets>k__BackingField", new Dictionary<TileObject, Target>());
			SetField(c, "_route", new List<TerrainCoord>());
			c.QueuedSpeeches = new List<QueuedSpeech>();
			c.SpokenSpeeches = new List<SpeechMemory>();
			c.SpeakingEmoticons = new List<SpeechEmoticon>();
			c.Inventory = new EquipmentContainer();
			c.Injuries = new List<Injury>();
			c.Memories = new List<Memory>();
			CharacterAppearance appearance = Bare<CharacterAppearance>();
			appearance.Scale = 1f;
			c.Appearance = appearance;
			// Held in a whole-body pose, so the idle animations the goals ask for are refused
			// (there is no animation content here).
			SetField(c, "_reaction", Reaction.GetUp);
			c.Alive = true;
			c.InTerrain = true;
			Vector3 pos = Terrain.Instance.GetTileCentrePos(tile);
			SetField(c, "_position", pos);
			SetField(c, "_world", Matrix.CreateWorld(pos, Vector3.Forward, Vector3.Up));
			Terrain.Instance.AddSingleTileObject(tile.X, tile.Y, c);
			if (community != null)
				community.AddMember(c);
			Session.TerrainRenderer.VisibleCharacters.Add(c);
			return c;
		}

		Speech AddSpeech(SpeechSituation situation, string key)
		{
			Speech speech = new Speech();
			speech.Hash = StringUtil.JenkinsHash(key);
			speech.Situation = situation;
			this._english.Keys[speech.Hash] = key;
			StoryManager.Story.SpeechesBySituation[(int)situation].Add(speech);
			return speech;
		}

		/// <summary>
		/// One frame of input, as Input.Update leaves it: the keys and mouse buttons held now, the
		/// cursor at a point of the main view, then the session handles it. No test holds a
		/// button over two frames, so every capture of the frame before is let go.
		/// </summary>
		void Frame(Vector2 cursor, bool leftButton, bool middleButton, params Keys[] keys)
		{
			Input input = this._keys;
			input.LastKeyboardState = input.CurrentKeyboardState;
			input.CurrentKeyboardState = new KeyboardState(keys);
			input.SecondLastMouseState = input.LastMouseState;
			input.LastMouseState = input.CurrentMouseState;
			input.CurrentMouseState = new MouseState((int)cursor.X, (int)cursor.Y, 0,
				leftButton ? ButtonState.Pressed : ButtonState.Released, middleButton ? ButtonState.Pressed : ButtonState.Released,
				ButtonState.Released, ButtonState.Released, ButtonState.Released);
			input.OldCursorPos = input.CursorPos;
			input.CursorPos = cursor;
			Array.Clear(input.HandledKey);
			Array.Clear(input.HandledMouseButton);
			this._world.HandleInput(input);
		}

		Keys KeyFor(InputFunction function)
		{
			return this._keys.InputMappings[(int)function].Key;
		}

		static readonly Vector2 Centre = new Vector2(640, 360);

		[Fact]
		public void MainActionOnACharacterOfferingTalkToStartsAConversation()
		{
			this.NewWorld();
			Character player = MakeCharacter(new TerrainCoord(10, 10), this._player);
			Character stranger = MakeCharacter(new TerrainCoord(10, 8), null);
			this._world.ControlledCharacter = player;
			Speech hello = AddSpeech(SpeechSituation.Opener, "TEST_Hello");

			// Facing the stranger, the cursor offers to talk, with the story's opener.
			this.Frame(Centre, false, false);
			Assert.Same(stranger, Hud.Instance.TargetObject);
			Assert.Equal(CursorAction.TalkTo, Hud.Instance.Cursor.GetMainAction());
			Assert.Same(hello, Hud.Instance.Cursor.GetSelectedSpeechOption().Speech);
			Assert.Empty(player.QueuedSpeeches);

			// MainAction says it: the line is queued for the stranger, and the player's
			// conversation goal takes it up and speaks to the stranger.
			this.Frame(Centre, true, false);
			QueuedSpeech queued = Assert.Single(player.QueuedSpeeches);
			Assert.Same(hello, queued.Speech);
			Assert.Same(stranger, queued.Target);

			player.Goal = new Conversation();
			Conversation talk = (Conversation)player.Goal;
			Assert.True(talk.IsSpeaking());
			Assert.Same(hello, player.Speaking);
			Assert.Same(stranger, talk.GetTargetCharacter());
		}

		[Fact]
		public void FollowMeInCommandModeMakesTheTargetFollow()
		{
			this.NewWorld();
			Character player = MakeCharacter(new TerrainCoord(10, 10), this._player);
			Character wanderer = MakeCharacter(new TerrainCoord(13, 8), null);
			wanderer.CanFollowPlayer = true;
			this._world.ControlledCharacter = player;

			// CommandMode switches to the fly-cam; it is put over the wanderer.
			GameCamera camera = this._world.GameCamera;
			this.Frame(Centre, false, false, this.KeyFor(InputFunction.CommandMode));
			Assert.True(camera.FlyCam);
			camera.Teleport(wanderer.Position);
			camera.Update(TimeSpan.Zero);
			Vector2 onWanderer = camera.Camera.GetScreenPos(wanderer.Position + new Vector3(0f, 1f, 0f));

			// With the cursor on someone who can follow, the alternate action is FollowMe.
			this.Frame(onWanderer, false, false);
			Assert.Same(wanderer, Hud.Instance.TargetObject);
			Assert.Equal(CursorAction.FollowMe, Hud.Instance.Cursor.GetAlternateAction());

			this.Frame(onWanderer, false, true);
			Assert.Same(player, wanderer.SquadLeader);
			Assert.Contains(wanderer, player.Followers);

			// Now in the squad, the same button sends it away again.
			this.Frame(onWanderer, false, false);
			Assert.Equal(CursorAction.StopFollowingMe, Hud.Instance.Cursor.GetAlternateAction());
			this.Frame(onWanderer, false, true);
			Assert.Null(wanderer.SquadLeader);
			Assert.DoesNotContain(wanderer, player.Followers);
		}

		[Fact]
		public void TheControlKeysStepThroughTheCommunityAndTheSquad()
		{
			this.NewWorld();
			Character a = MakeCharacter(new TerrainCoord(10, 10), this._player);
			Character b = MakeCharacter(new TerrainCoord(12, 10), this._player);
			Character c = MakeCharacter(new TerrainCoord(14, 10), this._player);
			this._world.ControlledCharacter = a;
			Vector2 away = new Vector2(100, 100);

			// ControlNext and ControlPrevious go round the player's community.
			this.Frame(away, false, false, this.KeyFor(InputFunction.ControlNext));
			Assert.Same(b, this._world.ControlledCharacter);
			this.Frame(away, false, false);
			this.Frame(away, false, false, this.KeyFor(InputFunction.ControlPrevious));
			Assert.Same(a, this._world.ControlledCharacter);
			this.Frame(away, false, false);
			this.Frame(away, false, false, this.KeyFor(InputFunction.ControlPrevious));
			Assert.Same(c, this._world.ControlledCharacter);

			// ControlFollowersNext and Previous go round the squad: leader, then followers.
			b.Follow(a);
			c.Follow(a);
			this._world.ControlledCharacter = a;
			this.Frame(away, false, false);
			this.Frame(away, false, false, this.KeyFor(InputFunction.ControlFollowersNext));
			Assert.Same(b, this._world.ControlledCharacter);
			this.Frame(away, false, false);
			this.Frame(away, false, false, this.KeyFor(InputFunction.ControlFollowersPrevious));
			Assert.Same(a, this._world.ControlledCharacter);
			this.Frame(away, false, false);
			this.Frame(away, false, false, this.KeyFor(InputFunction.ControlFollowersPrevious));
			Assert.Same(c, this._world.ControlledCharacter);
		}
	}

	/// <summary>
	/// The same input in the running program (the one GameDriver runs for the "Game" tests):
	/// the graphics page of the settings, and a new game's Inventory key. They leave the program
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
			GameImpl game = this._game.Game;
			this._game.Choose("MENU_NewGame");
			// The intro's text is skipped, then it is closed.
			Assert.True(this._game.RunUntil(() => game.GetState() == GameState.Intro || game.GetState() == GameState.RunningSession || game.ExceptionToHandle != null, 3000));
			for (int i = 0; i < 4 && this._game.Get(() => game.GetState()) == GameState.Intro; i++)
			{
				this._game.Press(InputFunction.Menu_MainAction);
				this._game.Frames(30);
			}
			Assert.True(this._game.RunUntil(() => game.GetState() == GameState.RunningSession || game.ExceptionToHandle != null, 600));
			this.AssertNoError();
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

			// Back to the title menu through the pause menu.
			this._game.ToTitleMenu();
			this.AssertNoError();
		}
	}
}
