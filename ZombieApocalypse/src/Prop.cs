using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A placed model that covers a rectangle of tiles: buildings, vehicles, signs, crates, wells,
	/// gates. It stands on its anchor Tile, turned in quarter turns by Orientation; its footprint
	/// is ExtentsMin to ExtentsMax (tile offsets from Tile before turning) and it is Height tall.
	/// A prop can belong to a community, holds an inventory, is investigated once the player has
	/// looked inside, and can be damaged: hits leave scorch marks (DamagePoints), and at its
	/// maximum damage it is destroyed, sinks into the ground in a cloud of dust and is removed.
	/// </summary>
	public abstract class Prop : BasicModelObject
	{
		public enum OrientationType
		{
			Deg0,
			Deg90,
			Deg180,
			Deg270,
		}

		#region Content

		public static BasicModelWrapper HumveeModel;
		public static BasicModelWrapper PoliceCarModel;
		public static BasicModelWrapper ArmouredTruckModel;
		public static BasicModelWrapper FordMustangModel;
		public static BasicModelWrapper PickupTruckModel;
		public static BasicModelWrapper BillboardModel;
		public static BasicModelWrapper BarrierModel;
		public static BasicModelWrapper GasPumpModel;
		public static BasicModelWrapper LampModel;
		public static BasicModelWrapper RoadSignSpeedLimitModel;
		public static BasicModelWrapper SandbagsModel;
		public static BasicModelWrapper ShootingTargetModel;
		public static BasicModelWrapper SignModel;
		public static BasicModelWrapper SignMcCoysModel;
		public static BasicModelWrapper SignFatNeilsModel;
		public static BasicModelWrapper SolarPanelModel;
		public static BasicModelWrapper SolarPanelFridgeModel;
		public static BasicModelWrapper SwingModel;
		public static BasicModelWrapper CrateModel;
		public static BasicModelWrapper TrashCanLargeModel;
		public static BasicModelWrapper TrashCanMediumModel;
		public static BasicModelWrapper TrashCanSmallModel;
		public static BasicModelWrapper WellModel;
		public static BasicModelWrapper BunkerRubbleModel;
		public static BasicModelWrapper FenceGateModel;
		public static BasicModelWrapper CorrugatedFenceGateModel;

		/// <summary>
		/// Render targets for prop icons; the game resets it when the device is reset.
		/// </summary>
		public static TexturePool PropIconPool;

		private const int PropIconSize = 128;
		private const int PropIconCount = 16;

		/// <summary>
		/// Loads every prop model. Street furniture and vehicles are in Models\Props, the
		/// buildable props (well, gates) and the bunker's rubble beside the buildings.
		/// </summary>
		public static void LoadPropContent(GraphicsDevice graphicsDevice, ContentManager content)
		{
			HumveeModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\Humvee", false);
			PoliceCarModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\PoliceCar", false);
			ArmouredTruckModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\ArmouredTruck", false);
			FordMustangModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\FordMustang", false);
			PickupTruckModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\PickupTruck", false);
			BillboardModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\Billboard", false);
			BarrierModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\Barrier", false);
			GasPumpModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\GasPump", false);
			LampModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\Lamp", false);
			RoadSignSpeedLimitModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\RoadSignSpeedLimit", false);
			SandbagsModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\Sandbags", false);
			ShootingTargetModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\ShootingTarget", false);
			SignModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\Sign", false);
			SignMcCoysModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\SignMcCoys", false);
			SignFatNeilsModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\SignFatNeils", false);
			SolarPanelModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\SolarPanel", false);
			SolarPanelFridgeModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\SolarPanelFridge", false);
			SwingModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\Swing", false);
			CrateModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\Crate", false);
			TrashCanLargeModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\TrashCanLarge", false);
			TrashCanMediumModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\TrashCanMedium", false);
			TrashCanSmallModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Props\\TrashCanSmall", false);
			WellModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Building\\Well", false);
			BunkerRubbleModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Building\\BunkerRubble", false);
			FenceGateModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Building\\FenceGate", false);
			CorrugatedFenceGateModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Building\\CorrugatedFenceGate", false);

			PropIconPool = new TexturePool(SurfaceFormat.Color, PropIconSize, PropIconCount);
		}

		/// <summary>
		/// The models belong to the content manager, which unloads them; the icon render targets
		/// are the prop code's own.
		/// </summary>
		public static void UnloadPropContent()
		{
			if (PropIconPool != null)
			{
				PropIconPool.Dispose();
				PropIconPool = null;
			}
		}

		#endregion

		#region Tuning

		/// <summary>
		/// Seconds a destroyed prop takes to sink away.
		/// </summary>
		private static float DemolitionDuration = 3.0f;
		private static int DemolitionSmokeParticlesPerUpdate = 2;
		/// <summary>
		/// Side of a scorch mark, in model units.
		/// </summary>
		private static float DamageDecalSize = 2.0f;
		/// <summary>
		/// Unowned props count as owned by the community of the nearest owned building within
		/// this many units.
		/// </summary>
		private static float OwnedAreaRadius = 16.0f;
		/// <summary>
		/// Keeps the bounding box's far edge inside the last footprint tile.
		/// </summary>
		private const float BoxEdgeInset = 0.001f;

		#endregion

		public OrientationType Orientation;
		public Community Community;
		public EquipmentContainer Inventory = new EquipmentContainer();
		public List<DamagePoint> DamagePoints = new List<DamagePoint>();
		public bool Investigated;

		protected bool _destroyed;

		/// <summary>
		/// Chosen texture variation per mesh name (see BasicModelWrapper.Variations).
		/// </summary>
		private Dictionary<string, int> _variations = new Dictionary<string, int>();

		private bool _demolishing;
		private float _demolitionTime;
		private DemolitionSmokeEffect _demolitionSmoke;

		public Prop()
		{
		}

		public bool Destroyed
		{
			get { return _destroyed; }
		}

		#region Footprint and placement

		/// <summary>
		/// Footprint corners as tile offsets from Tile, before the Orientation turn.
		/// </summary>
		public virtual TerrainCoord ExtentsMin
		{
			get { return new TerrainCoord(0, 0); }
		}

		public virtual TerrainCoord ExtentsMax
		{
			get { return new TerrainCoord(0, 0); }
		}

		public virtual float Height
		{
			get { return 1.0f; }
		}

		/// <summary>
		/// A quarter turn about the vertical axis per orientation step.
		/// </summary>
		public float GetFacingAngleRad()
		{
			return (int)Orientation * MathHelper.PiOver2;
		}

		/// <summary>
		/// The pivot: the centre of the anchor tile, on the ground.
		/// </summary>
		public Vector3 CalcWorldPos()
		{
			return Terrain.Instance.GetTileCentrePos(Tile);
		}

		/// <summary>
		/// Extra model transform (applied in the model's space before the placement), e.g. the
		/// slight random turn of parked cars.
		/// </summary>
		protected virtual Matrix GetCustomModelTransform()
		{
			return Matrix.Identity;
		}

		/// <summary>
		/// The footprint after the Orientation turn, as tile offsets from Tile. A local offset
		/// (x, y) is the point (x, 0, y) of the prop's own space, turned as the model is.
		/// </summary>
		public void GetRotatedExtents(out TerrainCoord min, out TerrainCoord max)
		{
			Matrix rotation = Matrix.CreateRotationY(GetFacingAngleRad());
			Vector3 a = Vector3.Transform(new Vector3(ExtentsMin.X, 0, ExtentsMin.Y), rotation);
			Vector3 b = Vector3.Transform(new Vector3(ExtentsMax.X, 0, ExtentsMax.Y), rotation);
			int ax = (int)Math.Round(a.X), az = (int)Math.Round(a.Z);
			int bx = (int)Math.Round(b.X), bz = (int)Math.Round(b.Z);
			min = new TerrainCoord(Math.Min(ax, bx), Math.Min(az, bz));
			max = new TerrainCoord(Math.Max(ax, bx), Math.Max(az, bz));
		}

		/// <summary>
		/// Places the model at the anchor tile with its turn and custom transform, and sets the
		/// bounding box over the turned footprint, from the ground at the pivot up to Height. The
		/// box decides the tiles (MinTile, MaxTile) the prop covers.
		/// </summary>
		public void UpdateWorldTransformAndBounds()
		{
			Terrain terrain = Terrain.Instance;
			Vector3 pos = CalcWorldPos();

			_world = Matrix.CreateRotationY(GetFacingAngleRad()) * Matrix.CreateTranslation(pos);
			_modelWorld = FBXToModelSpaceTransform * GetCustomModelTransform() * _world;

			TerrainCoord min, max;
			GetRotatedExtents(out min, out max);
			min += Tile;
			max += Tile;

			float half = terrain.HalfSize;
			Vector3 boxMin = new Vector3(min.X - half, pos.Y, min.Y - half);
			Vector3 boxMax = new Vector3(max.X + 1 - half - BoxEdgeInset, pos.Y + Height, max.Y + 1 - half - BoxEdgeInset);
			SetBoundingBox(new BoundingBox(boxMin, boxMax));
		}

		/// <summary>
		/// Moves a placement preview (not yet in the world) to a tile.
		/// </summary>
		public void SetTile(TerrainCoord tile)
		{
			Tile = tile;
			UpdateWorldTransformAndBounds();
		}

		public void RotateClockwise()
		{
			Orientation = (OrientationType)(((int)Orientation + 3) % 4);
			UpdateWorldTransformAndBounds();
		}

		public void RotateAnticlockwise()
		{
			Orientation = (OrientationType)(((int)Orientation + 1) % 4);
			UpdateWorldTransformAndBounds();
		}

		public override void OnTerrainHeightChanged()
		{
			UpdateWorldTransformAndBounds();
		}

		/// <summary>
		/// How far the picture-in-picture camera stands back: half the prop's size and a bit.
		/// </summary>
		public virtual float GetPipFocusDist()
		{
			BoundingBox box = GetBoundingBox();
			return (box.Max - box.Min).Length() * 0.5f + 3.0f;
		}

		#endregion

		#region Variations

		/// <summary>
		/// The texture variation chosen for a mesh; 0 (the model's own texture) when none was set.
		/// </summary>
		public int GetVariation(string name)
		{
			int variation;
			if (_variations.TryGetValue(name, out variation))
				return variation;
			return 0;
		}

		public void SetVariation(string name, int variation)
		{
			_variations[name] = variation;
		}

		#endregion

		#region Ownership and inventory

		public override void SetCommunity(Community community)
		{
			if (Community == community)
				return;

			if (Community != null)
				Community.Buildings.Remove(this);

			Community = community;

			if (Community != null && InTerrain && !Community.Buildings.Contains(this))
				Community.Buildings.Add(this);
		}

		public override Community GetCommunity()
		{
			return Community;
		}

		public override EquipmentContainer GetInventory()
		{
			return Inventory;
		}

		/// <summary>
		/// The owner, or for an unowned prop the owner of the nearest owned building within
		/// OwnedAreaRadius (the crates and cars about a settlement are taken as its own).
		/// </summary>
		public Community GetCommunityThatOwnsThisArea()
		{
			if (Community != null)
				return Community;

			Vector3 centre = GetBoundingBoxCentre();
			Community best = null;
			float bestDistSq = OwnedAreaRadius * OwnedAreaRadius;
			foreach (Prop prop in Session.Instance.BuildingManager.Buildings)
			{
				if (prop == this || prop.Community == null)
					continue;

				float distSq = MathUtil.ToXZ(prop.GetBoundingBoxCentre() - centre).LengthSquared();
				if (distSq <= bestDistSq)
				{
					best = prop.Community;
					bestDistSq = distSq;
				}
			}
			return best;
		}

		/// <summary>
		/// Crates in the world that the player has looked into, against all the crates.
		/// </summary>
		public static void GetNumCratesInvestigated(out int progress, out int required)
		{
			progress = 0;
			required = 0;
			foreach (Prop prop in Session.Instance.BuildingManager.Buildings)
			{
				if (prop is Crate)
				{
					required++;
					if (prop.Investigated)
						progress++;
				}
			}
		}

		#endregion

		#region Damage, destruction and demolition

		public override bool IsDestroyed()
		{
			return _destroyed;
		}

		/// <summary>
		/// Explosions damage what they reach unless it is explosion-proof; an explosion set in the
		/// foundations (sabotage) gets through anyway. Damage falls off with distance from the
		/// centre to the prop's box. Returns the damage done.
		/// </summary>
		public override float OnExplosionImpact(Character source, TileObject intendedTarget, Vector3 centre, float damage, float damageRadius, bool fromFoundations)
		{
			if (IsExplosionProof() && !fromFoundations)
				return 0.0f;

			return TakeDamageFrom(centre, damage, damageRadius, true);
		}

		/// <summary>
		/// Fire damages flammable props, falling off with distance like an explosion.
		/// </summary>
		public override float OnBurned(Character source, TileObject intendedTarget, Vector3 centre, float damage, float damageRadius)
		{
			if (!IsFlammable())
				return 0.0f;

			return TakeDamageFrom(centre, damage, damageRadius, false);
		}

		private float TakeDamageFrom(Vector3 centre, float damage, float damageRadius, bool fromImpact)
		{
			if (_destroyed || GetMaxDamage() <= 0.0f)
				return 0.0f;

			BoundingBox box = GetBoundingBox();
			Vector3 hitPos = Vector3.Clamp(centre, box.Min, box.Max);
			float distance = (hitPos - centre).Length();
			float hitVal = 1.0f - distance / damageRadius;
			if (hitVal <= 0.0f)
				return 0.0f;

			damage *= (float)Math.Sqrt(hitVal);
			TakeDamage(damage, hitPos, (hitPos - centre) * damage, fromImpact);
			return damage;
		}

		/// <summary>
		/// Adds damage and a scorch mark at hitPos. Reaching the maximum damage destroys the prop.
		/// </summary>
		public void TakeDamage(float damage, Vector3 hitPos, Vector3 force, bool fromImpact)
		{
			if (_destroyed)
				return;

			_damage = Math.Min(_damage + damage, GetMaxDamage());
			AddDamagePoint(hitPos);

			if (_damage >= GetMaxDamage())
				OnDestroyed(fromImpact, hitPos, force);
		}

		private void AddDamagePoint(Vector3 hitPos)
		{
			Vector3 modelPos = Vector3.Transform(hitPos, Matrix.Invert(_modelWorld));
			Matrix decal = Matrix.CreateScale(DamageDecalSize) * Matrix.CreateTranslation(modelPos - new Vector3(DamageDecalSize * 0.5f));
			DamagePoints.Add(new DamagePoint(hitPos, Matrix.Invert(decal)));
		}

		/// <summary>
		/// -1 when there is no damage point.
		/// </summary>
		public int FindDamagePointNearestPos(Vector3 pos)
		{
			int best = -1;
			float bestDistSq = float.MaxValue;
			for (int i = 0; i < DamagePoints.Count; ++i)
			{
				float distSq = Vector3.DistanceSquared(DamagePoints[i].Pos, pos);
				if (distSq < bestDistSq)
				{
					best = i;
					bestDistSq = distSq;
				}
			}
			return best;
		}

		/// <summary>
		/// Each repair mends the scorch mark nearest the repairer; a full repair clears them all.
		/// </summary>
		public override void RepairDamage(float amount, Vector3 pos)
		{
			base.RepairDamage(amount, pos);

			if (GetDamageFraction() <= 0.0f)
			{
				DamagePoints.Clear();
			}
			else
			{
				int index = FindDamagePointNearestPos(pos);
				if (index != -1)
					DamagePoints.RemoveAt(index);
			}
		}

		/// <summary>
		/// The prop is wrecked: it starts sinking away (see PropUpdate) and is removed at the end.
		/// </summary>
		public virtual void OnDestroyed(bool fromImpact, Vector3 hitPos, Vector3 force)
		{
			_destroyed = true;
			_demolishing = true;
			_demolitionTime = 0.0f;

			if (SoundManager.DemolitionSound != null)
				Session.Instance.SoundManager.PlaySound3D(SoundManager.DemolitionSound, GetBoundingBoxCentre());

			Session.Instance.BuildingManager.AddToObjectsThatNeedUpdating(this);
		}

		/// <summary>
		/// The prop has sunk away; it is taken out of the world at the next update.
		/// </summary>
		protected virtual void OnDemolitionFinished()
		{
			MarkForDeletion();
		}

		/// <summary>
		/// While demolishing, the model sinks by its height over DemolitionDuration and dust rises
		/// from the footprint.
		/// </summary>
		public override void PropUpdate(TimeSpan dt, ref bool stillNeedUpdating)
		{
			base.PropUpdate(dt, ref stillNeedUpdating);

			if (!_demolishing)
				return;

			_demolitionTime += (float)dt.TotalSeconds;
			float fraction = Math.Min(1.0f, _demolitionTime / DemolitionDuration);

			_modelWorld = FBXToModelSpaceTransform * GetCustomModelTransform() * _world * Matrix.CreateTranslation(0, -Height * fraction, 0);

			BoundingBox box = GetBoundingBox();
			if (_demolitionSmoke == null || !_demolitionSmoke.InTerrain)
				_demolitionSmoke = DemolitionSmokeEffect.Spawn(GetBoundingBoxCentre());
			for (int i = 0; i < DemolitionSmokeParticlesPerUpdate; ++i)
			{
				Vector3 pos = new Vector3(MathHelper.Lerp(box.Min.X, box.Max.X, MathUtil.RandomFloat()), box.Min.Y,
					MathHelper.Lerp(box.Min.Z, box.Max.Z, MathUtil.RandomFloat()));
				_demolitionSmoke.AddParticle(pos);
			}

			if (fraction >= 1.0f)
			{
				_demolishing = false;
				OnDemolitionFinished();
			}

			// Kept on the update list: still sinking, or marked for deletion, which the building
			// manager carries out on its next update.
			stillNeedUpdating = true;
		}

		#endregion

		#region Path finding and ray casts

		/// <summary>
		/// Nothing walks through a prop.
		/// </summary>
		public override bool IsImpassable(Character requester, int options, TerrainCoord tile, CompressedTerrainCoord from)
		{
			return true;
		}

		/// <summary>
		/// Buildings answer ray casts asking for building boxes or meshes. A construction site
		/// answers with its half-built model.
		/// </summary>
		public override float? Raycast(Ray ray, int flags, ref Vector3 normal, ref Bone bone, ref Vector3 hitPosInBoneSpace, Character source, TileObject target)
		{
			if ((flags & (int)RayCastFlags.BuildingBoundingBoxes) != 0)
				return ray.Intersects(GetBoundingBox());

			if ((flags & (int)RayCastFlags.BuildingMeshes) != 0)
				return RaycastModel(ray, ref normal);

			return null;
		}

		/// <summary>
		/// The ray against the model (or the half-built model of a construction site), tested
		/// against the bounding box first.
		/// </summary>
		protected float? RaycastModel(Ray ray, ref Vector3 normal)
		{
			if (!ray.Intersects(GetBoundingBox()).HasValue)
				return null;

			if (_underConstructionInfo != null)
				return _underConstructionInfo.Raycast(this, ray, ref _modelWorld, ref normal);

			BasicModelWrapper model = Model;
			if (model == null)
				return null;

			return model.Raycast(ray, ref _modelWorld, false, ref normal);
		}

		/// <summary>
		/// Props are solid, so like fences and cacti they close off an area.
		/// </summary>
		public override bool CanEncloseAnArea()
		{
			return true;
		}

		#endregion

		#region Drawing

		/// <summary>
		/// A construction site draws its cordon and half-built model. A finished prop draws its
		/// model with its chosen variations, its scorch marks, and over the windows of a building
		/// being taken over as many boarded-up windows as the capture has got through.
		/// </summary>
		public override void Draw(ref DrawParams drawParams)
		{
			if (_underConstructionInfo != null)
			{
				_underConstructionInfo.Draw(this, ref drawParams, ref _modelWorld);
				return;
			}

			BasicModelWrapper model = Model;
			if (model == null)
				return;

			model.Draw(ref drawParams, ref _modelWorld, _variations);

			if (DamagePoints.Count > 0)
			{
				drawParams.GraphicsDevice.BlendState = MyStateObjects.NonPremultipliedNoAlpha;
				for (int i = 0; i < DamagePoints.Count; i++)
					model.DrawDecal(ref drawParams, ref _modelWorld, DamagePoints[i].InvDecalTransform);
				drawParams.GraphicsDevice.BlendState = BlendState.Opaque;
			}

			int boardedWindows = (int)(GetCaptureFraction() * model.Windows.Count);
			for (int i = 0; i < boardedWindows && Building.BoardedUpWindowModel != null; i++)
			{
				Matrix windowWorld = model.Windows[i].Trans * _modelWorld;
				Building.BoardedUpWindowModel.Draw(ref drawParams, ref windowWorld, null);
			}
		}

		public override void DrawForShadowMap(GraphicsDevice graphicsDevice, Camera camera)
		{
			if (_underConstructionInfo != null)
			{
				_underConstructionInfo.DrawForShadowMap(this, graphicsDevice, camera, ref _modelWorld);
				return;
			}

			base.DrawForShadowMap(graphicsDevice, camera);
		}

		public override void DrawAsTransparent(ref DrawParams drawParams, Vector4 col)
		{
			BasicModelWrapper model = Model;
			if (model != null)
				model.DrawAsTransparent(ref drawParams, ref _modelWorld, _variations, col);
		}

		public override bool HasTransparentStuff()
		{
			BasicModelWrapper model = Model;
			if (model == null || _underConstructionInfo != null)
				return false;

			for (int i = 0; i < model.PartWrappers.Count; ++i)
			{
				if (model.PartWrappers[i].Transparent)
					return true;
			}
			return false;
		}

		public override void DrawTransparentStuff(ref DrawParams drawParams)
		{
			BasicModelWrapper model = Model;
			if (model != null)
				model.DrawTransparentStuff(ref drawParams, ref _modelWorld, _variations);
		}

		#endregion

		#region Life cycle

		/// <summary>
		/// Tile and Orientation are set (by Spawn or by loading) before this: the prop is placed,
		/// put on the terrain and listed with the buildings and its community's buildings.
		/// </summary>
		public override void Init()
		{
			base.Init();

			UpdateWorldTransformAndBounds();
			AddToTerrain();

			List<Prop> buildings = Session.Instance.BuildingManager.Buildings;
			if (!buildings.Contains(this))
				buildings.Add(this);

			if (Community != null && !Community.Buildings.Contains(this))
				Community.Buildings.Add(this);

			if (_demolishing)
				Session.Instance.BuildingManager.AddToObjectsThatNeedUpdating(this);
		}

		/// <summary>
		/// Leaves the terrain and the building lists; whatever is still in the inventory goes with
		/// the prop.
		/// </summary>
		public override void Delete()
		{
			RemoveFromTerrain();

			Session.Instance.BuildingManager.Buildings.Remove(this);
			if (Community != null)
				Community.Buildings.Remove(this);

			Inventory.DeleteAll();

			base.Delete();
		}

		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);

			reflector.Add(ref _tile);
			reflector.Add(ref Orientation);
			reflector.Add<Community>(ref Community);
			reflector.Add<EquipmentContainer>(Inventory);
			reflector.Add(ref Investigated);
			reflector.Add(ref _destroyed);
			reflector.Add(ref _demolishing);
			reflector.Add(ref _demolitionTime);
			reflector.Add<DamagePoint>(ref DamagePoints);

			int count = _variations.Count;
			reflector.Add(ref count);
			if (reflector.IsDeserialising)
			{
				_variations.Clear();
				for (int i = 0; i < count; ++i)
				{
					string name = null;
					int variation = 0;
					reflector.Add(ref name);
					reflector.Add(ref variation);
					_variations[name] = variation;
				}
			}
			else
			{
				foreach (KeyValuePair<string, int> entry in _variations)
				{
					string name = entry.Key;
					int variation = entry.Value;
					reflector.Add(ref name);
					reflector.Add(ref variation);
				}
			}
		}

		#endregion
	}
}
