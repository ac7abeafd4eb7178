/*
 * A one-tile plant prop, created by Spawn, which records the session time and then calls Init. It
 * always draws the safflower model, tilting it away from an overlapping visible character, and
 * draws double-sided before restoring counter-clockwise culling. When it is loaded from saved
 * data, it clears the grass on its tile.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using CoreLib;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	public class Safflower : SingleTileProp
	{
		/// <summary>
		/// Hashed key used to look up the translated display name.
		/// </summary>
		private static int PROP_Safflower = "PROP_Safflower".JenkinsHash();

		private TimeSpan _plantedTime;
		/// <summary>
		/// Tilt in degrees at a push force of 1.
		/// </summary>
		private static float MaxPushAngle = 30f;

		public override GameObjectType GetGameObjectType() { return GameObjectType.Safflower; }

		public override float GetHeight() { return 1; }

		public Safflower()
		{

		}

		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);

			// Serialised after the base fields, so saving and loading must keep this order.
			reflector.Add(ref _plantedTime);

			if (reflector.IsDeserialising)
			{
				// Runs only on load; the tile is passed as both ends of the range, so only this
				// one tile is cleared.
				Terrain.Instance.ClearGrass_Unsafe(_tile, _tile);
			}
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(PROP_Safflower));
		}

		public static Safflower Spawn(TerrainCoord tile)
		{
			Safflower s = new Safflower();
			s._tile = tile;

			// Set before Init so that the object is fully set up when initialisation runs.
			s._plantedTime = Session.Instance.Time;

			s.Init();
			return s;
		}

		public bool IsGrown()
		{
			return true;
		}

		public override bool IsImpassable(Character requester, RouteOption options, TerrainCoord tile, CompressedTerrainCoord from)
		{
			// Unlike the base, which always blocks, this blocks a route only when IgnoreFences is
			// set.
			return (options & RouteOption.IgnoreFences) != 0;
		}

		public override float? Raycast(Ray ray, RaycastFlags flags, ref Vector3 normal, ref Bone bone, ref Vector3 hitPosInBoneSpace, Character source, TileObject target)
		{
			// Only bounding-box raycasts can hit; a query flagged Accurate alone returns null
			// here, unlike in the base class.
			if ((flags & RaycastFlags.BoundingBox) != 0)
			{
				return ray.Intersects(GetBoundingBox());
			}

			return null;
		}

		public override BasicModelWrapper Model
		{
			get
			{
				if (!IsGrown())
				{
					return Maize.MaizeModel[0];
				}

				return Maize.SafflowerModel;
			}
		}

		public override bool HasTransparentStuff()
		{
			// Because IsGrown returns true, DrawTransparentStuff is requested for every safflower.
			return IsGrown();
		}

		public override Matrix ModelWorld
		{
			get
			{
				Vector3 pos = this.Position;
				Vector2 pushDir;
				float pushForce;
				// Applies scale, FBX conversion, facing yaw, push tilt and translation in that
				// order; a push force of 0.5 tilts by 15 degrees about the axis to the right of
				// the push direction in the XZ plane.
				if (Terrain.Instance.GetForceFromOverlappingVisibleCharacter(Tile, pos, out pushDir, out pushForce))
				{
					return Matrix.CreateScale(GetScale()) * BasicModelObject.FBXToModelSpaceTransform
						* Matrix.CreateRotationY(GetFacingAngleRad())
						* Matrix.CreateFromAxisAngle(pushDir.RightNormal().ToX0Y(), pushForce * MathHelper.ToRadians(MaxPushAngle))
						* Matrix.CreateTranslation(pos);
				}
				else
					return base.ModelWorld;
			}
		}

		public override void Draw(ref DrawParams drawParams)
		{
			// Disables culling so both faces of thin geometry show, then sets CullCounterClockwise
			// afterwards.
			drawParams.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
			Matrix world = this.ModelWorld;
			Model.Draw(ref drawParams, ref world, null);
			drawParams.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
		}

		public override void DrawTransparentStuff(ref DrawParams drawParams)
		{
			drawParams.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
			// Tests depth but does not write it, so transparent parts do not hide what is drawn
			// after them.
			drawParams.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
			drawParams.GraphicsDevice.BlendState = MyStateObjects.NonPremultipliedNoAlpha;
 
			Matrix world = this.ModelWorld;
			Model.DrawTransparentStuff(ref drawParams, ref world, null);

			drawParams.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
		}

		public override void DrawForShadowMap(GraphicsDevice graphicsDevice, Camera camera)
		{
			// The shadow pass is also double-sided, so the shadows match the visible faces.
			graphicsDevice.RasterizerState = RasterizerState.CullNone;

			Matrix world = this.ModelWorld;
			Model.DrawModelForShadowMap(graphicsDevice, camera, ref world);

			graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
		}
	}
}
