using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A view and projection. LookAt places the camera; the derived classes set the projection.
	/// View, Proj, ViewProj and Frustum are kept up to date after every change.
	/// </summary>
	public abstract class Camera
	{
		public Vector3 Pos;
		public Vector3 Forward = Vector3.Forward;
		public Vector3 Right = Vector3.Right;
		public Vector3 Up = Vector3.Up;
		public Matrix View = Matrix.Identity;
		public Matrix Proj = Matrix.Identity;
		public Matrix ViewProj = Matrix.Identity;
		public BoundingFrustum Frustum = new BoundingFrustum(Matrix.Identity);
		public float Near;
		public float Far;
		public float AspectRatio = 1f;

		public void LookAt(Vector3 pos, Vector3 target, Vector3 up)
		{
			this.Pos = pos;
			this.View = Matrix.CreateLookAt(pos, target, up);
			// The inverse of the view holds the camera's axes in world space.
			Matrix world = Matrix.Invert(this.View);
			this.Forward = world.Forward;
			this.Right = world.Right;
			this.Up = world.Up;
			this.UpdateMatrices();
		}

		protected void UpdateMatrices()
		{
			this.ViewProj = this.View * this.Proj;
			this.Frustum.Matrix = this.ViewProj;
		}

		/// <summary>
		/// The position in pixels of the main viewport.
		/// </summary>
		public Vector2 GetScreenPos(Vector3 worldPos)
		{
			Vector3 screen = Session.MainViewport.Project(worldPos, this.Proj, this.View, Matrix.Identity);
			return new Vector2(screen.X, screen.Y);
		}

		/// <summary>
		/// The depth after projection, 0 at the near plane and 1 at the far one.
		/// </summary>
		public float GetScreenZ(Vector3 worldPos)
		{
			Vector4 clip = Vector4.Transform(new Vector4(worldPos, 1f), this.ViewProj);
			return clip.Z / clip.W;
		}
	}
}
