using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Where a prop was hit: the world position (repairers walk to the nearest one) and the
	/// inverse of the burn decal's transform, in the model's space, that draws the scorch mark.
	/// </summary>
	public struct DamagePoint : IReflectable
	{
		public Vector3 Pos;
		public Matrix InvDecalTransform;

		public DamagePoint(Vector3 pos, Matrix invDecalTransform)
		{
			Pos = pos;
			InvDecalTransform = invDecalTransform;
		}

		public void Reflect(Reflector reflector)
		{
			reflector.Add(ref Pos);
			reflector.Add(ref InvDecalTransform);
		}
	}
}
