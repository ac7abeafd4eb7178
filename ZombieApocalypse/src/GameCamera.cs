using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// The in-game camera. It orbits a focus point: in normal play the focus follows the
	/// controlled character; in fly-cam (command) mode the player moves the focus over the
	/// terrain. It holds the Camera that the renderers draw with.
	/// </summary>
	public class GameCamera
	{
		public static float RotationSensitivityMouseDefault = 0.005f;
		public static float RotationSensitivityMouseMin = 0.001f;
		public static float RotationSensitivityMouseMax = 0.02f;
		public static float RotationSensitivityMouse = RotationSensitivityMouseDefault;

		/// <summary>Radians per second when turning with keys or a stick.</summary>
		const float RotationSpeed = 2.0f;
		/// <summary>Units per second that the fly-cam focus moves, and with CommandMode_MoveFast.</summary>
		const float FlySpeed = 12.0f;
		const float FlySpeedFast = 40.0f;
		const float FollowDistance = 9.0f;
		const float FlyDistance = 24.0f;
		/// <summary>The angle the camera looks down at its focus.</summary>
		const float Pitch = 0.6f;
		/// <summary>How far the follow camera closes on its target each second (exponential).</summary>
		const float FollowRate = 8.0f;
		const float FieldOfView = MathHelper.PiOver4;

		public Camera Camera;
		public Vector3 Focus;
		public bool FlyCam;
		public float InputMoveHoriz;
		public float InputMoveVert;
		public float InputRotate;
		/// <summary>Frames spent moving the fly-cam at slow speed, for the move-fast hint.</summary>
		public int MoveSlowTimer;
		public bool WantTeleport;
		public Vector3 WantTeleportDest;

		float _yaw;
		float _distance = FollowDistance;
		bool _moveFast;
		bool _snap = true;

		public GameCamera()
		{
			this.Camera = new PerspectiveCamera(FieldOfView, Session.MainViewport.AspectRatio, 0.5f, 600f);
		}

		/// <summary>
		/// Switches between following the controlled character and fly-cam. With instant set the
		/// camera jumps to its new place instead of gliding there.
		/// </summary>
		public void SetFlyCamMode(bool fly, bool instant)
		{
			if (fly != this.FlyCam) {
				this.InputMoveHoriz = 0f;
				this.InputMoveVert = 0f;
				this.InputRotate = 0f;
				this.MoveSlowTimer = 0;
			}
			this.FlyCam = fly;
			this._snap = instant;
		}

		/// <summary>
		/// Moves the focus to pos at the next update.
		/// </summary>
		public void Teleport(Vector3 pos)
		{
			this.WantTeleport = true;
			this.WantTeleportDest = pos;
		}

		/// <summary>
		/// Reads the camera turning and, in fly-cam, the movement of the focus.
		/// </summary>
		public void HandleMovementInput(Input input)
		{
			this.InputRotate = input.GetAnalogueState(this.FlyCam ? InputFunction.CommandMode_RotateCameraRight : InputFunction.RotateCameraRight)
				- input.GetAnalogueState(this.FlyCam ? InputFunction.CommandMode_RotateCameraLeft : InputFunction.RotateCameraLeft);
			if (!this.FlyCam && input.IsMappedToMouseMovement(InputFunction.RotateCamera)) {
				// Mouse look (direct control only; in command mode the mouse points): the sideways
				// mouse movement in pixels turns the camera.
				float mouseDelta = input.CurrentMouseState.X - input.LastMouseState.X;
				this.InputRotate += mouseDelta * RotationSensitivityMouse * GameImpl.FramesPerSecondf / RotationSpeed;
			}
			if (this.FlyCam) {
				this.InputMoveHoriz = input.GetAnalogueState(InputFunction.MoveRight) - input.GetAnalogueState(InputFunction.MoveLeft);
				this.InputMoveVert = input.GetAnalogueState(InputFunction.MoveForward) - input.GetAnalogueState(InputFunction.MoveBackward);
				this._moveFast = input.IsPressed(InputFunction.CommandMode_MoveFast);

				// With the mouse, the cursor at an edge of the screen scrolls the view that way
				// (the cursor shows it with its Move* arrows).
				CursorState edge = CursorState.Invalid;
				if (!input.IsUsingPad && input.CursorInWindow && Cursor.GetScreenEdgeCursorState(input, ref edge)) {
					Vector2 scroll = GetScreenEdgeScroll(edge);
					this.InputMoveHoriz += scroll.X;
					this.InputMoveVert += scroll.Y;
				}
			}
		}

		/// <summary>
		/// The fly-cam movement (right, forward) for a screen-edge cursor state.
		/// </summary>
		static Vector2 GetScreenEdgeScroll(CursorState edge)
		{
			switch (edge) {
				case CursorState.MoveLeft: return new Vector2(-1f, 0f);
				case CursorState.MoveRight: return new Vector2(1f, 0f);
				case CursorState.MoveUp: return new Vector2(0f, 1f);
				case CursorState.MoveDown: return new Vector2(0f, -1f);
				case CursorState.MoveUpLeft: return new Vector2(-1f, 1f);
				case CursorState.MoveUpRight: return new Vector2(1f, 1f);
				case CursorState.MoveDownLeft: return new Vector2(-1f, -1f);
				case CursorState.MoveDownRight: return new Vector2(1f, -1f);
				default: return Vector2.Zero;
			}
		}

		public void Update(TimeSpan dt)
		{
			float seconds = (float)dt.TotalSeconds;
			Session session = Session.Instance;
			Terrain terrain = Terrain.Instance;

			this._yaw = MathHelper.WrapAngle(this._yaw + this.InputRotate * RotationSpeed * seconds);

			Vector3 wantFocus = this.Focus;
			if (this.WantTeleport) {
				wantFocus = this.WantTeleportDest;
				this.WantTeleport = false;
				this._snap = true;
			} else if (this.FlyCam) {
				Vector2 move = new Vector2(this.InputMoveHoriz, this.InputMoveVert);
				if (move.LengthSquared() > 1f) {
					move.Normalize();
				}
				float speed = this._moveFast ? FlySpeedFast : FlySpeed;
				// Forward and right along the ground, as the camera faces.
				Vector2 forward = new Vector2((float)Math.Sin(this._yaw), -(float)Math.Cos(this._yaw));
				Vector2 right = new Vector2(-forward.Y, forward.X);
				Vector2 delta = (right * move.X + forward * move.Y) * speed * seconds;
				wantFocus += new Vector3(delta.X, 0f, delta.Y);
				this.MoveSlowTimer = (move.LengthSquared() > 0f && !this._moveFast) ? this.MoveSlowTimer + 1 : 0;
			} else if (session.ControlledCharacter != null) {
				wantFocus = session.ControlledCharacter.Position + new Vector3(0f, 1.2f, 0f);
			}

			if (terrain != null) {
				// The focus stays over the terrain, on its surface in fly-cam.
				float half = terrain.HalfSize - 1f;
				wantFocus.X = MathHelper.Clamp(wantFocus.X, -half, half);
				wantFocus.Z = MathHelper.Clamp(wantFocus.Z, -half, half);
				if (this.FlyCam) {
					wantFocus.Y = terrain.ClampPosToSurface(wantFocus).Y;
				}
			}

			float wantDistance = this.FlyCam ? FlyDistance : FollowDistance;
			if (this._snap) {
				this.Focus = wantFocus;
				this._distance = wantDistance;
				this._snap = false;
			} else {
				float t = 1f - (float)Math.Exp(-FollowRate * seconds);
				this.Focus = Vector3.Lerp(this.Focus, wantFocus, this.FlyCam ? 1f : t);
				this._distance = MathHelper.Lerp(this._distance, wantDistance, t);
			}

			this.UpdateCamera();
		}

		void UpdateCamera()
		{
			Vector3 back = new Vector3(-(float)Math.Sin(this._yaw) * (float)Math.Cos(Pitch), (float)Math.Sin(Pitch), (float)Math.Cos(this._yaw) * (float)Math.Cos(Pitch));
			PerspectiveCamera camera = (PerspectiveCamera)this.Camera;
			camera.SetPerspective(FieldOfView, Session.MainViewport.AspectRatio, 0.5f, 600f);
			camera.LookAt(this.Focus + back * this._distance, this.Focus, Vector3.Up);
		}
	}
}
