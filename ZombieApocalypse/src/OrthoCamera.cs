using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	public class OrthoCamera : Camera
	{
		public OrthoCamera(float width, float height, float near, float far)
		{
			this.SetOrtho(width, height, near, far);
		}

		public void SetOrtho(float width, float height, float near, float far)
		{
			// Derived from the view size. For example, 1280 by 720 gives about 1.78.
			this.AspectRatio = width / height;
			this.Near = near;
			this.Far = far;
			this.Proj = Matrix.CreateOrthographic(width, height, near, far);
			this.UpdateMatrices();
		}
	}
}
