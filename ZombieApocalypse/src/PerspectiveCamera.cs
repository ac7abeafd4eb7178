using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	public class PerspectiveCamera : Camera
	{
		public PerspectiveCamera(float fov, float aspectRatio, float near, float far)
		{
			this.SetPerspective(fov, aspectRatio, near, far);
		}

		public void SetPerspective(float fov, float aspectRatio, float near, float far)
		{
			this.AspectRatio = aspectRatio;
			this.Near = near;
			this.Far = far;
			// fov is in radians. Near must be above zero and below far, or
			// CreatePerspectiveFieldOfView throws.
			this.Proj = Matrix.CreatePerspectiveFieldOfView(fov, aspectRatio, near, far);
			this.UpdateMatrices();
		}

		/// <summary>
		/// Moves the camera and keeps the direction it looks in.
		/// </summary>
		public void SetPosition(Vector3 pos)
		{
			// Forward and Up are read before LookAt rebuilds the matrices from them.
			this.LookAt(pos, pos + this.Forward, this.Up);
		}
	}
}
