using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// One tile of fence. Each fence looks at its four neighbours and picks the model of its
	/// family that joins up with the fences (and gates of its type) beside it on the same level,
	/// turned to fit: a lone post, an end, a straight run, a corner, a T or a cross. Fences belong
	/// to the community that built them, enclose areas and can be burned or blown apart.
	/// </summary>
	public abstract class BaseFence : FixedSingleTileObject
	{
		public static BasicModelWrapper[] FenceModels;
		public static BasicModelWrapper[] CorrugatedFenceModels;
		public static BasicModelWrapper[] PicketFenceModels;

		/// <summary>
		/// Terrain height step between fence levels: fences on different levels do not join.
		/// </summary>
		private static float LevelHeight = 2.0f;
		private static float FenceHeight = 1.5f;

		private Community _community;
		private FenceModelType _modelType = FenceModelType.FencePost;
		/// <summary>
		/// Turn of the model about the vertical axis, radians.
		/// </summary>
		private float _angle;

		/// <summary>
		/// Loads one model per FenceModelType for each fence family, e.g. Models\Fence\FencePost_NE.
		/// </summary>
		public static void LoadFenceContent(GraphicsDevice graphicsDevice, ContentManager content)
		{
			FenceModels = LoadFenceModels(graphicsDevice, content, "Models\\Fence\\");
			CorrugatedFenceModels = LoadFenceModels(graphicsDevice, content, "Models\\CorrugatedFence\\");
			PicketFenceModels = LoadFenceModels(graphicsDevice, content, "Models\\PicketFence\\");
		}

		private static BasicModelWrapper[] LoadFenceModels(GraphicsDevice graphicsDevice, ContentManager content, string folder)
		{
			BasicModelWrapper[] models = new BasicModelWrapper[(int)FenceModelType.Count];
			for (int i = 0; i < models.Length; ++i)
				models[i] = new BasicModelWrapper(graphicsDevice, content, folder + ((FenceModelType)i).ToString(), false);
			return models;
		}

		/// <summary>
		/// The models belong to the content manager, which unloads them; only the references are
		/// dropped here.
		/// </summary>
		public static void UnloadFenceContent()
		{
			FenceModels = null;
			CorrugatedFenceModels = null;
			PicketFenceModels = null;
		}

		/// <summary>
		/// The family of models this fence is drawn with.
		/// </summary>
		public abstract BasicModelWrapper[] GetFenceModels();

		public BasicModelWrapper Model
		{
			get
			{
				BasicModelWrapper[] models = GetFenceModels();
				return models != null ? models[(int)_modelType] : null;
			}
		}

		public Matrix ModelWorld
		{
			get { return BasicModelObject.FBXToModelSpaceTransform * Matrix.CreateRotationY(_angle) * Matrix.CreateTranslation(Position); }
		}

		public override float GetHeight()
		{
			return FenceHeight;
		}

		#region Levels and neighbours

		public static int CalcLevel(TerrainCoord tile)
		{
			return (int)Math.Floor(Terrain.Instance.GetTileMinHeight(tile.X, tile.Y) / LevelHeight);
		}

		public int CalcLevel()
		{
			return CalcLevel(_tile);
		}

		/// <summary>
		/// Has the fence of the given type on that tile (if any) pick its model again.
		/// </summary>
		public static void RecalcFenceAt(Terrain terrain, int x, int y, GameObjectType fenceType)
		{
			if (!terrain.IsTileOutsideBounds(x, y))
				terrain.RecalcFence(x, y, fenceType);
		}

		/// <summary>
		/// Has the fences of this type around this one pick their models again.
		/// </summary>
		public void RecalcNeighbours()
		{
			Terrain terrain = Terrain.Instance;
			GameObjectType fenceType = GetGameObjectType();
			RecalcFenceAt(terrain, _tile.X, _tile.Y - 1, fenceType);
			RecalcFenceAt(terrain, _tile.X + 1, _tile.Y, fenceType);
			RecalcFenceAt(terrain, _tile.X, _tile.Y + 1, fenceType);
			RecalcFenceAt(terrain, _tile.X - 1, _tile.Y, fenceType);
		}

		/// <summary>
		/// Picks the model and turn from the neighbours that join up (north is the tile at y - 1).
		/// The models are made for the north side: FencePost_N reaches north, FencePost_NE north and
		/// east, FencePost_NES all but west, Fence_NS/FencePost_NS run north to south (the run
		/// alternates panel and post); each is turned by quarter turns, north to east first.
		/// </summary>
		public void UpdateModelAndAngle()
		{
			Terrain terrain = Terrain.Instance;
			int level = CalcLevel();
			GameObjectType fenceType = GetGameObjectType();

			bool[] joins = new bool[4];
			joins[0] = terrain.IsFence(_tile.X, _tile.Y - 1, level, fenceType, true);
			joins[1] = terrain.IsFence(_tile.X + 1, _tile.Y, level, fenceType, false);
			joins[2] = terrain.IsFence(_tile.X, _tile.Y + 1, level, fenceType, true);
			joins[3] = terrain.IsFence(_tile.X - 1, _tile.Y, level, fenceType, false);

			int count = 0;
			for (int i = 0; i < 4; ++i)
			{
				if (joins[i])
					count++;
			}

			int turns = 0;
			switch (count)
			{
				case 0:
					_modelType = FenceModelType.FencePost;
					break;

				case 1:
					_modelType = FenceModelType.FencePost_N;
					turns = Array.IndexOf(joins, true);
					break;

				case 2:
					if (joins[0] == joins[2])
					{
						// A straight run: posts on every other tile.
						_modelType = ((_tile.X + _tile.Y) & 1) == 0 ? FenceModelType.FencePost_NS : FenceModelType.Fence_NS;
						turns = joins[0] ? 0 : 1;
					}
					else
					{
						_modelType = FenceModelType.FencePost_NE;
						// The corner turned so its first arm is the join whose clockwise neighbour
						// also joins.
						for (int i = 0; i < 4; ++i)
						{
							if (joins[i] && joins[(i + 1) % 4])
								turns = i;
						}
					}
					break;

				case 3:
					_modelType = FenceModelType.FencePost_NES;
					// The missing side is west in the model; turned so it matches.
					turns = (Array.IndexOf(joins, false) + 1) % 4;
					break;

				default:
					_modelType = FenceModelType.FencePost_NESW;
					break;
			}

			_angle = -turns * MathHelper.PiOver2;
		}

		#endregion

		#region Ownership

		public void SetCommunity(Community community)
		{
			_community = community;
		}

		public override Community GetCommunity()
		{
			return _community;
		}

		public override bool CanEncloseAnArea()
		{
			return true;
		}

		#endregion

		#region Damage

		public override bool IsFlammable()
		{
			return true;
		}

		public override bool IsExplosionProof()
		{
			return false;
		}

		public override ResourceType GetRepairResourceType()
		{
			return ResourceType.Wood;
		}

		public override float GetRepairResourceNeeded()
		{
			return 0.25f;
		}

		public override float OnExplosionImpact(Character source, TileObject intendedTarget, Vector3 centre, float damage, float damageRadius, bool fromFoundations)
		{
			if (IsExplosionProof() && !fromFoundations)
				return 0.0f;
			return TakeDamageFrom(centre, damage, damageRadius);
		}

		public override float OnBurned(Character source, TileObject intendedTarget, Vector3 centre, float damage, float damageRadius)
		{
			if (!IsFlammable())
				return 0.0f;
			return TakeDamageFrom(centre, damage, damageRadius);
		}

		/// <summary>
		/// Damage falls off with distance from the centre to the fence; a fence that reaches its
		/// maximum damage is gone, and the fences beside it close up their ends.
		/// </summary>
		private float TakeDamageFrom(Vector3 centre, float damage, float damageRadius)
		{
			if (!InTerrain || GetMaxDamage() <= 0.0f)
				return 0.0f;

			BoundingBox box = GetBoundingBox();
			float distance = (Vector3.Clamp(centre, box.Min, box.Max) - centre).Length();
			float hitVal = 1.0f - distance / damageRadius;
			if (hitVal <= 0.0f)
				return 0.0f;

			damage *= (float)Math.Sqrt(hitVal);
			_damage = Math.Min(_damage + damage, GetMaxDamage());

			if (_damage >= GetMaxDamage())
			{
				Delete();
				RecalcNeighbours();
			}

			return damage;
		}

		#endregion

		#region Path finding and ray casts

		/// <summary>
		/// A fence blocks, except to route planning that ignores defences it could burn or blow
		/// through.
		/// </summary>
		public override bool IsImpassable(Character requester, int options, TerrainCoord tile, CompressedTerrainCoord from)
		{
			if ((options & (int)ImpassableOptions.IgnoreFlammableDefences) != 0 && IsFlammable())
				return false;
			if ((options & (int)ImpassableOptions.IgnoreExplodableDefences) != 0 && !IsExplosionProof())
				return false;
			return true;
		}

		/// <summary>
		/// Fences answer ray casts asking for fence boxes or meshes; wire fences only when fence
		/// wire is asked for too, and construction sites only when those are.
		/// </summary>
		public override float? Raycast(Ray ray, int flags, ref Vector3 normal, ref Bone bone, ref Vector3 hitPosInBoneSpace, Character source, TileObject target)
		{
			if (_underConstructionInfo != null && (flags & (int)RayCastFlags.FencesUnderConstruction) == 0)
				return null;
			if (GetGameObjectType() == GameObjectType.Fence && (flags & (int)RayCastFlags.IncludeFenceWire) == 0)
				return null;

			if ((flags & (int)RayCastFlags.FenceBoundingBoxes) != 0)
				return ray.Intersects(GetBoundingBox());

			if ((flags & (int)RayCastFlags.FenceMeshes) != 0)
			{
				if (!ray.Intersects(GetBoundingBox()).HasValue)
					return null;

				Matrix world = ModelWorld;
				if (_underConstructionInfo != null)
					return _underConstructionInfo.Raycast(this, ray, ref world, ref normal);

				BasicModelWrapper model = Model;
				if (model == null)
					return null;
				return model.Raycast(ray, ref world, true, ref normal);
			}

			return null;
		}

		#endregion

		#region Drawing

		public override void Draw(ref DrawParams drawParams)
		{
			Matrix world = ModelWorld;
			if (_underConstructionInfo != null)
			{
				_underConstructionInfo.Draw(this, ref drawParams, ref world);
				return;
			}

			BasicModelWrapper model = Model;
			if (model != null)
				model.Draw(ref drawParams, ref world, null);
		}

		public override void DrawForShadowMap(GraphicsDevice graphicsDevice, Camera camera)
		{
			Matrix world = ModelWorld;
			if (_underConstructionInfo != null)
			{
				_underConstructionInfo.DrawForShadowMap(this, graphicsDevice, camera, ref world);
				return;
			}

			BasicModelWrapper model = Model;
			if (model != null)
				model.DrawModelForShadowMap(graphicsDevice, camera, ref world);
		}

		public override void DrawAsTransparent(ref DrawParams drawParams, Vector4 col)
		{
			BasicModelWrapper model = Model;
			if (model == null)
				return;

			Matrix world = ModelWorld;
			model.DrawAsTransparent(ref drawParams, ref world, null, col);
		}

		public override void DrawTransparentStuff(ref DrawParams drawParams)
		{
			BasicModelWrapper model = Model;
			if (model == null || _underConstructionInfo != null)
				return;

			Matrix world = ModelWorld;
			model.DrawTransparentStuff(ref drawParams, ref world, null);
		}

		#endregion

		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);

			reflector.Add<Community>(ref _community);
			reflector.Add(ref _modelType);
			reflector.Add(ref _angle);
		}
	}
}
