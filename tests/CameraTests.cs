using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// The game camera over a small terrain: it follows the controlled character, and a point on
	/// the screen ray-casts back to the ground under it. The session and the character are bare
	/// objects with only what the camera reads; the main view is a 1280 x 720 viewport.
	/// </summary>
	[Collection("GameObjectManager")]
	public class CameraTests : IDisposable
	{
		const int Size = 32;

		readonly Session _session = Session.Instance;
		readonly Terrain _terrain = Terrain.Instance;
		readonly Viewport _viewport = Session.MainViewport;
		readonly GameImpl _game = GameImpl.Instance;
		readonly Input _input = Input.Instance;

		public void Dispose()
		{
			Session.Instance = this._session;
			Terrain.Instance = this._terrain;
			Session.MainViewport = this._viewport;
			GameImpl.Instance = this._game;
			typeof(Input).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, this._input);
		}

		static T Bare<T>()
		{
			return (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
		}

		/// <summary>
		/// A terrain at height 1 with a raised block, the session with its camera, and a
		/// character standing at tile (10, 12) under the player's control.
		/// </summary>
		static Session NewWorld(out Terrain terrain, out Character controlled)
		{
			Session.MainViewport = new Viewport(0, 0, 1280, 720);
			Session session = Bare<Session>();
			Session.Instance = session;
			terrain = new Terrain();
			terrain.InitSize(Size);
			for (int x = 0; x <= Size; ++x)
				for (int y = 0; y <= Size; ++y)
					terrain._vertices[x, y].Height = (x >= 8 && x <= 11 && y >= 6 && y <= 9) ? 3.0f : 1.0f;
			typeof(Terrain).GetField("_raycastTracer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(terrain, new TerrainRayCastTracer(terrain, false));

			controlled = Bare<Character>();
			typeof(Character).GetField("_position", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controlled, terrain.GetTileCentrePos(new TerrainCoord(10, 12)));
			session.ControlledCharacter = controlled;
			session.GameCamera = new GameCamera();
			return session;
		}

		static void MoveTo(Character c, Vector3 pos)
		{
			typeof(Character).GetField("_position", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, pos);
		}

		static Vector2 ScreenCentre
		{
			get { return new Vector2(640, 360); }
		}

		[Fact]
		public void TheCameraFollowsTheControlledCharacter()
		{
			Terrain terrain;
			Character controlled;
			Session session = NewWorld(out terrain, out controlled);
			GameCamera camera = session.GameCamera;

			// As a session starts: the camera jumps to the character, which is then in the middle of
			// the screen, looked down on from above and behind.
			camera.SetFlyCamMode(false, true);
			camera.Update(TimeSpan.Zero);
			Vector3 head = controlled.Position + new Vector3(0f, 1.2f, 0f);
			Assert.True(Vector2.Distance(ScreenCentre, camera.Camera.GetScreenPos(head)) < 1f);
			Assert.True(camera.Camera.Pos.Y > head.Y);

			// The character walks off: the camera glides after it, not there at once, and catches up.
			MoveTo(controlled, terrain.GetTileCentrePos(new TerrainCoord(20, 6)));
			head = controlled.Position + new Vector3(0f, 1.2f, 0f);
			camera.Update(TimeSpan.FromSeconds(1.0 / 30));
			Assert.True(Vector2.Distance(ScreenCentre, camera.Camera.GetScreenPos(head)) > 10f);
			for (int i = 0; i < 60; i++)
				camera.Update(TimeSpan.FromSeconds(1.0 / 30));
			Assert.True(Vector3.Distance(head, camera.Focus) < 0.01f);
			Assert.True(Vector2.Distance(ScreenCentre, camera.Camera.GetScreenPos(head)) < 1f);

			// In command mode the camera leaves the character and moves where it is steered.
			camera.SetFlyCamMode(true, true);
			camera.InputMoveVert = 1f;
			Vector3 before = camera.Focus;
			camera.Update(TimeSpan.FromSeconds(0.5));
			Assert.True(Vector3.Distance(before, camera.Focus) > 1f);
			Assert.True(Vector3.Distance(head, camera.Focus) > 1f);
		}

		[Fact]
		public void APointOnTheScreenRayCastsToTheGroundUnderIt()
		{
			Terrain terrain;
			Character controlled;
			Session session = NewWorld(out terrain, out controlled);
			session.GameCamera.SetFlyCamMode(false, true);
			session.GameCamera.Update(TimeSpan.Zero);
			Camera camera = session.GameCamera.Camera;

			// Tiles on flat ground and on the raised block, each seen where the camera draws it.
			TerrainCoord[] tiles = { new TerrainCoord(10, 12), new TerrainCoord(8, 10), new TerrainCoord(9, 7) };
			foreach (TerrainCoord tile in tiles)
			{
				Vector3 ground = terrain.GetTileCentrePos(tile);
				Vector2 screen = camera.GetScreenPos(ground);
				Assert.InRange(screen.X, 0f, 1280f);
				Assert.InRange(screen.Y, 0f, 720f);

				RaycastResult result = session.RayCastFromPointOnScreen(screen.X, screen.Y, 0);
				Assert.Same(terrain, result.HitObject);
				Assert.Equal(tile, result.Tile);
				Assert.True(Vector3.Distance(ground, result.GetHitPosition()) < 0.05f);
			}

			// Above the horizon there is no ground to hit.
			Assert.Null(session.RayCastFromPointOnScreen(640, 0, 0).HitObject);
		}

		[Fact]
		public void InCommandModeTheCursorAtAScreenEdgeScrollsTheView()
		{
			Terrain terrain;
			Character controlled;
			Session session = NewWorld(out terrain, out controlled);
			// The program's scene is 1280 x 720 pixels; the mouse is in its window.
			GameImpl game = Bare<GameImpl>();
			RenderTarget2D scene = Bare<RenderTarget2D>();
			typeof(Texture2D).GetField("width", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scene, 1280);
			typeof(Texture2D).GetField("height", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scene, 720);
			game.EntireSceneRenderTarget = scene;
			GameImpl.Instance = game;
			Input input = new Input();
			input.CursorInWindow = true;

			GameCamera camera = session.GameCamera;
			camera.SetFlyCamMode(true, true);
			camera.Update(TimeSpan.Zero);

			// Away from the edges the view stays.
			Vector3 start = camera.Focus;
			input.CursorPos = ScreenCentre;
			camera.HandleMovementInput(input);
			camera.Update(TimeSpan.FromSeconds(0.5));
			Assert.True(Vector3.Distance(start, camera.Focus) < 0.001f);

			// At the left edge it scrolls left as the screen shows it, at the top edge away from
			// the viewer.
			input.CursorPos = new Vector2(0, 360);
			camera.HandleMovementInput(input);
			camera.Update(TimeSpan.FromSeconds(0.5));
			Assert.True(Vector3.Dot(camera.Focus - start, camera.Camera.Right) < -1f);

			start = camera.Focus;
			input.CursorPos = new Vector2(640, 0);
			camera.HandleMovementInput(input);
			camera.Update(TimeSpan.FromSeconds(0.5));
			Vector3 ahead = camera.Camera.Forward;
			ahead.Y = 0f;
			Assert.True(Vector3.Dot(camera.Focus - start, ahead) > 1f);
			Assert.True(Math.Abs(Vector3.Dot(camera.Focus - start, camera.Camera.Right)) < 0.01f);
		}
	}
}
