using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// A perspective camera whose view volume is not centred on its axis; the bounds are given on
	/// the near plane.
	/// </summary>
	public class OffCentrePerspectiveCamera : Camera
	{
		public OffCentrePerspectiveCamera(float left, float right, float bottom, float top, float near, float far)
		{
			this.AspectRatio = (right - left) / (top - bottom);
			this.Near = near;
			this.Far = far;
			this.Proj = Matrix.CreatePerspectiveOffCenter(left, right, bottom, top, near, far);
			this.UpdateMatrices();
		}
	}
}
