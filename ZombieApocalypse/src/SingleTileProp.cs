/*
 * Base for props fixed to one tile, with shared vegetation models that LoadPropContent loads once.
 * Each instance derives its scale and facing from a hash of its tile, so the same tile always gets
 * the same look without storing either value. ModelWorld combines these with the position and
 * drives raycasting, normal, shadow and transparent drawing through Model. The base Model returns
 * null, so a subclass must supply one before any of these calls.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using CoreLib;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ZombieApocalypse
{
	public abstract class SingleTileProp : FixedSingleTileObject
	{
		/// <summary>
		/// Margin added beyond half the bounding-box diagonal.
		/// </summary>
		private const float PipFocusDist = 3f;

		public static BasicModelWrapper BarrelCactusModel;
		public static BasicModelWrapper PearCactusModel;
		public static BasicModelWrapper SaguaroCactusModel;
		public static BasicModelWrapper YuccaWhippleiModel;

		/// <summary>
		/// Must run before any prop that uses these models is drawn or raycast.
		/// </summary>
		public static void LoadPropContent(GraphicsDevice graphicsDevice, ContentManager content)
		{
			BarrelCactusModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Vegetation\\BarrelCactus", true);
			PearCactusModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Vegetation\\PearCactus", true);
			SaguaroCactusModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Vegetation\\SaguaroCactus", true);
			YuccaWhippleiModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Vegetation\\YuccaWhipplei", false);
		}

		public static void UnloadPropContent()
		{

		}

		public virtual BasicModelWrapper Model
		{
			get { return null; }
		}

		public virtual float MinScale { get { return 0.75f; } }
		public virtual float MaxScale { get { return 1.25f; } }
		/// <summary>
		/// Hash mod 1000 picks a step of 0.001 across the range; with a remainder of 500 and the
		/// defaults, 0.75 + 0.5 * 0.5 gives 1.0, and the result never reaches MaxScale.
		/// </summary>
		public float GetScale() { return MinScale + (MathUtil.JenkinsHash((uint)_tile.GetHashCode()) % 1000) * 0.001f * (MaxScale - MinScale); }
		/// <summary>
		/// Cast to int before the modulo, so a large hash turns negative and gives an angle between
		/// -359 and 359 degrees; it is still a valid yaw.
		/// </summary>
		public float GetFacingAngleRad() { return MathHelper.ToRadians((int)MathUtil.JenkinsHash((uint)_tile.GetHashCode()) % 360); }

		public Matrix World
		{
			// Yaw then translation, with no scale.
			get { return Matrix.CreateRotationY(GetFacingAngleRad()) * Matrix.CreateTranslation(Position); }
		}

		public virtual Matrix ModelWorld
		{
			// Scales first, then converts from FBX space, then applies the facing and the
			// position.
			get { return Matrix.CreateScale(GetScale()) * BasicModelObject.FBXToModelSpaceTransform * World; }
		}

		public virtual float GetPipFocusDist()
		{
			BoundingBox bb = GetBoundingBox();
			// A box with a diagonal of 3 gives 1.5 + 3 = 4.5.
			return ((bb.Max - bb.Min).Length() * 0.5f) + PipFocusDist;
		}

		public override bool IsImpassable(Character requester, RouteOption options, TerrainCoord tile, CompressedTerrainCoord from)
		{
			// By default a prop blocks every route through its tile.
			return true;
		}

		public override float? Raycast(Ray ray, RaycastFlags flags, ref Vector3 normal, ref Bone bone, ref Vector3 hitPosInBoneSpace, Character source, TileObject target)
		{
			if ((flags & RaycastFlags.BoundingBox) != 0)
			{
				return ray.Intersects(GetBoundingBox());
			}
			else if ((flags & RaycastFlags.Accurate) != 0)
			{
				// A cheap box test comes first; the mesh raycast runs only when the box is hit.
				if (ray.Intersects(GetBoundingBox()).HasValue)
				{
					Matrix world = this.ModelWorld;
					return Model.Raycast(ray, ref world, false, ref normal);
				}
			}

			return null;
		}

		public override void Draw(ref DrawParams drawParams)
		{
			Matrix world = this.ModelWorld;
			Model.Draw(ref drawParams, ref world, null);
		}

		public override void DrawForShadowMap(GraphicsDevice graphicsDevice, Camera camera)
		{
			Matrix world = this.ModelWorld;
			Model.DrawModelForShadowMap(graphicsDevice, camera, ref world);
		}

		public override void DrawAsTransparent(ref DrawParams drawParams, Vector4 col)
		{
			// Restores normal depth writing before drawing with the colour passed in.
			drawParams.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			drawParams.GraphicsDevice.BlendState = MyStateObjects.NonPremultipliedNoAlpha;

			Matrix world = this.ModelWorld;
			Model.DrawAsTransparent(ref drawParams, ref world, null, col);
		}
	}


}
