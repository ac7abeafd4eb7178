/*
 * Draws a top-down map of the terrain in two forms: a small minimap that follows the game camera,
 * and a full-screen big map the player can zoom, pan and click to teleport. Both use a perspective
 * camera looking straight down with a 90° field of view. At height h that camera sees ±h of ground
 * in Z and ±h × aspect in X, and every clamp below relies on this. Gather must run before Draw
 * each frame, because it refills the dot, marker, hunter icon and frustum buffers that Draw
 * submits. LoadContent must run before the constructor, which writes to the static effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// Implements IReflectable so that both camera positions survive save and load. Everything else
	/// is rebuilt from the session each frame.
	/// </summary>
	public class Minimap : IReflectable
	{
		/// <summary>
		/// Minimap camera height in world units. With the 90° field of view the minimap shows ±64
		/// units of ground vertically around the focus. The large-font value halves this, which
		/// zooms the minimap in.
		/// </summary>
		static float DefaultHeight = 64;
		static float DefaultHeight_LargeFont = 32;

		/// <summary>
		/// Cap on quest markers per category: on-screen squares and off-screen arrows. Each marker
		/// uses six vertices, and markers past the eighth are not drawn.
		/// </summary>
		private const int MaxQuestDestCount = 8;
		/// <summary>
		/// Cursor speed in pixels per frame at full stick deflection. It is not scaled by frame
		/// time.
		/// </summary>
		public static float BigMapCursorSpeed = 8;
		/// <summary>
		/// Zoom speed in world units per second at full input, before HandleBigMapInput scales it
		/// by height/MaxHeight.
		/// </summary>
		static float ZoomSpeed = 60 * 4 * 4;
		static float PanSpeed = 60 * 4;
		/// <summary>
		/// The hunter icon's half-size is HunterIconExtentsAbs plus HunterIconExtentsRel ×
		/// height/MaxHeight, so the icon grows as the camera rises.
		/// </summary>
		static float HunterIconExtentsAbs = 16;
		static float HunterIconExtentsRel = 160 / 16.0f;
		/// <summary>
		/// Hover pick radius as a fraction of the big-map camera height. At height 256 it is 51.2
		/// world units.
		/// </summary>
		static float HoverRangeFactor = 0.2f;
		static float HoverWidgetWidth = 384;
		static int cursor_size = 32;

		/// <summary>
		/// Shared by every Minimap instance and created in LoadContent.
		/// </summary>
		static MinimapEffect _effect;
		PerspectiveCamera _camera;
		/// <summary>
		/// Created lazily by InitBigMap and null until then. HandleBigMapInput, GatherForBigMap and
		/// DrawBigMap all dereference it, so InitBigMap must run first.
		/// </summary>
		public PerspectiveCamera _bigMapCamera;
		int _dotCount;
		/// <summary>
		/// Holds four vertices per dot. AddDot grows it in steps of 512 and it is never shrunk, so
		/// _dotCount, not the array length, says how many dots are live.
		/// </summary>
		VertexPositionColor[] _dotVertices = new VertexPositionColor[0];
		short[] _dotIndices = new short[0];
		/// <summary>
		/// Ground footprint of the game camera. Even indices are the inner corners; odd indices are
		/// the matching corners pushed outward by the outline offset.
		/// </summary>
		MyVertexThatHasNothingButPosition[] _frustumVertices = new MyVertexThatHasNothingButPosition[8];
		/// <summary>
		/// A triangle strip over 0..7 and back to 0, 1 gives eight triangles that form a closed
		/// band between the inner and outer corner loops.
		/// </summary>
		short[] _frustumTriIndices = new short[] {
			0, 1, 2,
			3, 4, 5,
			6, 7, 0,
			1
		};
		/// <summary>
		/// Two closed line loops: 0-2-4-6 traces the inner footprint and 1-3-5-7 the outer one.
		/// </summary>
		short[] _frustumLineIndices = new short[] {
			0, 2,
			2, 4,
			4, 6,
			6, 0,
			1, 3,
			3, 5,
			5, 7,
			7, 1
		};
		/// <summary>
		/// Terrain quad drawn as a two-triangle strip. It spans ±MaxHeight in X and Z, so it covers
		/// the whole terrain.
		/// </summary>
		VertexPositionTexture[] _terrainVertices = new VertexPositionTexture[4];
		int _questDestCount;
		int _offscreenQuestDestCount;
		/// <summary>
		/// Six vertices, forming two triangles, per marker.
		/// </summary>
		VertexPositionTexture[] _questDestVertices = new VertexPositionTexture[MaxQuestDestCount * 6];
		VertexPositionTexture[] _offscreenQuestDestVertices = new VertexPositionTexture[MaxQuestDestCount * 6];
		Texture2D _hunterIcon;
		bool _hunterIconOffscreen;
		VertexPositionTexture[] _hunterIconVertices = new VertexPositionTexture[6];
		public static Texture2D HunterZombieIcon;
		public static Texture2D HunterLooterIcon;
		/// <summary>
		/// Half the terrain size: the terrain runs from -MaxHeight to +MaxHeight in X and Z. The
		/// value also serves as the highest camera height, at which the whole terrain fits
		/// vertically.
		/// </summary>
		public float MaxHeight;
		/// <summary>
		/// Big-map camera position kept while _bigMapCamera does not exist. It seeds the camera in
		/// InitBigMap and carries the loaded value from Reflect.
		/// </summary>
		public Vector3 _bigMapCameraPos;
		/// <summary>
		/// Cursor position in pixels, relative to the big-map viewport's top-left corner.
		/// </summary>
		public float BigMapCursorPosX;
		public float BigMapCursorPosY;
		/// <summary>
		/// Mouse drag state. It is set on a press inside the map and cleared on release or by
		/// OnExitMapPage. The click time and start position are what tell a click from a drag.
		/// </summary>
		bool BigMapClicking;
		float BigMapClickTime;
		Vector2 BigMapClickCursorPos;

		/// <summary>
		/// Hover tooltip and the object it was built for. The widget is rebuilt only when the
		/// hovered object changes.
		/// </summary>
		public WidgetContainer HoverWidget;
		public BasicModelObject HoverObject;


		/// <summary>
		/// Scratch list that DrawBigMap reuses for its tile query and clears after each use. It is
		/// static, so all instances share it.
		/// </summary>
		static List<TileObject> _objects = new List<TileObject>();

		/// <summary>
		/// Must run before any Minimap is constructed, because the constructor sets textures on
		/// _effect.
		/// </summary>
		public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
		{
			_effect = new MinimapEffect();
			HunterZombieIcon = content.Load<Texture2D>("Textures\\HUD\\HunterZombie");
			HunterLooterIcon = content.Load<Texture2D>("Textures\\HUD\\HunterLooter");
		}
		public static void UnloadContent() { }

		public Minimap()
		{
			Terrain terrain = Terrain.Instance;
			int terrainSize = terrain.Size;
			// With a 90° field of view, a camera at height MaxHeight sees ±MaxHeight in Z, which
			// is the whole terrain. Example: a terrain size of 1024 gives MaxHeight 512.
			MaxHeight = terrainSize / 2;
			_camera = new PerspectiveCamera(MathHelper.PiOver2, Session.MinimapViewport.AspectRatio, 1, 2000);
			// Looks straight down at the origin with -Z as the up vector. World +Z therefore
			// points down the screen and +X to the right.
			_camera.LookAt(new Vector3(0, GameImpl.Instance.LargeFonts ? DefaultHeight_LargeFont : DefaultHeight, 0), Vector3.Zero, -Vector3.UnitZ);
			_bigMapCameraPos = new Vector3(0, MaxHeight, 0);

			// UVs follow world position: (+MaxHeight, +MaxHeight) maps to (1,1) and (-MaxHeight,
			// -MaxHeight) to (0,0). The vertex order 0, 1, 2, 3 forms a valid two-triangle strip.
			_terrainVertices[0] = new VertexPositionTexture(new Vector3(MaxHeight, 0, MaxHeight), new Vector2(1, 1));
			_terrainVertices[1] = new VertexPositionTexture(new Vector3(-MaxHeight, 0, MaxHeight), new Vector2(0, 1));
			_terrainVertices[2] = new VertexPositionTexture(new Vector3(MaxHeight, 0, -MaxHeight), new Vector2(1, 0));
			_terrainVertices[3] = new VertexPositionTexture(new Vector3(-MaxHeight, 0, -MaxHeight), new Vector2(0, 0));

			// The textures are set once here, but Draw overwrites FogOfWar every frame.
			_effect.Tex.SetValue(terrain.MiniMapTex);
			_effect.FogOfWar.SetValue(terrain.FogOfWar.Tex);
		}
		/// <summary>
		/// Recomputes the projection for the minimap viewport's current aspect ratio. The camera
		/// height is left unchanged until the next HandleInput or Reset.
		/// </summary>
		public void OnFontModeChanged()
		{
			_camera.SetPerspective(MathHelper.PiOver2, Session.MinimapViewport.AspectRatio, 1, 2000);
		}
		/// <summary>
		/// Puts the minimap camera back at the default height above the origin. HandleInput moves
		/// it to the game camera focus on its next call.
		/// </summary>
		public void Reset()
		{
			_camera.LookAt(new Vector3(0, GameImpl.Instance.LargeFonts ? DefaultHeight_LargeFont : DefaultHeight, 0), Vector3.Zero, -Vector3.UnitZ);
		}

		/// <summary>
		/// Writes or reads the minimap camera position first, then the big-map camera position. The
		/// order must match between save and load.
		/// </summary>
		public void Reflect(Reflector reflector)
		{
			Vector3 pos = _camera.Pos;
			reflector.Add(ref pos);
			if (reflector.IsDeserialising)
				_camera.SetPosition(pos);

			// AddAfter tagged lines as these were only added later.
			Vector3 bigMapCameraPos = _bigMapCamera != null ? _bigMapCamera.Pos : _bigMapCameraPos;
			reflector.AddAfter(ref bigMapCameraPos, 215);
			// On load only the stored position changes. InitBigMap applies it only when it first
			// creates the camera, so a big-map camera that already exists keeps its position.
			if (reflector.IsDeserialising)
				_bigMapCameraPos = bigMapCameraPos;
		}
		/// <summary>
		/// Keeps the minimap centred on the game camera focus, clamped so the view never extends
		/// past the terrain edge.
		/// </summary>
		public void HandleInput(Input input)
		{
			Viewport viewport = Session.MinimapViewport;

			Vector3 pos = _camera.Pos;
			float zAfterXCamera = MaxHeight - pos.Y; //max[z] = MaxHeight - camera.Pos.Y
			// The X limit subtracts height × aspect, the half-width of the view; Max(0, …) pins X
			// to 0 when the view is wider than the terrain. Both limits use the camera height from
			// before this call. Example: MaxHeight 512, height 64 and aspect 1.5 give Z within
			// ±448 and X within ±416.
			float xAfterZCamera = MathHelper.Max(0, MaxHeight - pos.Y * _camera.AspectRatio);
			GameCamera camera = Session.Instance.GameCamera;
			pos.X = camera.Focus.X;
			pos.Z = camera.Focus.Z;
			pos.Y = GameImpl.Instance.LargeFonts ? DefaultHeight_LargeFont : DefaultHeight;
			pos.X = MathHelper.Clamp(pos.X, -xAfterZCamera, xAfterZCamera);
			pos.Z = MathHelper.Clamp(pos.Z, -zAfterXCamera, zAfterXCamera);
			// Height is forced to the default and then kept within 16..MaxHeight.
			pos.Y = MathHelper.Clamp(pos.Y, 16, MaxHeight);
			_camera.SetPosition(pos);
		}

		/// <summary>
		/// Prepares the big map for a viewport. It creates the camera on first use and otherwise
		/// only refreshes the aspect ratio. It then centres the camera on the player's view and
		/// places the cursor on that spot.
		/// </summary>
		public void InitBigMap(Viewport viewport)
		{
			// The viewport is rebuilt at the origin so that Project and Unproject give coordinates
			// relative to the viewport, matching the cursor fields.
			viewport = new Viewport(new Rectangle(0, 0, viewport.Width, viewport.Height));
			if (_bigMapCamera == null)
			{
				_bigMapCamera = new PerspectiveCamera(MathHelper.PiOver2, (float)viewport.Width / (float)viewport.Height, 1, 2000);
				_bigMapCamera.LookAt(_bigMapCameraPos, _bigMapCameraPos - Vector3.UnitY, -Vector3.UnitZ);
				BigMapCursorPosX = viewport.Width / 2;
				BigMapCursorPosY = viewport.Height / 2;
			}
			else
				_bigMapCamera.SetPerspective(MathHelper.PiOver2, (float)viewport.Width / (float)viewport.Height, 1, 2000);

			// A pending teleport destination takes precedence over the current focus, so reopening
			// the map after choosing a point shows that point.
			Vector3 focus = Session.Instance.GameCamera.WantTeleport ? Session.Instance.GameCamera.WantTeleportDest : Session.Instance.GameCamera.Focus;
			focus.Y = 0;
			Vector3 pos = _bigMapCamera.Pos;
			float maxZAfterX = MaxHeight - pos.Y; //max[z] = MaxHeight - camera.Pos.Y
			// Same limits as in HandleInput, computed from the big-map camera's height and aspect.
			float maxXAfterZ = MathHelper.Max(0, MaxHeight - pos.Y * _bigMapCamera.AspectRatio);
			pos.X = MathHelper.Clamp(focus.X, -maxXAfterZ, maxXAfterZ);
			pos.Z = MathHelper.Clamp(focus.Z, -maxZAfterX, maxZAfterX);
			_bigMapCamera.SetPosition(pos);

			Vector3 focusViewportPos = viewport.Project(focus, _bigMapCamera.Proj, _bigMapCamera.View, Matrix.Identity);
			// Floor(v + 0.5) rounds to the nearest pixel: 399.6 becomes 400 and 399.4 becomes 399.
			// If the focus is near an edge, the camera clamps and the cursor lands off-centre on
			// the focus.
			BigMapCursorPosX = (float)Math.Floor(focusViewportPos.X + 0.5f);
			BigMapCursorPosY = (float)Math.Floor(focusViewportPos.Y + 0.5f);
		}
		/// <summary>
		/// Runs one frame of big-map input: zoom, then cursor movement and panning for pad or
		/// mouse, then a possible go-to. Returns true when a point was chosen; by then
		/// GoToPointOnBigMap has teleported the camera and asked the info screen to close.
		/// </summary>
		public bool HandleBigMapInput(Input input, Viewport viewportInGlobalCoords)
		{
			Viewport viewport = new Viewport(new Rectangle(0, 0, viewportInGlobalCoords.Width, viewportInGlobalCoords.Height));
			Vector3 pos = _bigMapCamera.Pos;
			float panX = 0;
			float panZ = 0;
			// Zoom is scaled by height/MaxHeight so it feels the same at any zoom level. Example:
			// full zoom out at 60 fps, height 256 and MaxHeight 512 give 960 × 1/60 × 0.5 = 8
			// units this frame.
			float zoom = (input.GetAnalogueState(InputFunction.MapZoom_Out) - input.GetAnalogueState(InputFunction.MapZoom_In)) * ZoomSpeed * GameImpl.FrameTime * (pos.Y / MaxHeight);
			pos.Y += zoom;
			// Height 64 is the closest the big map zooms in. At MaxHeight, maxZAfterX is 0, so Z
			// is pinned to the centre.
			pos.Y = MathHelper.Clamp(pos.Y, 64, MaxHeight);
			float maxZAfterX = MaxHeight - pos.Y; //max[z] = MaxHeight - camera.Pos.Y
			float maxXAfterZ = MathHelper.Max(0, MaxHeight - pos.Y * _bigMapCamera.AspectRatio);

			if (input.IsUsingPad)
			{
				// With a pad, the camera recentres every frame on the ground point under the
				// cursor. That point is measured with the camera before the new height is applied,
				// so zooming closes in around the cursor.
				Vector3 viewportMinWorldPos = GetPosInWorldFromPosInViewport(_bigMapCamera, viewport, BigMapCursorPosX, BigMapCursorPosY);
				pos.X = MathHelper.Clamp(viewportMinWorldPos.X, -maxXAfterZ, maxXAfterZ);
				pos.Z = MathHelper.Clamp(viewportMinWorldPos.Z, -maxZAfterX, maxZAfterX);
				_bigMapCamera.SetPosition(pos);

				// Have to update cursor position, else the we'll get a 1px difference.
				Vector3 cursorProjectedPos = viewport.Project(viewportMinWorldPos, _bigMapCamera.Proj, _bigMapCamera.View, Matrix.Identity);
				// After the move the cursor is normally at the viewport centre. It ends up
				// off-centre only if the clamp stopped the camera at a terrain edge.
				BigMapCursorPosX = (float)Math.Floor(cursorProjectedPos.X + 0.5f);
				BigMapCursorPosY = (float)Math.Floor(cursorProjectedPos.Y + 0.5f);
			}

			// Each axis is one direction's value minus the opposite one's, each in 0..1, so
			// opposite inputs cancel.
			Vector2 analogueVec = new Vector2(input.GetAnalogueState(InputFunction.Menu_Right) - input.GetAnalogueState(InputFunction.Menu_Left),
												input.GetAnalogueState(InputFunction.Menu_Up) - input.GetAnalogueState(InputFunction.Menu_Down));
			panX = analogueVec.X * PanSpeed * GameImpl.FrameTime;
			// Up gives negative Z, which is up the screen because the camera's up vector is -Z.
			panZ = -analogueVec.Y * PanSpeed * GameImpl.FrameTime;

			if (input.IsUsingPad)
			{
				float analogueMag = analogueVec.Length();
				// Applies a 0.1 dead zone, stretches the remaining range back to 0..1 and squares
				// it. Pan was already taken from the raw stick above, so only cursor movement gets
				// this curve. Example: magnitude 0.55 becomes (0.55 − 0.1)/0.9 = 0.5, then 0.25.
				if (analogueMag > 0.1f)
				{
					if (analogueMag > 1)
					{
						analogueVec.Normalize();
						analogueMag = 1;
					}

					Vector2 analogueDir = analogueVec / analogueMag;

					analogueMag = (Math.Min(1, analogueMag) - 0.1f) * (1 / 0.9f);
					analogueVec = analogueDir * analogueMag * analogueMag;
				}
				else
					analogueVec = Vector2.Zero;

				BigMapCursorPosX = MathHelper.Clamp(BigMapCursorPosX + analogueVec.X * BigMapCursorSpeed, viewport.X, viewport.X + viewport.Width);
				// Screen Y grows downward, hence the minus.
				BigMapCursorPosY = MathHelper.Clamp(BigMapCursorPosY - analogueVec.Y * BigMapCursorSpeed, viewport.Y, viewport.Y + viewport.Height);

				// While the camera can still pan in the pushed direction, an off-centre cursor on
				// that side snaps back to the centre, so the map scrolls under a centred cursor.
				// The cursor leaves the centre only once the camera reaches a terrain edge.
				float viewportCenterX = viewport.X + viewport.Width * 0.5f;
				float viewportCenterY = viewport.Y + viewport.Height * 0.5f;
				// Do not move the minimap over the edge.
				if (BigMapCursorPosX < viewportCenterX && panX < 0 && pos.X + panX > -maxXAfterZ)
					BigMapCursorPosX = viewportCenterX;
				if (BigMapCursorPosX > viewportCenterX && panX > 0 && pos.X + panX < maxXAfterZ)
					BigMapCursorPosX = viewportCenterX;
				if (BigMapCursorPosY < viewportCenterY && panZ < 0 && pos.Z + panZ > -maxZAfterX)
					BigMapCursorPosY = viewportCenterY;
				if (BigMapCursorPosY > viewportCenterY && panZ > 0 && pos.Z + panZ < maxZAfterX)
					BigMapCursorPosY = viewportCenterY;
				// Do not pan towards the edge either.
				if (BigMapCursorPosX > viewportCenterX && panX < 0)
					panX = 0;
				// When the cursor is off-centre after reaching an edge, pushing back toward the
				// centre moves the cursor first. Panning resumes only once the cursor is back at
				// the centre.
				if (BigMapCursorPosX < viewportCenterX && panX > 0)
					panX = 0;
				if (BigMapCursorPosY > viewportCenterY && panZ < 0)
					panZ = 0;
				if (BigMapCursorPosY < viewportCenterY && panZ > 0)
					panZ = 0;
			}
			else
			{
				float oldCursorPosX = BigMapCursorPosX;
				float oldCursorPosY = BigMapCursorPosY;
				// Makes the mouse position relative to the viewport's top-left corner.
				BigMapCursorPosX = MathUtil.Clamp((int)input.CursorPosX - viewportInGlobalCoords.Bounds.Left, 0, viewportInGlobalCoords.Bounds.Right);
				BigMapCursorPosY = MathUtil.Clamp((int)input.CursorPosY - viewportInGlobalCoords.Bounds.Top, 0, viewportInGlobalCoords.Bounds.Bottom);

				if (MathUtil.Contains(viewportInGlobalCoords.Bounds, input.CursorPos))
				{
					if (input.IsJustPressed(InputFunction.Menu_Click, false))
					{
						// Capturing the click for this frame stops other handlers from acting on
						// the same press.
						input.Capture(InputFunction.Menu_Click, Input.Captured.ThisFrame);
						BigMapClicking = true;
						BigMapClickCursorPos = new Vector2(BigMapCursorPosX, BigMapCursorPosY);
						BigMapClickTime = 0;
					}						
					else if (BigMapClicking)
					{
						if (input.IsPressed(InputFunction.Menu_Click))
						{
							Vector3 viewportOld = GetPosInWorldFromPosInViewport(_bigMapCamera, viewport, oldCursorPosX, oldCursorPosY);
							Vector3 viewportNew = GetPosInWorldFromPosInViewport(_bigMapCamera, viewport, BigMapCursorPosX, BigMapCursorPosY);
							// Pans by the ground distance between the previous and current cursor
							// points, so the map follows the mouse as if dragged.
							panX = viewportOld.X - viewportNew.X;
							panZ = viewportOld.Z - viewportNew.Z;
							BigMapClickTime += GameImpl.FrameTime;
						}
						else
						{
							BigMapClicking = false;
							// A release counts as a click only if it comes within 0.5 s of the
							// press and the cursor has not moved at all. Otherwise it just ends
							// the drag.
							if (BigMapClickTime <= 0.5f && BigMapClickCursorPos == new Vector2(BigMapCursorPosX, BigMapCursorPosY))
							{
								GoToPointOnBigMap(viewport);
								return true;
							}
						}
					}
				}
			}

			// Applies the pan from either input path, then clamps again to the terrain limits.
			pos.X += panX;
			pos.Z += panZ;
			pos.X = MathHelper.Clamp(pos.X, -maxXAfterZ, maxXAfterZ);
			pos.Z = MathHelper.Clamp(pos.Z, -maxZAfterX, maxZAfterX);
			_bigMapCamera.SetPosition(pos);

			// These two inputs choose the cursor point in either input mode, with no click needed.
			if (input.IsJustPressed(InputFunction.CommandMode_MainAction) || input.IsJustPressed(InputFunction.CommandMode_Map))
			{
				GoToPointOnBigMap(viewport);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Teleports the game camera, in fly-cam mode, to the ground point under the big-map
		/// cursor. It also plays the select sound and asks the info screen to close.
		/// </summary>
		void GoToPointOnBigMap(Viewport viewport)
		{
			Vector3 pos = GetPosInWorldFromPosInViewport(_bigMapCamera, viewport, BigMapCursorPosX, BigMapCursorPosY);
			Session.Instance.GameCamera.SetFlyCamMode(true, true);
			Session.Instance.GameCamera.Teleport(pos);
			SoundManager.PlayMenuSound(SoundManager.SelectSound);
			Hud.Instance.InfoScreen.WantClose = true;
		}
		/// <summary>
		/// Casts a ray through viewport pixel (x, y) and returns where it meets the ground plane y
		/// = 0. Unprojecting depth 0 gives the near-plane point and depth 1 the far-plane point,
		/// and their difference is the ray direction. Returns Vector3.Zero if the ray misses the
		/// plane.
		/// </summary>
		Vector3 GetPosInWorldFromPosInViewport(Camera camera, Viewport viewport, float x, float y)
		{
			Vector3 viewportMinWorldPosFar = new Vector3(x, y, 0);
			Vector3 viewportMinWorldPosNear = new Vector3(x, y, 1);
			Vector3 vMinWorldNear = viewport.Unproject(viewportMinWorldPosFar, camera.Proj, camera.View, Matrix.Identity);
			Vector3 vMinWorldFar = viewport.Unproject(viewportMinWorldPosNear, camera.Proj, camera.View, Matrix.Identity);
			Plane plane = new Plane(Vector3.Up, 0);
			Ray ray = new Ray(vMinWorldNear, Vector3.Normalize(vMinWorldFar - vMinWorldNear));
			float? hit = ray.Intersects(plane);
			Vector3 viewportMinWorldPos = hit.HasValue ? ray.Position + ray.Direction * hit.Value : Vector3.Zero;
			return viewportMinWorldPos;
		}

		/// <summary>
		/// Appends one ground-level quad covering the box's X/Z extent, grown by extra on every
		/// side; the box's Y is ignored. Example: X 10..12 and Z 20..22 with extra 1.65 give
		/// corners at X 8.35..13.65 and Z 18.35..23.65.
		/// </summary>
		void AddDot(BoundingBox box, Color col, float extra)
		{
			int index = _dotCount * 4;
			// When out of room, grows the array by 512 vertices (128 dots) and keeps the existing
			// ones. Indices are rebuilt for the whole new capacity, because the index data depends
			// only on the quad count.
			if (index >= _dotVertices.Length)
			{
				VertexPositionColor[] v = new VertexPositionColor[_dotVertices.Length + 512];
				_dotVertices.CopyTo(v, 0);
				_dotVertices = v;

				int count = _dotVertices.Length / 4;
				_dotIndices = new short[count * 6];
				int i = 0;
				int vert = 0;
				for (int j = 0; j < count; j++)
				{
					// Each quad is two triangles, (0,1,2) and (2,3,0), relative to its first
					// vertex.
					_dotIndices[i] = (short)vert;
					_dotIndices[i + 1] = (short)(vert + 1);
					_dotIndices[i + 2] = (short)(vert + 2);
					_dotIndices[i + 3] = (short)(vert + 2);
					_dotIndices[i + 4] = (short)(vert + 3);
					_dotIndices[i + 5] = (short)vert;
					i += 6;
					vert += 4;
				}
			}

			_dotVertices[index] = new VertexPositionColor(new Vector3(box.Min.X - extra, 0, box.Min.Z - extra), col);
			_dotVertices[index + 1] = new VertexPositionColor(new Vector3(box.Max.X + extra, 0, box.Min.Z - extra), col);
			_dotVertices[index + 2] = new VertexPositionColor(new Vector3(box.Max.X + extra, 0, box.Max.Z + extra), col);
			_dotVertices[index + 3] = new VertexPositionColor(new Vector3(box.Min.X - extra, 0, box.Max.Z + extra), col);
			_dotCount++;
		}

		/// <summary>
		/// Both maps share the same overlay buffers, so gather with the camera that the next Draw
		/// will use.
		/// </summary>
		public void Gather() { Gather(_camera); }
		public void GatherForBigMap() { Gather(_bigMapCamera); }
		/// <summary>
		/// Rebuilds this frame's overlays for the given camera: character and editor dots, quest
		/// markers, the hunter icon and the game camera's ground footprint. Which markers count as
		/// on-screen, and how large markers are, depend on the camera's position and height.
		/// </summary>
		public void Gather(Camera camera)
		{
			Session session = Session.Instance;
			Terrain terrain = Terrain.Instance;
			CharacterManager characterManager = session.CharacterManager;
			BuildingManager buildingManager = session.BuildingManager;
			CommunityManager communityManager = session.CommunityManager;
			StoryManager storyManager = session.StoryManager;

			// Dots are rebuilt from scratch on each call, while their vertex storage is kept.
			_dotCount = 0;

			// Character dots are grown by 1.65 units on each side. DrawBigMap uses the same margin
			// when outlining a hovered character.
			float extra = 1.65f;

			Color col;

			foreach (Character c in characterManager.Characters)
			{
				col = c.MapColor;
				// A MapColor with alpha 0 hides the character from the map.
				if (col.A == 0)
					continue;

				AddDot(c.GetBoundingBox(), col, extra);
			}


			// Spawn points and trigger zones appear only in the editor, drawn at their exact size.
			if (session.Editor)
			{
				foreach (AmbientEnemySpawnPoint ambientEnemySpawnPoint in communityManager.AmbientEnemySpawnPoints)
					AddDot(ambientEnemySpawnPoint.GetBoundingBox(), ambientEnemySpawnPoint.GetColor(), 0);
				foreach (TriggerZone tz in storyManager.TriggerZones)
					AddDot(tz.GetBoundingBox(), Color.DarkSalmon, 0);
			}

			float qdMarkerSize = 6;
			Vector3 pos;

			// Visible ground rectangle. With the 90° field of view, the vertical half-extent
			// equals the camera height and the horizontal half-extent is height × aspect. Example:
			// height 64 and aspect 1.5 give X within camera X ± 96 and Z within camera Z ± 64.
			float viewportHeight = camera.Pos.Y;
			float viewportHalfHeight = viewportHeight * camera.AspectRatio;
			float minX = camera.Pos.X - viewportHalfHeight;
			float maxX = camera.Pos.X + viewportHalfHeight;
			float minZ = camera.Pos.Z - viewportHeight;
			float maxZ = camera.Pos.Z + viewportHeight;

			_questDestCount = 0;
			_offscreenQuestDestCount = 0;

			foreach (QuestDestination qd in StoryManager.Instance.CurrentQuestDestinationMarkers)
			{
				if (qd.Target == null)
					continue;

				// Big-map markers scale with height, which keeps their on-screen size steady; at
				// height 256 with MaxHeight 512 the half-size is 24. Minimap markers stay at 6.
				qdMarkerSize = camera == _bigMapCamera ? 48 * camera.Pos.Y / MaxHeight : 6;

				pos = qd.Target.GetQuestDestinationMarkerPos();
				pos.Y = 0;
				// Targets outside the visible rectangle get an arrow at its edge instead of a
				// square.
				if (pos.X < minX || pos.X > maxX || pos.Z < minZ || pos.Z > maxZ)
				{
					if (_offscreenQuestDestCount < MaxQuestDestCount)
					{
						// centerPos is the nearest point of the visible rectangle to the target.
						// The direction from it to the target has nonzero length because the
						// target lies outside.
						Vector2 centerPos = new Vector2(MathHelper.Clamp(pos.X, minX, maxX), MathHelper.Clamp(pos.Z, minZ, maxZ));
						Vector2 directionOffset = Vector2.Normalize(pos.ToXZ() - centerPos) * qdMarkerSize * 2;
						// The quad runs back from centerPos 2 × size into the view, along the
						// direction to the target, and is 2 × size wide, since normal is half the
						// offset turned by 90°. Its v = 1 side lies on the edge.
						Vector2 normal = new Vector2(directionOffset.Y, -directionOffset.X) * 0.5f;
						int index = _offscreenQuestDestCount * 6;
						_offscreenQuestDestVertices[index + 0] = new VertexPositionTexture((centerPos + normal).ToX0Y(), new Vector2(1, 1));
						_offscreenQuestDestVertices[index + 1] = new VertexPositionTexture((centerPos - normal).ToX0Y(), new Vector2(0, 1));
						_offscreenQuestDestVertices[index + 2] = new VertexPositionTexture((centerPos - directionOffset + normal).ToX0Y(), new Vector2(1, 0));
						_offscreenQuestDestVertices[index + 3] = new VertexPositionTexture((centerPos - normal).ToX0Y(), new Vector2(0, 1));
						_offscreenQuestDestVertices[index + 4] = new VertexPositionTexture((centerPos - directionOffset - normal).ToX0Y(), new Vector2(0, 0));
						_offscreenQuestDestVertices[index + 5] = new VertexPositionTexture((centerPos - directionOffset + normal).ToX0Y(), new Vector2(1, 0));
						_offscreenQuestDestCount++;
					}
				}
				else
				{
					if (_questDestCount < MaxQuestDestCount)
					{
						int index = _questDestCount * 6;
						// A square of half-size qdMarkerSize centred on the target, built as two
						// triangles.
						_questDestVertices[index + 0] = new VertexPositionTexture(pos + new Vector3(qdMarkerSize, 0, qdMarkerSize), new Vector2(1, 1));
						_questDestVertices[index + 1] = new VertexPositionTexture(pos + new Vector3(-qdMarkerSize, 0, qdMarkerSize), new Vector2(0, 1));
						_questDestVertices[index + 2] = new VertexPositionTexture(pos + new Vector3(qdMarkerSize, 0, -qdMarkerSize), new Vector2(1, 0));
						_questDestVertices[index + 3] = new VertexPositionTexture(pos + new Vector3(-qdMarkerSize, 0, qdMarkerSize), new Vector2(0, 1));
						_questDestVertices[index + 4] = new VertexPositionTexture(pos + new Vector3(-qdMarkerSize, 0, -qdMarkerSize), new Vector2(0, 0));
						_questDestVertices[index + 5] = new VertexPositionTexture(pos + new Vector3(qdMarkerSize, 0, -qdMarkerSize), new Vector2(1, 0));
						_questDestCount++;
					}
				}
			}

			_hunterIcon = null;
			_hunterIconOffscreen = false;
			Community hunters = session.CommunityManager.Hunters;
			// Only the first squad's leader is tracked, and only when that squad has members.
			if (hunters != null && hunters.Squads.Count > 0 && hunters.Squads[0].Members.Count > 0)
			{
				// Zombie hunters are shown until all are dead, and looter hunters until all are
				// dead or zombies. Any other community type gets no icon.
				switch (hunters.CommunityType)
				{
					case CommunityType.HunterZombie:
						if (!hunters.AreAllMembersDead())
							_hunterIcon = HunterZombieIcon;
						break;
					case CommunityType.HunterLooter:
						if (!hunters.AreAllMembersDeadOrZombie())
							_hunterIcon = HunterLooterIcon;
						break;
				}
				if (_hunterIcon != null)
				{
					pos = hunters.Squads[0].GetLeader().Position;
					// Example: height 64 with MaxHeight 512 gives a half-size of 16 + 10 × 0.125 =
					// 17.25 units.
					float marker = HunterIconExtentsAbs + HunterIconExtentsRel * camera.Pos.Y / MaxHeight;
					pos.Y = 0;
					_hunterIconVertices[0] = new VertexPositionTexture(pos + new Vector3(marker, 0, marker), new Vector2(1, 1));
					_hunterIconVertices[1] = new VertexPositionTexture(pos + new Vector3(-marker, 0, marker), new Vector2(0, 1));
					_hunterIconVertices[2] = new VertexPositionTexture(pos + new Vector3(marker, 0, -marker), new Vector2(1, 0));
					_hunterIconVertices[3] = new VertexPositionTexture(pos + new Vector3(-marker, 0, marker), new Vector2(0, 1));
					_hunterIconVertices[4] = new VertexPositionTexture(pos + new Vector3(-marker, 0, -marker), new Vector2(0, 0));
					_hunterIconVertices[5] = new VertexPositionTexture(pos + new Vector3(marker, 0, -marker), new Vector2(1, 0));
				}
			}

			GameCamera gameCamera = session.GameCamera;
			// Traces the game camera's view onto the ground. Each corner is where the ground plane
			// at focus height meets two adjacent side planes of the frustum.
			BoundingFrustum frustum = gameCamera.Camera.Frustum;
			Plane groundPlane = new Plane(Vector3.Up, -gameCamera.Focus.Y);

			var intLeftBottom = MathUtil.GetPlaneIntersection(groundPlane, frustum.Bottom, frustum.Left);
			var intLeftTop = MathUtil.GetPlaneIntersection(groundPlane, frustum.Left, frustum.Top);
			var intRightTop = MathUtil.GetPlaneIntersection(groundPlane, frustum.Top, frustum.Right);
			var intRightBottom = MathUtil.GetPlaneIntersection(groundPlane, frustum.Right, frustum.Bottom);

			// Width of the outline band in world units; it grows with map camera height. Example:
			// the minimap at height 64 with MaxHeight 512 gives 1 + 0.125 × 9 = 2.125.
			float offset = 1 + camera.Pos.Y / MaxHeight * (camera == _bigMapCamera ? 3 : 9);

			// Subtracting offset from D moves each side plane offset units along its normal. The
			// shifted planes give the outer edge of the band.
			Plane leftPlane = new Plane(frustum.Left.Normal, frustum.Left.D - offset);
			Plane rightPlane = new Plane(frustum.Right.Normal, frustum.Right.D - offset);
			Plane topPlane = new Plane(frustum.Top.Normal, frustum.Top.D - offset);
			Plane bottomPlane = new Plane(frustum.Bottom.Normal, frustum.Bottom.D - offset);

			var intLeftBottomOffs = MathUtil.GetPlaneIntersection(groundPlane, bottomPlane, leftPlane);
			var intLeftTopOffs = MathUtil.GetPlaneIntersection(groundPlane, leftPlane, topPlane);
			var intRightTopOffs = MathUtil.GetPlaneIntersection(groundPlane, topPlane, rightPlane);
			var intRightBottomOffs = MathUtil.GetPlaneIntersection(groundPlane, rightPlane, bottomPlane);

			// If any intersection fails, the footprint vertices from the last successful call are
			// kept.
			if (intLeftBottom.HasValue && intLeftTop.HasValue && intRightTop.HasValue && intRightBottom.HasValue &&
				intLeftBottomOffs.HasValue && intLeftTopOffs.HasValue && intRightTopOffs.HasValue && intRightBottomOffs.HasValue)
			{
				float lxExt = (intLeftTop.Value - intLeftBottom.Value).Length();
				float lzExt = (intLeftTopOffs.Value - intLeftBottomOffs.Value).Length();
				// Caps the outer band's side length at the inner side length plus 2.5 × offset,
				// measured on the left edge. Both outer far corners are then moved along their
				// sides to that length, and the right edge reuses the left edge's lengths.
				// Example: inner 100, offset 2 and outer 130 give 105.
				float lExt = Math.Min(lxExt + offset * 2.5f, lzExt);
				intLeftTopOffs = intLeftBottomOffs + (intLeftTopOffs.Value - intLeftBottomOffs.Value) / lzExt * lExt;
				intRightTopOffs = intRightBottomOffs + (intRightTopOffs.Value - intRightBottomOffs.Value) / lzExt * lExt;

				_frustumVertices[0].Position = intLeftBottom.Value;
				_frustumVertices[1].Position = intLeftBottomOffs.Value;
				_frustumVertices[2].Position = intLeftTop.Value;
				_frustumVertices[3].Position = intLeftTopOffs.Value;
				_frustumVertices[4].Position = intRightTop.Value;
				_frustumVertices[5].Position = intRightTopOffs.Value;
				_frustumVertices[6].Position = intRightBottom.Value;
				_frustumVertices[7].Position = intRightBottomOffs.Value;

				// Flattens every vertex onto y = 0, where the map quad lies, whatever the focus
				// height.
				for (int i = 0; i < 8; i++)
					_frustumVertices[i].Position.Y = 0;
			}
		}

		/// <summary>
		/// Clears hover and drag state, so the next visit to the map page starts fresh.
		/// </summary>
		public void OnExitMapPage()
		{
			HoverWidget = null;
			HoverObject = null;
			BigMapClicking = false;
		}
		public void Draw(GraphicsDevice graphicsDevice) { Draw(graphicsDevice, _camera); }
		/// <summary>
		/// Hashed key for the uninvestigated-prop text, passed to GameImpl.Translate.
		/// </summary>
		static int HUD_NotInvestigated = StringUtil.JenkinsHash("HUD_NotInvestigated");
		/// <summary>
		/// Draws the big map with its own camera, then picks the object nearest the cursor,
		/// outlines it and shows a tooltip, and finally draws the cursor. GatherForBigMap should
		/// run first so the overlays match this camera.
		/// </summary>
		public void DrawBigMap(GraphicsDevice graphicsDevice, Viewport viewport)
		{
			Draw(graphicsDevice, _bigMapCamera);

			viewport = new Viewport(new Rectangle(0, 0, viewport.Width, viewport.Height));
			Terrain terrain = Terrain.Instance;
			Vector3 pos = GetPosInWorldFromPosInViewport(_bigMapCamera, viewport, BigMapCursorPosX, BigMapCursorPosY);
			TerrainCoord tile = terrain.GetTileCoordForPos(pos);
			// Objects are searched in a square of ±hoverRange tiles around the cursor tile
			// (truncated to whole tiles), then filtered by true distance. At height 256 the range
			// is 51.2.
			float hoverRange = _bigMapCamera.Pos.Y * HoverRangeFactor;
			float closestDistSq = hoverRange * hoverRange;
			BasicModelObject closestObject = null;

			terrain.GetObjectsInRect(tile - new TerrainCoord((int)hoverRange, (int)hoverRange), tile + new TerrainCoord((int)hoverRange, (int)hoverRange), _objects);
			foreach (TileObject obj in _objects)
			{
				BasicModelObject bmo = obj as BasicModelObject;
				// Objects with no inventory capacity, or still under construction, cannot be
				// hovered.
				if (bmo == null || bmo.GetMaxInventoryWeight() == 0 || bmo.GetUnderConstructionInfo() != null)
					continue;
				Character character = bmo as Character;
				Building building = bmo as Building;
				if (character != null)
				{
					Color mapColor = character.MapColor;
					if (mapColor.A == 0)
						continue;
				}
				else
				{
					bool hasInhabitants = false;
					if (building != null)
					{
						for (int i = 0; i < building.Inhabitants.Length; ++i)
						{
							if (building.Inhabitants[i] == null) continue;
							if (building.Inhabitants[i].MapColor.A != 0)
							{
								hasInhabitants = true;
								break;
							}
						}
					}
					
					// Objects with no visible inhabitant stay hidden while fog of war is on and
					// none of their corner tiles is explored.
					if (!hasInhabitants && FogOfWar.DebugFogOfWarEnabled && !terrain.FogOfWar.IsAnyTileInRectCornersExplored(bmo.GetMinTile(), bmo.GetMaxTile()))
						continue;
				}

				float distSq = (pos.ToXZ() - bmo.PosXZ).LengthSquared();
				if (distSq < closestDistSq)
				{
					// Buildings whose first inhabitant slot is external and occupied are never
					// picked. Any other candidate replaces the current best only when it is
					// strictly nearer.
					if (building == null || building.GetInhabitantSlotDefs().Length <= 0 || !building.GetInhabitantSlotDefs()[0].External || building.Inhabitants[0] == null)
					{
						closestObject = bmo;
						closestDistSq = distSq;
					}
				}
			}
			// Cleared after use, so the shared static list holds no objects between calls.
			_objects.Clear();
	
			GameImpl gameImpl = GameImpl.Instance;
			SpriteBatch spriteBatch = GameImpl.Instance.SpriteBatch;
			spriteBatch.Begin();
			if (closestObject != null)
			{
				BoundingBox b = closestObject.GetBoundingBox();
				float extra = closestObject is Character ? 1.65f : 0;

				// Projects the box's min and max ground corners to pixels. Because the camera's up
				// vector is -Z, min Z lands at the top of the rectangle.
				Vector2 topLeft = viewport.Project(new Vector3(b.Min.X - extra, 0, b.Min.Z - extra), _bigMapCamera.Proj, _bigMapCamera.View, Matrix.Identity).ToXY();
				Vector2 bottomRight = viewport.Project(new Vector3(b.Max.X + extra, 0, b.Max.Z + extra), _bigMapCamera.Proj, _bigMapCamera.View, Matrix.Identity).ToXY();
				int borderWidth = 2;
				// Draws a thicker black outline first, then a white one 1 px larger on each side
				// over it.
				Widget.DrawRectOutline(spriteBatch, new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)(bottomRight.X - topLeft.X), (int)(bottomRight.Y - topLeft.Y)), Color.Black, borderWidth + 2);
				Widget.DrawRectOutline(spriteBatch, new Rectangle((int)topLeft.X - 1, (int)topLeft.Y - 1, (int)(bottomRight.X - topLeft.X) + 2, (int)(bottomRight.Y - topLeft.Y) + 2), Color.White, borderWidth);

				// The tooltip is rebuilt only when the hovered object changes. Otherwise the
				// cached widget is only repositioned and drawn.
				if (HoverObject != closestObject)
				{
					HoverObject = closestObject;
					HoverWidget = new WidgetContainer(new Vector2(HoverWidgetWidth * gameImpl.OldCoordinateConverter, 0));
					HoverWidget.Style = Widget.StyleType.OutlineAndBackground;

					float bigIcon = gameImpl.OldCoordinateConverter * 64;
					float smallIcon = gameImpl.OldCoordinateConverter * 32;
					float x = Widget.DefaultSpacing;
					// y accumulates the content height as rows are added, and becomes the widget's
					// height at the end.
					float y = Widget.DefaultSpacing;
					WidgetCharacterIcon icon = new WidgetCharacterIcon(HoverObject, new Vector2(bigIcon, bigIcon));
					icon.OutlineCol = Color.White;
					icon.LocalOffset = new Vector2(x, y);
					HoverWidget.AddChild(icon);

					StringBuilder displayName = new StringBuilder(50);
					HoverObject.BuildDisplayName(displayName, false);
					WidgetText widget = new WidgetText(displayName, Widget.StyleType.Default);
					widget.MaxWidth = HoverWidget.Size.X - Widget.DefaultSpacing * 2 - bigIcon - Widget.DefaultSpacing;
					widget.LocalOffset = new Vector2(x + bigIcon + Widget.DefaultSpacing, y);
					HoverWidget.AddChild(widget);
					y += widget.Size.Y + Widget.SmallSpacing;

					StringBuilder subText = new StringBuilder(50);
					HoverObject.BuildSubDisplayName(subText);
					// A single space ensures the subtitle row is never built from an empty string.
					if (subText.Length == 0)
						subText.Append(' ');
					WidgetText subWidget = new WidgetText(subText, Widget.StyleType.Default);
					subWidget.MaxWidth = HoverWidget.Size.X - Widget.DefaultSpacing * 2 - bigIcon - Widget.DefaultSpacing;
					subWidget.LocalOffset = new Vector2(x + bigIcon + Widget.DefaultSpacing, y);
					HoverWidget.AddChild(subWidget);
					y += subWidget.Size.Y + Widget.DefaultSpacing;

					Building hoverBuilding = HoverObject as Building;
					if (hoverBuilding != null && hoverBuilding.GetInhabitantCount() > 0)
					{
						WidgetImage separator = new WidgetImage(Widget.White, new Vector2(HoverWidget.Size.X - Widget.DefaultSpacing * 2, 1));
						separator.LocalOffset = new Vector2(x, y);
						HoverWidget.AddChild(separator);
						y += separator.Size.Y + Widget.DefaultSpacing;
						for (int i = 0; i < hoverBuilding.Inhabitants.Length; ++i)
						{
							Character character = hoverBuilding.Inhabitants[i];
							if (character != null)
							{
								WidgetCharacterIcon charIcon = new WidgetCharacterIcon(character, new Vector2(smallIcon, smallIcon));
								charIcon.OutlineCol = Color.White;
								charIcon.LocalOffset = new Vector2(x, y);
								HoverWidget.AddChild(charIcon);
								StringBuilder name = new StringBuilder(100);
								character.BuildDisplayName(name, false);
								WidgetText charText = new WidgetText(name, Widget.StyleType.Default);
								charText.MaxWidth = HoverWidget.Size.X - Widget.DefaultSpacing * 2 - smallIcon - Widget.DefaultSpacing;
								charText.LocalOffset = new Vector2(x + smallIcon + Widget.DefaultSpacing, y);
								HoverWidget.AddChild(charText);
								y += charText.Size.Y + Widget.DefaultSpacing;
							}
						}
					}

					EquipmentContainer inventory = HoverObject.GetInventory();
					// Inventory details are shown for objects with no community, for the player's
					// community and for fully dead or zombie communities. They are also shown in
					// the editor, or when viewing info on anyone is allowed.
					Community community = HoverObject.GetCommunity();
					// Hide enemy inventory's detail.
					if (community == null || community == Session.Instance.CommunityManager.PlayerCommunity || community.AreAllMembersDeadOrZombie() || Session.Instance.Editor || InfoScreen.AllowViewInfoOnAnyone)
					{
						WidgetImage separator = new WidgetImage(Widget.White, new Vector2(HoverWidget.Size.X - Widget.DefaultSpacing * 2, 1));
						separator.LocalOffset = new Vector2(x, y);
						HoverWidget.AddChild(separator);
						y += separator.Size.Y + Widget.DefaultSpacing;

						Prop prop = HoverObject as Prop;
						// Uninvestigated props hide their contents only while fog of war is on and
						// neither the editor nor view-anyone mode applies.
						if (prop != null && !prop.Investigated && !Session.Instance.Editor && !InfoScreen.AllowViewInfoOnAnyone && FogOfWar.DebugFogOfWarEnabled)
						{
							WidgetText withText = new WidgetText(GameImpl.Translate(HUD_NotInvestigated), Widget.StyleType.Default);
							withText.MaxWidth = HoverWidget.Size.X - Widget.DefaultSpacing * 2;
							withText.LocalOffset = new Vector2(x, y);
							HoverWidget.AddChild(withText);
							y += withText.Size.Y + Widget.DefaultSpacing;
						}
						else if (inventory.Count == 0)
						{
							WidgetText withText = new WidgetText(GameImpl.Translate(EquipmentWidget.HUD_Empty), Widget.StyleType.Default);
							withText.MaxWidth = HoverWidget.Size.X - Widget.DefaultSpacing * 2;
							withText.LocalOffset = new Vector2(x, y);
							HoverWidget.AddChild(withText);
							y += withText.Size.Y + Widget.DefaultSpacing;
						}
						else
						{
							for (int i = 0; i < inventory.Count; i++)
							{
								Equipment equipment = inventory.GetItem(i);
								int stackCount = equipment.Amount;
								// Items that cannot be combined are listed once per game object
								// type, at the first index of that type, with the count of every
								// item of that type. Example: knives at indices 2, 4 and 5 give
								// one row at index 2 with x3, and indices 4 and 5 are skipped.
								if (!equipment.CanBeCombined())
								{
									// Check there's no identical ones before this one, to avoid 'With x6' x6.
									bool identicalFound = false;
									int stackSeparateCount = 0;
									for (int j = 0; j < inventory.Count; j++)
									{
										Equipment iterEquip = inventory.GetItem(j);
										if (iterEquip.GetGameObjectType() == equipment.GetGameObjectType())
										{
											if (j < i)
											{
												identicalFound = true;
												break;
											}
											stackSeparateCount++;
										}
									}
									if (identicalFound)
										continue;
									stackCount = stackSeparateCount;
								}
								
								WidgetImage widgetIcon = new WidgetImage(equipment.Icon, new Vector2(smallIcon, smallIcon));
								widgetIcon.OutlineCol = Color.White;
								widgetIcon.LocalOffset = new Vector2(x, y);
								HoverWidget.AddChild(widgetIcon);
								StringBuilder name = new StringBuilder(100);
								equipment.BuildDisplayName(name, false);
								// Ammo always shows its count, even x1.
								if (stackCount > 1 || equipment is Ammo)
								{
									name.Append(' ');
									name.Append('(');
									name.Append('x');
									name.AppendWithoutGarbage(stackCount);
									name.Append(')');
								}
								WidgetText text = new WidgetText(name, Widget.StyleType.Default);
								text.MaxWidth = HoverWidget.Size.X - Widget.DefaultSpacing * 2 - smallIcon - Widget.DefaultSpacing;
								text.LocalOffset = new Vector2(x + smallIcon + Widget.DefaultSpacing, y);
								HoverWidget.AddChild(text);
								y += text.Size.Y + Widget.DefaultSpacing;
							}
						}
					}

					HoverWidget.Size.Y = y;
				}
				// Placed 64 px to the right of the cursor and vertically centred on it. It flips
				// to the left side if it would cross the right edge. It is then kept inside the
				// bottom edge and the top edge, with the top check last.
				HoverWidget.LocalOffset = new Vector2(BigMapCursorPosX + 64, BigMapCursorPosY - HoverWidget.Size.Y * 0.5f);

				if (HoverWidget.LocalOffset.X + HoverWidget.Size.X >= viewport.Width)
					HoverWidget.LocalOffset.X = BigMapCursorPosX - 64 - HoverWidget.Size.X;
				if (HoverWidget.LocalOffset.Y + HoverWidget.Size.Y >= viewport.Height)
					HoverWidget.LocalOffset.Y = viewport.Height - HoverWidget.Size.Y;
				if (HoverWidget.LocalOffset.Y < 0)
					HoverWidget.LocalOffset.Y = 0;

				HoverWidget.Draw(spriteBatch, Vector2.Zero, Color.White);
			}
			else
			{
				HoverObject = null;
				HoverWidget = null;
			}

			// The cursor is drawn last so it sits above the tooltip, centred on the cursor point.
			spriteBatch.Draw(Cursor.CursorSelect, new Rectangle((int)BigMapCursorPosX - cursor_size / 2, (int)BigMapCursorPosY - cursor_size / 2, cursor_size, cursor_size), Color.White);
			
			spriteBatch.End();
		}
		/// <summary>
		/// Draws the map for the given camera with depth testing off, so later draws cover earlier
		/// ones. The order is terrain, dots, hunter icon, quest squares, off-screen arrows, then
		/// the footprint band and its outline. Blending switches to alpha only around the textured
		/// icons and is restored to opaque after each.
		/// </summary>
		public void Draw(GraphicsDevice graphicsDevice, Camera camera)
		{
			Terrain terrain = Terrain.Instance;

			graphicsDevice.BlendState = BlendState.Opaque;
			graphicsDevice.DepthStencilState = DepthStencilState.None;

			_effect.WorldViewProj.SetValue(camera.ViewProj);
			// When fog of war is disabled, the all-visible texture is used so the whole map shows.
			_effect.FogOfWar.SetValue(FogOfWar.DebugFogOfWarEnabled ? terrain.FogOfWar.Tex : terrain.FogOfWar.AllVisibleTex);
			// Packs terrain size, half size and reciprocal size into one vector for the shader.
			_effect.TerrainSize.SetValue(new Vector3(terrain.Size, terrain.HalfSize, 1.0f / terrain.Size));		
			_effect.TerrainPass.Apply();
			// Four strip vertices give the two triangles of the terrain quad.
			graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _terrainVertices, 0, 2);

			_effect.DotPass.Apply();
			if (_dotCount > 0)
				graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _dotVertices, 0, _dotCount * 4, _dotIndices, 0, _dotCount * 2);

			if (_hunterIcon != null)
			{
				DynamicGeometry.Effect.WorldViewProj.SetValue(camera.ViewProj);
				DynamicGeometry.Effect.Tex.SetValue(_hunterIcon);
				DynamicGeometry.Effect.Col.SetValue(_hunterIconOffscreen ? new Vector4(0.5f, 0.5f, 0.5f, 1) : new Vector4(1, 1, 1, 1));
				DynamicGeometry.Effect.PassCol.Apply();

				graphicsDevice.BlendState = BlendState.AlphaBlend;
				graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, _hunterIconVertices, 0, 2);
				graphicsDevice.BlendState = BlendState.Opaque;
			}

			if (_questDestCount > 0)
			{
				DynamicGeometry.Effect.WorldViewProj.SetValue(camera.ViewProj);
				DynamicGeometry.Effect.Tex.SetValue(Widget.QuestDestination);
				DynamicGeometry.Effect.Pass.Apply();

				graphicsDevice.BlendState = BlendState.AlphaBlend;
				graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, _questDestVertices, 0, _questDestCount * 2);
				graphicsDevice.BlendState = BlendState.Opaque;
			}

			if (_offscreenQuestDestCount > 0)
			{
				DynamicGeometry.Effect.WorldViewProj.SetValue(camera.ViewProj);
				DynamicGeometry.Effect.Tex.SetValue(QuestDestination.ArrowTex);
				DynamicGeometry.Effect.Pass.Apply();

				graphicsDevice.BlendState = BlendState.AlphaBlend;
				graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, _offscreenQuestDestVertices, 0, _offscreenQuestDestCount * 2);
				graphicsDevice.BlendState = BlendState.Opaque;
			}

			_effect.FrustumPass.Apply();
			// Eight strip triangles from ten indices close the band around the footprint.
			graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleStrip, _frustumVertices, 0, 8, _frustumTriIndices, 0, 8);

			_effect.FrustumOutlinePass.Apply();
			// Eight lines from sixteen indices draw the inner and outer loops.
			graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.LineList, _frustumVertices, 0, 8, _frustumLineIndices, 0, 8);
		}
	}
}
