using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Small maths helpers: random numbers, clamping and stepping, angles, intersections and
	/// conversions between the XZ ground plane and 3D.
	///
	/// Angles are facing angles about Y as used by Matrix.CreateRotationY: angle 0 faces -Z, and
	/// the ground direction (x, z) has the angle atan2(-x, -z).
	/// </summary>
	public static class MathUtil
	{
		#region Random numbers
		/// <summary>
		/// Shared by the update threads, so it is the thread-safe shared generator.
		/// </summary>
		public static Random Rand = Random.Shared;

		/// <summary>
		/// A float in [0, 1).
		/// </summary>
		public static float RandomFloat()
		{
			return (float)Rand.NextDouble();
		}

		/// <summary>
		/// True with the given probability (0 = never, 1 = always).
		/// </summary>
		public static bool RandomChoice(float probability)
		{
			return RandomFloat() < probability;
		}

		/// <summary>
		/// A vector with each component in [-1, 1).
		/// </summary>
		public static Vector3 RandomVec3()
		{
			return new Vector3(RandomFloat() * 2f - 1f, RandomFloat() * 2f - 1f, RandomFloat() * 2f - 1f);
		}

		/// <summary>
		/// One of count numbered texts: the translation of prefix + "_" + n, n in [0, count).
		/// </summary>
		public static string RandomTranslatedString(string prefix, int count)
		{
			return GameImpl.Translate(prefix + "_" + Rand.Next(count));
		}

		/// <summary>
		/// Bob Jenkins' 32-bit integer hash: scatters nearby keys (e.g. tile coordinates) to
		/// unrelated values, for stable per-tile variation.
		/// </summary>
		public static uint JenkinsHash(uint key)
		{
			unchecked
			{
				key = (key + 0x7ed55d16) + (key << 12);
				key = (key ^ 0xc761c23c) ^ (key >> 19);
				key = (key + 0x165667b1) + (key << 5);
				key = (key + 0xd3a2646c) ^ (key << 9);
				key = (key + 0xfd7046c5) + (key << 3);
				key = (key ^ 0xb55a4f09) ^ (key >> 16);
				return key;
			}
		}
		#endregion

		#region Scalars
		public static int Clamp(int v, int min, int max)
		{
			return (v < min) ? min : ((v > max) ? max : v);
		}

		public static float Square(float v)
		{
			return v * v;
		}

		public static float Min(float a, float b, float c, float d)
		{
			return Math.Min(Math.Min(a, b), Math.Min(c, d));
		}

		public static float Max(float a, float b, float c, float d)
		{
			return Math.Max(Math.Max(a, b), Math.Max(c, d));
		}

		/// <summary>
		/// Moves current towards target by at most amount, without passing it.
		/// </summary>
		public static float Delt(float current, float target, float amount)
		{
			if (current < target)
				return Math.Min(current + amount, target);
			return Math.Max(current - amount, target);
		}
		#endregion

		#region Interpolation
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			return a + (b - a) * t;
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return a + (b - a) * t;
		}

		public static Color Lerp(Color a, Color b, float t)
		{
			return Color.Lerp(a, b, t);
		}

		/// <summary>
		/// Blends two rigid transforms (e.g. animation bones): rotations are slerped, scales and
		/// translations lerped.
		/// </summary>
		public static Matrix Slerp(Matrix a, Matrix b, float t)
		{
			Vector3 scaleA, scaleB, posA, posB;
			Quaternion rotA, rotB;
			if (!a.Decompose(out scaleA, out rotA, out posA) || !b.Decompose(out scaleB, out rotB, out posB))
				return Matrix.Lerp(a, b, t);

			return Matrix.CreateScale(Vector3.Lerp(scaleA, scaleB, t))
				* Matrix.CreateFromQuaternion(Quaternion.Slerp(rotA, rotB, t))
				* Matrix.CreateTranslation(Vector3.Lerp(posA, posB, t));
		}

		public static Vector2 Floor(Vector2 v)
		{
			return new Vector2((float)Math.Floor(v.X), (float)Math.Floor(v.Y));
		}

		public static Vector4 Floor(Vector4 v)
		{
			return new Vector4((float)Math.Floor(v.X), (float)Math.Floor(v.Y), (float)Math.Floor(v.Z), (float)Math.Floor(v.W));
		}
		#endregion

		#region Angles
		/// <summary>
		/// a - b wrapped into [-pi, pi]: the signed turn from b to a.
		/// </summary>
		public static float SignedAngleDiff(float a, float b)
		{
			float diff = (float)Math.IEEERemainder(a - b, MathHelper.TwoPi);
			return diff;
		}

		/// <summary>
		/// The size of the smallest turn between two angles, in [0, pi].
		/// </summary>
		public static float AngleDiff(float a, float b)
		{
			return Math.Abs(SignedAngleDiff(a, b));
		}

		/// <summary>
		/// Turns current towards target the short way round by at most step; returns target
		/// itself once it is within step.
		/// </summary>
		public static float AngleStep(float current, float target, float step)
		{
			float diff = SignedAngleDiff(target, current);
			if (Math.Abs(diff) <= step)
				return target;
			return current + Math.Sign(diff) * step;
		}

		public static float ClampAngleBetween0AndTwoPi(float a)
		{
			a %= MathHelper.TwoPi;
			if (a < 0f)
				a += MathHelper.TwoPi;
			return a;
		}

		/// <summary>
		/// The facing angle of a ground direction of length 1.
		/// </summary>
		public static float GetAngleFromNormalizedDir(Vector2 dir)
		{
			return (float)Math.Atan2(-dir.X, -dir.Y);
		}

		/// <summary>
		/// The facing angle of a ground direction, or defaultAngle for a (near) zero one.
		/// </summary>
		public static float GetAngleFromDir(Vector2 dir, float defaultAngle)
		{
			if (dir.LengthSquared() < 1e-8f)
				return defaultAngle;
			return (float)Math.Atan2(-dir.X, -dir.Y);
		}

		/// <summary>
		/// The facing angle from one position towards another over the ground, or defaultAngle
		/// when they are at the same place.
		/// </summary>
		public static float GetAngleTo(Vector3 from, Vector3 to, float defaultAngle)
		{
			return GetAngleFromDir(ToXZ(to - from), defaultAngle);
		}
		#endregion

		#region Vectors
		public static Vector2 SafeNormalize(Vector2 v, Vector2 fallback)
		{
			float lengthSquared = v.LengthSquared();
			if (lengthSquared < 1e-12f)
				return fallback;
			return v / (float)Math.Sqrt(lengthSquared);
		}

		public static Vector3 SafeNormalize(Vector3 v, Vector3 fallback)
		{
			float lengthSquared = v.LengthSquared();
			if (lengthSquared < 1e-12f)
				return fallback;
			return v / (float)Math.Sqrt(lengthSquared);
		}

		/// <summary>
		/// (x, y, z) to the ground-plane vector (x, z).
		/// </summary>
		public static Vector2 ToXZ(this Vector3 v)
		{
			return new Vector2(v.X, v.Z);
		}

		/// <summary>
		/// The ground-plane vector (x, z) at height y.
		/// </summary>
		public static Vector3 ToXZY(Vector2 xz, float y)
		{
			return new Vector3(xz.X, y, xz.Y);
		}

		/// <summary>
		/// The ground-plane vector (x, z) at height 0.
		/// </summary>
		public static Vector3 ToX0Y(this Vector2 v)
		{
			return new Vector3(v.X, 0f, v.Y);
		}

		public static Vector3 ToXY0(this Vector2 v)
		{
			return new Vector3(v.X, v.Y, 0f);
		}

		public static Vector2 ToXY(this Vector3 v)
		{
			return new Vector2(v.X, v.Y);
		}

		/// <summary>
		/// The perpendicular on the right-hand side, (y, -x): for (0, 1) it is (1, 0).
		/// </summary>
		public static Vector2 RightNormal(this Vector2 v)
		{
			return new Vector2(v.Y, -v.X);
		}
		#endregion

		#region Colours
		/// <summary>
		/// Multiplies the colours channel by channel.
		/// </summary>
		public static Color Modulate(this Color a, Color b)
		{
			return new Color(a.ToVector4() * b.ToVector4());
		}

		/// <summary>
		/// Scales only the alpha channel.
		/// </summary>
		public static Color ModulateAlpha(this Color c, float alpha)
		{
			return new Color(c.R, c.G, c.B, (byte)MathHelper.Clamp(c.A * alpha, 0f, 255f));
		}
		#endregion

		#region Tests and intersections
		/// <summary>
		/// Whether the point is inside the rectangle (left and top edges inclusive).
		/// </summary>
		public static bool Contains(Rectangle r, Vector2 p)
		{
			return p.X >= r.Left && p.X < r.Right && p.Y >= r.Top && p.Y < r.Bottom;
		}

		/// <summary>
		/// Whether a circle overlaps the rectangle min..max. If so, normal is the direction that
		/// pushes the circle out of the rectangle and penetration how far it must go.
		/// </summary>
		public static bool DoesCircleIntersectRect(Vector2 centre, float radius, Vector2 min, Vector2 max, out Vector2 normal, out float penetration)
		{
			Vector2 closest = Vector2.Clamp(centre, min, max);
			Vector2 diff = centre - closest;
			float distSquared = diff.LengthSquared();

			if (distSquared > 0f)
			{
				// centre outside the rectangle: push away from the nearest point on it
				if (distSquared >= radius * radius)
				{
					normal = Vector2.Zero;
					penetration = 0f;
					return false;
				}
				float dist = (float)Math.Sqrt(distSquared);
				normal = diff / dist;
				penetration = radius - dist;
				return true;
			}

			// centre inside the rectangle: push out through the nearest edge
			float left = centre.X - min.X;
			float right = max.X - centre.X;
			float top = centre.Y - min.Y;
			float bottom = max.Y - centre.Y;
			float nearest = Math.Min(Math.Min(left, right), Math.Min(top, bottom));
			if (nearest == left)
				normal = -Vector2.UnitX;
			else if (nearest == right)
				normal = Vector2.UnitX;
			else if (nearest == top)
				normal = -Vector2.UnitY;
			else
				normal = Vector2.UnitY;
			penetration = nearest + radius;
			return true;
		}

		/// <summary>
		/// Whether the line from origin to origin + dir crosses the rectangle min..max.
		/// </summary>
		public static bool DoesRayIntersectRect(Vector2 origin, Vector2 dir, Vector2 min, Vector2 max)
		{
			float tMin = 0f;
			float tMax = 1f;

			// slab test on each axis
			for (int axis = 0; axis < 2; ++axis)
			{
				float s = (axis == 0) ? origin.X : origin.Y;
				float d = (axis == 0) ? dir.X : dir.Y;
				float lo = (axis == 0) ? min.X : min.Y;
				float hi = (axis == 0) ? max.X : max.Y;

				if (Math.Abs(d) < 1e-8f)
				{
					if (s < lo || s > hi)
						return false;
				}
				else
				{
					float t0 = (lo - s) / d;
					float t1 = (hi - s) / d;
					if (t0 > t1)
					{
						float swap = t0;
						t0 = t1;
						t1 = swap;
					}
					tMin = Math.Max(tMin, t0);
					tMax = Math.Min(tMax, t1);
					if (tMin > tMax)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Squared distance from p to the segment a..b.
		/// </summary>
		public static float GetDistSqFromLineToPoint(Vector2 a, Vector2 b, Vector2 p)
		{
			Vector2 ab = b - a;
			float lengthSquared = ab.LengthSquared();
			float t = (lengthSquared > 0f) ? MathHelper.Clamp(Vector2.Dot(p - a, ab) / lengthSquared, 0f, 1f) : 0f;
			return Vector2.DistanceSquared(a + ab * t, p);
		}

		/// <summary>
		/// The point on the infinite line through origin along dir that is closest to p.
		/// </summary>
		public static Vector3 GetClosestPointOnRayToPoint(Vector3 origin, Vector3 dir, Vector3 p)
		{
			float lengthSquared = dir.LengthSquared();
			if (lengthSquared <= 0f)
				return origin;
			return origin + dir * (Vector3.Dot(p - origin, dir) / lengthSquared);
		}

		/// <summary>
		/// The point where three planes meet, or null when two of them are parallel.
		/// </summary>
		public static Vector3? GetPlaneIntersection(Plane a, Plane b, Plane c)
		{
			Vector3 bc = Vector3.Cross(b.Normal, c.Normal);
			float denom = Vector3.Dot(a.Normal, bc);
			if (Math.Abs(denom) < 1e-6f)
				return null;

			// planes are n.p + d = 0
			return (-a.D * bc - b.D * Vector3.Cross(c.Normal, a.Normal) - c.D * Vector3.Cross(a.Normal, b.Normal)) / denom;
		}

		/// <summary>
		/// Ray against a box given in the space that transform maps to the ray's space. Returns
		/// the distance along the ray (in units of ray.Direction), or null for a miss.
		/// </summary>
		public static float? IntersectsOBB(Ray ray, ref Matrix transform, BoundingBox box)
		{
			Ray local = InverseTransform(ray, ref transform);
			return local.Intersects(box);
		}

		/// <summary>
		/// Ray against triangle p0, p1, p2 (both sides). Returns the distance along the ray (in
		/// units of ray.Direction) and the barycentric u (towards p1) and v (towards p2), or
		/// null for a miss.
		/// </summary>
		public static float? IntersectsTriangle(Ray ray, Vector3 p0, Vector3 p1, Vector3 p2, ref float u, ref float v)
		{
			Vector3 edge1 = p1 - p0;
			Vector3 edge2 = p2 - p0;
			Vector3 pvec = Vector3.Cross(ray.Direction, edge2);
			float det = Vector3.Dot(edge1, pvec);
			if (Math.Abs(det) < 1e-10f)
				return null;

			float invDet = 1f / det;
			Vector3 tvec = ray.Position - p0;
			float hitU = Vector3.Dot(tvec, pvec) * invDet;
			if (hitU < 0f || hitU > 1f)
				return null;

			Vector3 qvec = Vector3.Cross(tvec, edge1);
			float hitV = Vector3.Dot(ray.Direction, qvec) * invDet;
			if (hitV < 0f || hitU + hitV > 1f)
				return null;

			float t = Vector3.Dot(edge2, qvec) * invDet;
			if (t < 0f)
				return null;

			u = hitU;
			v = hitV;
			return t;
		}

		/// <summary>
		/// Takes a ray into the space that m maps from, i.e. transforms it by the inverse of m.
		/// The direction is not renormalised, so distances along both rays are the same.
		/// </summary>
		public static Ray InverseTransform(Ray ray, ref Matrix m)
		{
			Matrix inverse = Matrix.Invert(m);
			return new Ray(Vector3.Transform(ray.Position, inverse), Vector3.TransformNormal(ray.Direction, inverse));
		}

		public static Vector3 InverseTransform(Vector3 v, ref Matrix m)
		{
			return Vector3.Transform(v, Matrix.Invert(m));
		}
		#endregion
	}
}
