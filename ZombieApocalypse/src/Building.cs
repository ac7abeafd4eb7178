/*
 * Defines the shared base for enterable buildings and four concrete building types, managing who
 * occupies them, whether a character may enter, and how they are saved and loaded.
 * LoadBuildingContent fills static models and textures shared by every instance, so it has to run
 * before any Model or InteriorTexture getter returns a non-null value. Each building keeps an
 * Inhabitants array with one entry per slot definition from its subclass. Entry goes through
 * CanEnter and OnCharacterEnter, leaving through OnCharacterLeave, and Reflect rebuilds the array
 * on load. Subclasses supply model, extents, damage, repair and capture costs, entrance placement
 * and slot arrays, and their Spawn helpers set Tile and Orientation before calling Init.
 */
using System;
using System.Collections.Generic;
using CoreLib;
using System.Text;
using System.Xml.Serialization;
using EasyPak;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;


namespace ZombieApocalypse
{
	/// <summary>
	/// Abstract base for enterable props: each subclass must return its slot definitions, and the
	/// length of that array fixes how many characters the building can hold.
	/// </summary>
	public abstract class Building : Prop
	{
		/// <summary>
		/// Unique IDs made by hashing the name strings with JenkinsHash. CanTransferEquipmentAway
		/// and Reflect compare them against _uniqueID, and a locked building accepts a key matching
		/// its _uniqueID.
		/// </summary>
		public static int UNIQUEID_FelipesMansion				= "UNIQUEID_FelipesMansion".JenkinsHash();
		public static int UNIQUEID_ElectricalStore				= "UNIQUEID_ElectricalStore".JenkinsHash();
		public static int UNIQUEID_GardeningStore				= "UNIQUEID_GardeningStore".JenkinsHash();
		public static int UNIQUEID_BuckeyeClueHouse				= "UNIQUEID_BuckeyeClueHouse".JenkinsHash();
		
		/// <summary>
		/// Static models shared by every building instance; each one stays null until
		/// LoadBuildingContent assigns it.
		/// </summary>
		public static BasicModelWrapper BarracksModel = null;
		public static BasicModelWrapper BarnModel = null;
		public static BasicModelWrapper BarnHalfBuiltModel = null;
		public static BasicModelWrapper BunkerModel = null;
		public static BasicModelWrapper ChurchModel = null;
		public static BasicModelWrapper DinerModel = null;
		public static BasicModelWrapper GasStationModel = null;
		public static BasicModelWrapper House1Model = null;
		public static BasicModelWrapper House2Model = null;
		public static BasicModelWrapper House3Model = null;
		public static BasicModelWrapper OfficialBuildingModel = null;
		public static BasicModelWrapper OuthouseModel = null;
		public static BasicModelWrapper OuthouseHalfBuiltModel = null;
		public static BasicModelWrapper PillboxModel = null;
		public static BasicModelWrapper PillboxHalfBuiltModel = null;
		public static BasicModelWrapper RestaurantModel = null;
		public static BasicModelWrapper ShackModel = null;
		public static BasicModelWrapper ShackHalfBuiltModel = null;
		public static BasicModelWrapper StoreModel = null;
		public static BasicModelWrapper WatchTowerModel = null;
		public static BasicModelWrapper WatchTowerHalfBuiltModel = null;
		public static BasicModelWrapper WaterTowerModel = null;
		public static BasicModelWrapper WaterTowerHalfBuiltModel = null;
		public static BasicModelWrapper ConcreteWatchTowerModel = null;
		public static BasicModelWrapper ConcreteWatchTowerHalfBuiltModel = null;
		public static BasicModelWrapper BoardedUpWindowModel = null;

		/// <summary>
		/// Interior textures handed out by the InteriorTexture overrides, such as HouseInterior1Tex
		/// for Barracks, Barn and Church and BunkerInteriorTex for Bunker.
		/// </summary>
		public static Texture2D BunkerInteriorTex;
		public static Texture2D HouseInterior1Tex;

		/// <summary>
		/// Effect whose texture parameter is set to BurnTex at the end of LoadBuildingContent.
		/// </summary>
		public static BasicModelEffect DecalEffect = null;
		public static Texture2D BurnTex;

		/// <summary>
		/// Inhabitant slots: index i belongs to GetInhabitantSlotDefs()[i], and a null entry means
		/// that slot is empty.
		/// </summary>
		public Character[] Inhabitants;
		/// <summary>
		/// When set, CouldEnterIfNotFull only admits a character if the building is already
		/// occupied or the character holds a key for _uniqueID. Any successful OnCharacterEnter
		/// clears it.
		/// </summary>
		public bool Locked;
		/// <summary>
		/// When set, members of the building's own community are refused if they rank below
		/// Rank.InnerCircle or are one of the characters listed in CouldEnterIfNotFull.
		/// </summary>
		public bool InnerCircle;

		/// <summary>
		/// Loads every building model from paths built with DataPak.Slash. The Barn and WatchTower
		/// half-built models receive the finished model's path as an extra argument. AddVariation
		/// registers alternative assets under a part name such as "Walls", "Roof", "Base" or
		/// "SignBoard".
		/// </summary>
		public static void LoadBuildingContent(GraphicsDevice graphicsDevice, ContentManager content)
		{
			BarnModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Barn", true);
			BarnHalfBuiltModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Barn_HalfBuilt", true, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Barn");
			BunkerModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Bunker", false);
			ChurchModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Church", false);
			DinerModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Diner", false);
			GasStationModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "GasStation", true);
			House2Model = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "House2", false);
			House3Model = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "House3", false);
			OuthouseModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Outhouse", false);
			OuthouseHalfBuiltModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Outhouse_HalfBuilt", false);
			PillboxModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Pillbox", false);
			PillboxHalfBuiltModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Pillbox_HalfBuilt", false);
			ShackModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Shack", false);
			ShackHalfBuiltModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Shack_HalfBuilt", false);
			WatchTowerModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "WatchTower", true);
			WatchTowerHalfBuiltModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "WatchTower_HalfBuilt", true, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "WatchTower");
			WaterTowerModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "WaterTower", false);
			WaterTowerHalfBuiltModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "WaterTower_HalfBuilt", false);
			ConcreteWatchTowerModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "ConcreteTower", false);
			ConcreteWatchTowerHalfBuiltModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "ConcreteTower_HalfBuilt", false);
			BoardedUpWindowModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "BoardedUpWindow", false);

			// House1Model is loaded from the "House" asset path and then given wall, roof and base
			// variations.
			House1Model = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "House", false);
			House1Model.AddVariation(graphicsDevice, content, "Walls", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Wood");
			House1Model.AddVariation(graphicsDevice, content, "Walls", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Wood2");
			House1Model.AddVariation(graphicsDevice, content, "Walls", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Concrete2");
			House1Model.AddVariation(graphicsDevice, content, "Roof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "TiledRoof");
			House1Model.AddVariation(graphicsDevice, content, "Roof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron");
			House1Model.AddVariation(graphicsDevice, content, "Roof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron2");
			House1Model.AddVariation(graphicsDevice, content, "Roof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron3");
			House1Model.AddVariation(graphicsDevice, content, "Roof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron4");
			House1Model.AddVariation(graphicsDevice, content, "Base", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Concrete2");

			// StoreModel comes from the "Store2" asset. Its sign list includes SignElectric and
			// SignGardening, which OfficialBuildingModel below does not receive.
			StoreModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Store2", false);
			StoreModel.AddVariation(graphicsDevice, content, "Roof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "BlueRoof");
			StoreModel.AddVariation(graphicsDevice, content, "Roof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron");
			StoreModel.AddVariation(graphicsDevice, content, "Roof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron2");
			StoreModel.AddVariation(graphicsDevice, content, "TopRoof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron");
			StoreModel.AddVariation(graphicsDevice, content, "TopRoof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron2");
			StoreModel.AddVariation(graphicsDevice, content, "TopRoof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron3");
			StoreModel.AddVariation(graphicsDevice, content, "TopRoof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron4");
			StoreModel.AddVariation(graphicsDevice, content, "Base", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Concrete2");
			StoreModel.AddVariation(graphicsDevice, content, "Walls", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "WhitePaintedWood2");
			StoreModel.AddVariation(graphicsDevice, content, "Walls", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Wood2");
			StoreModel.AddVariation(graphicsDevice, content, "Walls", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Wood3");
			StoreModel.AddVariation(graphicsDevice, content, "Walls", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Concrete2");
			StoreModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignConvenience");
			StoreModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignGasStation");
			StoreModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignGuns");
			StoreModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignHardware");
			StoreModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignHospital");
			StoreModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignPharmacy");
			StoreModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignPolice");
			StoreModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignFema");
			StoreModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignElectric");
			StoreModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignGardening");

			RestaurantModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Restaurant", false);
			RestaurantModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignMcCoys");
			RestaurantModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignFatNeils");
			RestaurantModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignGasStation");

			BarracksModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Barracks", false);

			// OfficialBuildingModel gets the same roof, top roof, base and wall variations as
			// StoreModel, but only eight of its sign boards.
			OfficialBuildingModel = new BasicModelWrapper(graphicsDevice, content, "Models" + DataPak.Slash + "Building" + DataPak.Slash + "OfficialBuilding", false);
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "Roof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "BlueRoof");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "Roof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "Roof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron2");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "TopRoof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "TopRoof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron2");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "TopRoof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron3");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "TopRoof", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "CorrugatedIron4");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "Base", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Concrete2");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "Walls", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "WhitePaintedWood2");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "Walls", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Wood2");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "Walls", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Wood3");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "Walls", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "Concrete2");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignConvenience");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignGasStation");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignGuns");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignHardware");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignHospital");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignPharmacy");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignPolice");
			OfficialBuildingModel.AddVariation(graphicsDevice, content, "SignBoard", "Models" + DataPak.Slash + "Building" + DataPak.Slash + "SignFema");

			// Interior textures are loaded directly through the content manager rather than
			// wrapped in a model.
			BunkerInteriorTex = content.Load<Texture2D>("Textures" + DataPak.Slash + "Interior" + DataPak.Slash + "BunkerInterior");
			HouseInterior1Tex = content.Load<Texture2D>("Textures" + DataPak.Slash + "Interior" + DataPak.Slash + "HouseInterior1");

			// BurnTex has to be loaded before DecalEffect is created, because the effect's texture
			// parameter is set from it on the next lines.
			BurnTex = content.Load<Texture2D>("Textures" + DataPak.Slash + "Decals" + DataPak.Slash + "BurnDecal");
			DecalEffect = new BasicModelEffect();
			DecalEffect.Texture.SetValue(BurnTex);
		}

		public static void UnloadBuildingContent()
		{
		}

		/// <summary>
		/// Accessor pairs for Locked and InnerCircle; the fields are public as well, so either form
		/// reads or writes the same state.
		/// </summary>
		public bool GetLocked()
		{
			return Locked;
		}

		public void SetLocked(bool locked)
		{
			Locked = locked;
		}

		public bool GetInnerCircle()
		{
			return InnerCircle;
		}

		public void SetInnerCircle(bool innerCircle)
		{
			InnerCircle = innerCircle;
		}

		/// <summary>
		/// Entrance position in the building's local tile space, with (0, 0) as the default.
		/// GetEntrancePos turns it into world space using _world.
		/// </summary>
		public virtual TerrainCoord EntranceOffset
		{
			get { return new TerrainCoord(0, 0); }
		}

		/// <summary>
		/// Extra rotation in radians added to the facing angle in GetEntranceAngle; 0 by default.
		/// </summary>
		public virtual float EntranceAngle
		{
			get { return 0.0f; }
		}

		/// <summary>
		/// Null by default, meaning no interior texture; the subclasses shown here each override
		/// it.
		/// </summary>
		public virtual Texture2D InteriorTexture
		{
			get { return null; }
		}

		/// <summary>
		/// The subclasses shown here return one static array shared by every instance. Its length
		/// must not change once an instance exists, because Inhabitants is sized from it.
		/// </summary>
		public abstract InhabitantSlotDef[] GetInhabitantSlotDefs();

		/// <summary>
		/// Sizes Inhabitants only when it is still null, so an array assigned earlier (for example
		/// by Reflect) is kept along with its occupants.
		/// </summary>
		public override void Init()
		{
			base.Init();
			if (Inhabitants == null)
				Inhabitants = new Character[GetInhabitantSlotDefs().Length];
		}

		/// <summary>
		/// Evicts each occupant with fromBuildingDestroyed set to true; OnCharacterLeave clears
		/// each slot before the base deletion runs.
		/// </summary>
		public override void Delete()
		{
			for (int i = 0; i < Inhabitants.Length; ++i)
			{
				if (Inhabitants[i] != null)
					OnCharacterLeave(Inhabitants[i], true, false);
			}
			base.Delete();
		}

		/// <summary>
		/// The order of the Add calls defines the serialized layout: base data, one Character per
		/// slot, Locked, then InnerCircle. On load, the array is reallocated to the current slot
		/// count before the slots are read into it.
		/// </summary>
		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);
			if (reflector.IsDeserialising)
				Inhabitants = new Character[GetInhabitantSlotDefs().Length];
			for (int i = 0; i < Inhabitants.Length; ++i)
				reflector.Add<Character>(ref Inhabitants[i]);
			reflector.Add(ref Locked);
			// InnerCircle goes through AddAfter with 207, so unlike Locked its handling depends on
			// the stream version.
			reflector.AddAfter(ref InnerCircle, 207);

			// Load-time correction for data older than version 221: a House2 whose Id is 1023 is
			// given the Felipes mansion unique ID.
			if (reflector.IsDeserialising && reflector.Version < 221 && Id == 1023 && GetGameObjectType() == GameObjectType.House2)
				_uniqueID = UNIQUEID_FelipesMansion;
		}

		/// <summary>
		/// Defaults for generic buildings: not explosion proof, flammable, and a maximum damage of
		/// 10. Each subclass here overrides at least the damage value.
		/// </summary>
		public override bool IsExplosionProof()
		{
			return false;
		}

		public override bool IsFlammable()
		{
			return true;
		}

		public override float GetMaxDamage()
		{
			return 10.0f;
		}

		/// <summary>
		/// Maps the tile offset's X and Y onto the X and Z axes at height 0, then transforms by
		/// _world. For example, Barracks (0, -5) becomes local (0, 0, -5) before rotation and
		/// translation.
		/// </summary>
		public Vector3 GetEntrancePos()
		{
			TerrainCoord entranceOffset = EntranceOffset;
			return Vector3.Transform(new Vector3(entranceOffset.X, 0.0f, entranceOffset.Y), _world);
		}

		/// <summary>
		/// WrapAngle keeps the result within -π to π. For example, a Barn facing π gets π + π/2 =
		/// 3π/2, which wraps to -π/2.
		/// </summary>
		public float GetEntranceAngle()
		{
			return MathHelper.WrapAngle(GetFacingAngleRad() + EntranceAngle);
		}

		/// <summary>
		/// Transforms slot i's local position into world space; i must be a valid index into the
		/// slot definitions.
		/// </summary>
		public Vector3 GetSlotPos(int i)
		{
			return Vector3.Transform(GetInhabitantSlotDefs()[i].Pos, _world);
		}

		/// <summary>
		/// Returns true at the first slot that is not External; a building whose slots are all
		/// external, or that has none, returns false.
		/// </summary>
		public bool HasAnyInternalSlots()
		{
			InhabitantSlotDef[] slotDefs = GetInhabitantSlotDefs();
			for (int i = 0; i < slotDefs.Length; ++i)
			{
				if (!slotDefs[i].External)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Counts non-null entries against the array length. A building with zero slots counts 0
		/// &gt;= 0, so it is always full.
		/// </summary>
		public bool IsFull()
		{
			return GetInhabitantCount() >= Inhabitants.Length;
		}

		/// <summary>
		/// Combines the access rules with the capacity check; OnCharacterEnter relies on this
		/// before picking a slot.
		/// </summary>
		public bool CanEnter(Character character)
		{
			return CouldEnterIfNotFull(character) && !IsFull();
		}

		/// <summary>
		/// Checks, in order: not under construction and not destroyed; the inner-circle rule; that
		/// every occupant shares the newcomer's community and that community is not null; the lock;
		/// and finally foreign ownership. Capacity is left to CanEnter.
		/// </summary>
		public bool CouldEnterIfNotFull(Character character)
		{
			if (_underConstructionInfo != null)
				return false;
			if (_destroyed)
				return false;
			// Applies only to characters of the building's own community; characters from other
			// communities skip this rule and are judged by the checks below.
			if (InnerCircle && character.Community == Community && (character.GetRank() < Rank.InnerCircle || character.GetUniqueID() == Character.UNIQUEID_EmArcine || character.GetUniqueID() == Character.UNIQUEID_ElfegoArcine || character.GetUniqueID() == Character.UNIQUEID_RobertFink || character.GetUniqueID() == Character.UNIQUEID_SethCermeno || character.GetUniqueID() == Character.UNIQUEID_VincenteAlvarez || character.GetUniqueID() == Character.UNIQUEID_NedJackson))
				return false;
			int occupantCount = 0;
			for (int i = 0; i < Inhabitants.Length; ++i)
			{
				Character inhabitant = Inhabitants[i];
				if (inhabitant != null)
				{
					occupantCount++;
					// A single occupant from another community, or one with no community, blocks
					// entry regardless of the lock.
					if (inhabitant.Community != character.Community || inhabitant.Community == null)
						return false;
				}
			}
			// Returns before the ownership test, so a locked building lets a key holder in even
			// when another community with living members owns it. An occupied locked building
			// admits anyone who passed the occupant check above.
			if (Locked)
				return occupantCount > 0 || character.Inventory.HasKey(_uniqueID);
			// Refuses entry to outsiders only while the owning community still has living,
			// non-zombie, non-kidnapped members; once that count is 0, the building is open to
			// them.
			if (Community != null && Community != character.Community && Community.GetLivingNonZombieMemberCountNotIncludingKidnappedMembers() > 0)
				return false;
			return true;
		}

		/// <summary>
		/// Places the character in the lowest-index empty slot, clears Locked, notifies the
		/// character and returns true. It returns false if CanEnter refuses or no null slot is
		/// found.
		/// </summary>
		public bool OnCharacterEnter(Character character)
		{
			if (CanEnter(character))
			{
				int occupiedSlot = -1;
				for (int i = 0; i < Inhabitants.Length; ++i)
				{
					if (Inhabitants[i] == null)
					{
						occupiedSlot = i;
						break;
					}
				}
				if (occupiedSlot == -1)
					return false;
				Locked = false;
				Inhabitants[occupiedSlot] = character;
				character.OnEnterBuilding(this);
				// The |= means Investigated, once true, stays true; only a player-controllable
				// character can set it here.
				Investigated |= character.IsControllableByPlayer();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Notifies the character first and then clears its slot. If the character is not in
		/// Inhabitants, only the notification happens.
		/// </summary>
		public void OnCharacterLeave(Character character, bool fromBuildingDestroyed, bool fromRagdolled)
		{
			character.OnLeaveBuilding(fromBuildingDestroyed, fromRagdolled);
			int currentSlot = GetInhabitantIndex(character);
			if (currentSlot >= 0)
				Inhabitants[currentSlot] = null;
		}

		/// <summary>
		/// Swaps the character with whoever holds newSlot, notifying both before the array changes.
		/// For example, A in slot 0 moving to slot 2 held by B: B gets (2, 0), A gets (0, 2), and
		/// then slot 0 holds B and slot 2 holds A. If slot 2 was empty, slot 0 becomes null.
		/// </summary>
		public void OnCharacterSlotChange(Character character, int newSlot)
		{
			int currentSlot = GetInhabitantIndex(character);
			if (currentSlot == newSlot)
				return;
			Character other = Inhabitants[newSlot];
			if (other != null)
				other.OnChangeBuildingSlot(newSlot, currentSlot);
			character.OnChangeBuildingSlot(currentSlot, newSlot);
			Inhabitants[currentSlot] = other;
			Inhabitants[newSlot] = character;
		}

		/// <summary>
		/// Linear search by reference equality; returns -1 when the character holds no slot.
		/// </summary>
		public int GetInhabitantIndex(Character character)
		{
			for (int i = 0; i < Inhabitants.Length; ++i)
			{
				if (Inhabitants[i] == character)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// The character must be an inhabitant, because the index from GetInhabitantIndex is used
		/// directly to index the slot definitions.
		/// </summary>
		public InhabitantSlotDef GetInhabitantSlotDef(Character character)
		{
			int index = GetInhabitantIndex(character);
			return GetInhabitantSlotDefs()[index];
		}

		public int GetInhabitantCount()
		{
			int count = 0;
			for (int i = 0; i < Inhabitants.Length; ++i)
			{
				if (Inhabitants[i] != null)
					count++;
			}
			return count;
		}

		/// <summary>
		/// Like GetInhabitantCount, but counts only occupied slots whose definition is marked
		/// External.
		/// </summary>
		public int GetExternalInhabitantCount()
		{
			int count = 0;
			for (int i = 0; i < Inhabitants.Length; ++i)
			{
				if (Inhabitants[i] != null && GetInhabitantSlotDefs()[i].External)
					count++;
			}
			return count;
		}

		/// <summary>
		/// True as soon as any occupant is not an enemy of the given character; an empty building
		/// returns false.
		/// </summary>
		public bool HasInhabitantsICanTalkTo(Character character)
		{
			for (int i = 0; i < Inhabitants.Length; ++i)
			{
				if (Inhabitants[i] != null && !character.IsEnemy(Inhabitants[i]))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Considers occupants other than controlledCharacter that are player-controllable or can
		/// follow the player. allAreFollowingMe starts true, so it stays true when there are no
		/// such occupants; check the return value first.
		/// </summary>
		public bool HasInhabitantsWhoCanFollowMe(Character controlledCharacter, out bool allAreFollowingMe)
		{
			bool anyFollowers = false;
			allAreFollowingMe = true;
			foreach (Character character in Inhabitants)
			{
				if (character != null && character != controlledCharacter && (character.IsControllableByPlayer() || character.CanFollowPlayer))
				{
					anyFollowers = true;
					if (!character.IsInSameSquad(controlledCharacter))
						allAreFollowingMe = false;
				}
			}
			return anyFollowers;
		}

		/// <summary>
		/// Reports the community of the first occupant in slot order, or null when every slot is
		/// empty; a first occupant without a community also yields null.
		/// </summary>
		public Community GetOccupiedByCommunity()
		{
			for (int i = 0; i < Inhabitants.Length; ++i)
			{
				if (Inhabitants[i] != null)
					return Inhabitants[i].Community;
			}
			return null;
		}

		public override Color MapColor
		{
			get { return Color.Azure; }
		}

		/// <summary>
		/// Quest markers point at the entrance in world space rather than the building's centre,
		/// with no arrow offset.
		/// </summary>
		public override Vector3 GetQuestDestinationMarkerPos()
		{
			return GetEntrancePos();
		}

		public override float GetQuestDestinationMarkerArrowOffset()
		{
			return 0.0f;
		}

		/// <summary>
		/// Types and IDs not matched below, and matched ones whose quest is already discovered,
		/// fall through to the base rule.
		/// </summary>
		public override CantTransferReason CanTransferEquipmentAway(Equipment item)
		{
			switch (item.GetGameObjectType())
			{
				case GameObjectType.Battery:
				case GameObjectType.Fridge:
				case GameObjectType.SolarCell:
					// This check prevents the quest hinting at this place before the player knows hes looking for these parts.
					if (_uniqueID == UNIQUEID_ElectricalStore && !StoryManager.Instance.IsQuestDiscovered(ActiveQuest.QUEST_GoToElectricalStore))
						return CantTransferReason.NotUsableYet;
					break;
				case GameObjectType.SafflowerSeeds:
					// This check prevents the quest hinting at this place before the player knows hes looking for these parts.
					if (_uniqueID == UNIQUEID_GardeningStore && !StoryManager.Instance.IsQuestDiscovered(ActiveQuest.QUEST_GoToGardeningStore))
						return CantTransferReason.NotUsableYet;
					break;
				case GameObjectType.PropellingCharge:
				case GameObjectType.Wrapper:
					// This check prevents the quest hinting at this place before the player knows hes looking for these parts.
					if (_uniqueID == UNIQUEID_BuckeyeClueHouse && !StoryManager.Instance.IsQuestDiscovered(ActiveQuest.QUEST_TakeClues))
						return CantTransferReason.NotUsableYet;
					break;
			}
			return base.CanTransferEquipmentAway(item);
		}

		/// <summary>
		/// Only occupants in External slots are ragdolled here. Those in internal slots stay in
		/// Inhabitants after this call.
		/// </summary>
		public override void OnDestroyed(bool fromImpact, Vector3 hitPos, Vector3 force)
		{
			base.OnDestroyed(fromImpact, hitPos, force);
			for (int i = 0; i < Inhabitants.Length; ++i)
			{
				if (Inhabitants[i] != null)
				{
					if (GetInhabitantSlotDefs()[i].External)
						Inhabitants[i].Ragdollify(0.0f, Inhabitants[i].EyePosition, Vector3.Zero);
				}
			}
		}
	}

	/// <summary>
	/// Four-slot building spanning tiles -2 to 2 by -4 to 4. Its entrance at (0, -5) lies one tile
	/// past the ExtentsMin Y edge. Repair and capture each need 5 wood.
	/// </summary>
	public class Barracks : Building
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.Barracks;
		}

		public override BasicModelWrapper Model
		{
			get { return BarracksModel; }
		}

		public override Texture2D InteriorTexture
		{
			get { return HouseInterior1Tex; }
		}

		public override TerrainCoord ExtentsMin
		{
			get { return new TerrainCoord(-2, -4); }
		}

		public override TerrainCoord ExtentsMax
		{
			get { return new TerrainCoord(2, 4); }
		}

		public override float Height
		{
			get { return 3.2f; }
		}

		public override float GetMaxDamage()
		{
			return 40.0f;
		}

		public override float GetMaxInventoryWeight()
		{
			return 4000.0f;
		}

		public override ResourceType GetRepairResourceType()
		{
			return ResourceType.Wood;
		}

		public override float GetRepairResourceNeeded()
		{
			return 5.0f;
		}

		public override ResourceType GetCaptureResourceType()
		{
			return ResourceType.Wood;
		}

		public override float GetCaptureResourceNeeded()
		{
			return 5.0f;
		}

		public override InhabitantSlotDef[] GetInhabitantSlotDefs()
		{
			return _slots;
		}

		public override TerrainCoord EntranceOffset
		{
			get { return new TerrainCoord(0, -5); }
		}

		public override float EntranceAngle
		{
			get { return 0.0f; }
		}

		public Barracks()
		{
		}

		/// <summary>
		/// Appends the translated label looked up by its hashed key; noStrangers does not affect
		/// the text.
		/// </summary>
		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(TextBarracksLabel));
		}

		/// <summary>
		/// Tile and Orientation are set before Init, which allocates the four-entry Inhabitants
		/// array from _slots.
		/// </summary>
		public static Barracks Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			Barracks barracks = new Barracks();
			barracks.Tile = tile;
			barracks.Orientation = orientation;
			barracks.Init();
			return barracks;
		}

		/// <summary>
		/// One static array shared by every Barracks, holding four internal slots and no external
		/// ones.
		/// </summary>
		private static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal()
		};

		/// <summary>
		/// Translation key hashed from the label string, passed to GameImpl.Translate in
		/// BuildDisplayName.
		/// </summary>
		private static int TextBarracksLabel = "BUILDING_Barracks".JenkinsHash();
	}

	/// <summary>
	/// Barn spans tiles -2 to 2 by -3 to 2, with four internal slots. Its entrance at (-3, 0) lies
	/// one tile past the ExtentsMin X edge and is turned by π/2. Repair and capture each need 3
	/// wood.
	/// </summary>
	public class Barn : Building
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.Barn;
		}

		public override BasicModelWrapper Model
		{
			get { return BarnModel; }
		}

		public override Texture2D InteriorTexture
		{
			get { return HouseInterior1Tex; }
		}

		public override TerrainCoord ExtentsMin
		{
			get { return new TerrainCoord(-2, -3); }
		}

		public override TerrainCoord ExtentsMax
		{
			get { return new TerrainCoord(2, 2); }
		}

		public override float Height
		{
			get { return 3.1f; }
		}

		public override float GetMaxDamage()
		{
			return 40.0f;
		}

		public override float GetMaxInventoryWeight()
		{
			return 4000.0f;
		}

		public override ResourceType GetRepairResourceType()
		{
			return ResourceType.Wood;
		}

		public override float GetRepairResourceNeeded()
		{
			return 3.0f;
		}

		public override ResourceType GetCaptureResourceType()
		{
			return ResourceType.Wood;
		}

		public override float GetCaptureResourceNeeded()
		{
			return 3.0f;
		}

		public override InhabitantSlotDef[] GetInhabitantSlotDefs()
		{
			return _slots;
		}

		public override TerrainCoord EntranceOffset
		{
			get { return new TerrainCoord(-3, 0); }
		}

		public override float EntranceAngle
		{
			get { return (float)Math.PI * 0.5f; }
		}

		public Barn()
		{
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(TextBarnLabel));
		}

		/// <summary>
		/// Same construction order as the other Spawn helpers: position and orientation first, then
		/// Init.
		/// </summary>
		public static Barn Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			Barn barn = new Barn();
			barn.Tile = tile;
			barn.Orientation = orientation;
			barn.Init();
			return barn;
		}

		private static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal()
		};

		private static int TextBarnLabel = "BUILDING_Barn".JenkinsHash();
	}

	/// <summary>
	/// Bunker is the sturdiest type here: explosion proof, not flammable, and a maximum damage of
	/// 100. It spans -1 to 1 on both axes, with its entrance at (0, -2) and BunkerInteriorTex for
	/// its interior.
	/// </summary>
	public class Bunker : Building
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.Bunker;
		}

		public override BasicModelWrapper Model
		{
			get { return BunkerModel; }
		}

		public override Texture2D InteriorTexture
		{
			get { return BunkerInteriorTex; }
		}

		public override TerrainCoord ExtentsMin
		{
			get { return new TerrainCoord(-1, -1); }
		}

		public override TerrainCoord ExtentsMax
		{
			get { return new TerrainCoord(1, 1); }
		}

		public override float Height
		{
			get { return 2.3f; }
		}

		public override float GetMaxInventoryWeight()
		{
			return 2000.0f;
		}		
		
		public override InhabitantSlotDef[] GetInhabitantSlotDefs()
		{
			return _slots;
		}

		public override TerrainCoord EntranceOffset
		{
			get { return new TerrainCoord(0, -2); }
		}

		public override float EntranceAngle
		{
			get { return 0.0f; }
		}

		public override bool IsExplosionProof()
		{
			return true;
		}

		public override bool IsFlammable()
		{
			return false;
		}

		public override float GetMaxDamage()
		{
			return 100.0f;
		}

		/// <summary>
		/// Repair costs 5 cement, while capture costs only 1 wood.
		/// </summary>
		public override ResourceType GetRepairResourceType()
		{
			return ResourceType.Cement;
		}

		public override float GetRepairResourceNeeded()
		{
			return 5.0f;
		}

		public override ResourceType GetCaptureResourceType()
		{
			return ResourceType.Wood;
		}

		public override float GetCaptureResourceNeeded()
		{
			return 1.0f;
		}

		public Bunker()
		{
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_Bunker));
		}

		public static Bunker Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			Bunker bunker = new Bunker();
			bunker.Tile = tile;
			bunker.Orientation = orientation;
			bunker.Init();
			return bunker;
		}

		/// <summary>
		/// Unless the bunker is already being deleted, spawns BunkerRubble on the same tile and
		/// orientation and moves the inventory across. Each pass takes item 0 until Count reaches
		/// 0, so every item ends up in the rubble before the base demolition runs.
		/// </summary>
		protected override void OnDemolitionFinished()
		{
			if (_deleted == DeletionState.None)
			{
				BunkerRubble rubble = BunkerRubble.Spawn(Tile, Orientation);
				while (Inventory.Count > 0)
				{
					Equipment e = Inventory.GetItem(0);
					Inventory.Remove(this, e);
					rubble.Inventory.Add(this, e);
				}
			}
			base.OnDemolitionFinished();
		}

		private static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal()
		};

		public static int BUILDING_Bunker = "BUILDING_Bunker".JenkinsHash();
	}

	/// <summary>
	/// Church spans tiles -2 to 3 by -1 to 1, with four internal slots. Its entrance at (4, 0) lies
	/// one tile past the ExtentsMax X edge and is turned by -π/2. Repair takes 5 cement and capture
	/// 5 wood.
	/// </summary>
	public class Church : Building
	{
		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.Church;
		}

		public override BasicModelWrapper Model
		{
			get { return ChurchModel; }
		}

		public override Texture2D InteriorTexture
		{
			get { return HouseInterior1Tex; }
		}

		public override TerrainCoord ExtentsMin
		{
			get { return new TerrainCoord(-2, -1); }
		}

		public override TerrainCoord ExtentsMax
		{
			get { return new TerrainCoord(3, 1); }
		}

		public override float Height
		{
			get { return 5.0f; }
		}

		public override float GetMaxDamage()
		{
			return 40.0f;
		}

		public override float GetMaxInventoryWeight()
		{
			return 4000.0f;
		}

		public override ResourceType GetRepairResourceType()
		{
			return ResourceType.Cement;
		}

		public override float GetRepairResourceNeeded()
		{
			return 5.0f;
		}

		public override ResourceType GetCaptureResourceType()
		{
			return ResourceType.Wood;
		}

		public override float GetCaptureResourceNeeded()
		{
			return 5.0f;
		}

		public override InhabitantSlotDef[] GetInhabitantSlotDefs()
		{
			return _slots;
		}

		public override TerrainCoord EntranceOffset
		{
			get { return new TerrainCoord(4, 0); }
		}

		public override float EntranceAngle
		{
			get { return -(float)Math.PI * 0.5f; }
		}

		public Church()
		{
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(TextChurchLabel));
		}

		/// <summary>
		/// Spawn positions and orients the church before Init sizes its inhabitant array from the
		/// four shared slots.
		/// </summary>
		public static Church Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			Church church = new Church();
			church.Tile = tile;
			church.Orientation = orientation;
			church.Init();
			return church;
		}

		private static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal()
		};

		private static int TextChurchLabel = "BUILDING_Church".JenkinsHash();
	}
}
