/*
 * Keeps a registry of the session's objects, keyed by session Id and by story unique id.
 * GameObject.Init and Delete reach it through the static Instance and call Add and Remove. Saving
 * writes a header of type and Id for each object, then each object's own fields. Loading reads the
 * whole header first: it builds each object with Create and puts it into the Id map, so that
 * lookups made while objects read their fields can find every object. Loaded objects join
 * GameObjects only when the caller later runs Init on them. Every path keeps _nextId above all Ids
 * it has seen.
 */
using System;
using System.Collections.Generic;

namespace ZombieApocalypse
{
	/// <summary>
	/// Keeps every live game object of the session: gives each one its Id when it is first added,
	/// finds objects by Id and by the story's unique ids, creates objects by type, and saves and
	/// loads the whole set. Objects refer to each other in saves by Id, so on load every object is
	/// created and registered under its Id before any of them reads its fields.
	/// </summary>
	public class GameObjectManager
	{
		/// <summary>
		/// Set by the constructor, so the most recently built manager is the one every
		/// GameObject.Init and Delete call uses.
		/// </summary>
		public static GameObjectManager Instance;

		/// <summary>
		/// All live objects, in the order they were added.
		/// </summary>
		public List<GameObject> GameObjects = new List<GameObject>();

		/// <summary>
		/// Filled by Add, and also directly by Reflect while loading. That second path lets objects
		/// be found by Id before their Init has run and before they appear in GameObjects.
		/// </summary>
		private Dictionary<int, GameObject> _objectsById = new Dictionary<int, GameObject>();
		/// <summary>
		/// Entries come only from RegisterUniqueID. Remove does not touch this map, so an entry
		/// leaves only through UnregisterUniqueID.
		/// </summary>
		private Dictionary<int, GameObject> _objectsByUniqueID = new Dictionary<int, GameObject>();
		/// <summary>
		/// Membership guard that makes Add and Remove idempotent: a repeated Add returns before
		/// touching the list or the Id map, and Remove of an object that is not live does nothing.
		/// </summary>
		private HashSet<GameObject> _live = new HashSet<GameObject>();
		/// <summary>
		/// Starts at 1 so that Id 0 keeps its meaning of never added. For example, after loading
		/// objects with Ids 5 and 12, the next new object gets 13.
		/// </summary>
		private int _nextId = 1;

		public GameObjectManager()
		{
			GameObjectManager.Instance = this;
		}

		/// <summary>
		/// Called from GameObject.Init. An object without an Id gets the next free one; a loaded
		/// object keeps its saved Id, and later Ids are given above it.
		/// </summary>
		public void Add(GameObject obj)
		{
			// A fresh object takes the counter's value. If _nextId is 7, the object gets Id 7 and
			// _nextId becomes 8.
			if (obj.Id == 0)
			{
				obj.Id = _nextId++;
			}
			else if (obj.Id >= _nextId)
			{
				// An object arriving with its own Id, such as one loaded with Id 20 while _nextId
				// is 8, pushes the counter to 21. This means later new objects cannot reuse the
				// Id.
				_nextId = obj.Id + 1;
			}

			// Init may run more than once on an object; it is listed only once.
			if (!_live.Add(obj))
				return;

			// The indexer overwrites any entry already under this Id. For a loaded object this
			// replaces the entry Reflect made with the same object.
			_objectsById[obj.Id] = obj;
			GameObjects.Add(obj);
		}

		public void Remove(GameObject obj)
		{
			// Only live objects go further; removing twice, or removing an object never added,
			// returns here.
			if (!_live.Remove(obj))
				return;

			// List.Remove searches the list in order, so the cost grows with the number of
			// objects.
			GameObjects.Remove(obj);

			GameObject existing;
			// The map entry is dropped only while it still points at this object, so another
			// object now registered under the same Id keeps its entry.
			if (_objectsById.TryGetValue(obj.Id, out existing) && existing == obj)
				_objectsById.Remove(obj.Id);
		}

		/// <summary>
		/// Finds an object by its session Id; null when there is none.
		/// </summary>
		public GameObject FindGameObjectByID(int id)
		{
			GameObject obj;
			// Id 0 is never looked up, since it marks an object that has never been added.
			if (id != 0 && _objectsById.TryGetValue(id, out obj))
				return obj;
			return null;
		}

		/// <summary>
		/// Finds an object by the story's unique id (a hash of its unique name); null when there
		/// is none.
		/// </summary>
		public GameObject GetObjectByUniqueID(int uniqueID)
		{
			GameObject obj;
			// A unique id of 0 is what anonymous objects return from GetUniqueID, so it never
			// matches anything.
			if (uniqueID != 0 && _objectsByUniqueID.TryGetValue(uniqueID, out obj))
				return obj;
			return null;
		}

		public void RegisterUniqueID(int uniqueID, GameObject obj)
		{
			// Registering a unique id that is already taken replaces the old object; the last one
			// registered wins.
			_objectsByUniqueID[uniqueID] = obj;
		}

		/// <summary>
		/// Only removes the entry while it still points at this object, so an object that took
		/// the id over keeps it.
		/// </summary>
		public void UnregisterUniqueID(int uniqueID, GameObject obj)
		{
			GameObject existing;
			if (_objectsByUniqueID.TryGetValue(uniqueID, out existing) && existing == obj)
				_objectsByUniqueID.Remove(uniqueID);
		}

		/// <summary>
		/// Saves every live object except the terrain, which the session saves itself. The types
		/// and Ids come first so that loading can create and register all objects before any of
		/// them reads references to the others; then each object's own fields follow. Loaded
		/// objects are returned in loadedObjects, in saved order, still waiting for Init.
		/// </summary>
		public void Reflect(Reflector reflector, List<GameObject> loadedObjects)
		{
			// One list serves both directions. It holds the objects to write when saving, and it
			// collects the objects being created when loading.
			List<GameObject> objects;
			if (reflector.IsDeserialising)
			{
				objects = loadedObjects;
				// The caller's list is emptied and then filled in saved order. The caller runs
				// Init on these objects afterwards.
				objects.Clear();
			}
			else
			{
				objects = new List<GameObject>(GameObjects.Count);
				foreach (GameObject obj in GameObjects)
				{
					// Terrain is left out here because the session saves it separately. Create can
					// still build a Terrain if one appears in a save.
					if (!(obj is Terrain))
						objects.Add(obj);
				}
			}

			int count = objects.Count;
			// Written when saving; when loading it is replaced by the saved count, which drives
			// both loops.
			reflector.Add(ref count);

			for (int i = 0; i < count; i++)
			{
				// When loading, these start at 0 and are overwritten by reflector.Add. When
				// saving, they take the object's values. Type must come before Id in both
				// directions, or the two would be swapped.
				int type = 0;
				int id = 0;
				if (!reflector.IsDeserialising)
				{
					type = (int)objects[i].GetGameObjectType();
					id = objects[i].Id;
				}

				reflector.Add(ref type);
				reflector.Add(ref id);

				if (reflector.IsDeserialising)
				{
					// An unknown type number makes Create return null, which is turned into an
					// exception that stops the load.
					GameObject obj = Create((GameObjectType)type);
					if (obj == null)
						throw new Exception("Unknown game object type " + type + " in save");
					obj.Id = id;
					// Registered directly rather than through Add, so the object is findable by Id
					// but is not yet in GameObjects or _live. Its later Init calls Add, which sees
					// the nonzero Id and lists it.
					_objectsById[id] = obj;
					// Keeps the counter above loaded Ids during the load itself, before any Init
					// has run.
					if (id >= _nextId)
						_nextId = id + 1;
					objects.Add(obj);
				}
			}

			for (int i = 0; i < count; i++)
			{
				// The second pass runs only after every object exists, so references to objects
				// later in the save can resolve. The order must match the header, and
				// GameObject.Reflect reads the Id again as its first field.
				objects[i].Reflect(reflector);
			}
		}

		/// <summary>
		/// Makes a new, not yet initialised object of the given type. Returns null for types that
		/// have no class of their own.
		/// </summary>
		public static GameObject Create(GameObjectType type)
		{
			// Maps each GameObjectType to its class. A type with no case here returns null, and a
			// save containing that type cannot be loaded.
			switch (type)
			{
			case GameObjectType.Terrain:
				return new Terrain();
			case GameObjectType.Community:
				return new Community();
			case GameObjectType.Character:
				return new Character();
			case GameObjectType.Bunker:
				return new Bunker();
			case GameObjectType.BackpackMedium:
				return new BackpackMedium();
			case GameObjectType.BackpackLarge:
				return new BackpackLarge();
			case GameObjectType.Pistol:
				return new Pistol();
			case GameObjectType.Shotgun:
				return new Shotgun();
			case GameObjectType.PistolAmmo:
				return new PistolAmmo();
			case GameObjectType.ShotgunShell:
				return new ShotgunShell();
			case GameObjectType.House1:
				return new House1();
			case GameObjectType.ActiveQuest:
				return new ActiveQuest();
			case GameObjectType.AmbientZombieSpawnPoint:
				return new AmbientZombieSpawnPoint();
			case GameObjectType.AmbientLooterSpawnPoint:
				return new AmbientLooterSpawnPoint();
			case GameObjectType.TriggerZone:
				return new TriggerZone();
			case GameObjectType.Crisps:
				return new Crisps();
			case GameObjectType.MuzzleFlashEffect:
				return new MuzzleFlashEffect();
			case GameObjectType.BulletEffect:
				return new BulletEffect();
			case GameObjectType.BloodEffect:
				return new BloodEffect();
			case GameObjectType.SmokeEffect:
				return new SmokeEffect();
			case GameObjectType.QuestDestination:
				return new QuestDestination();
			case GameObjectType.Marker:
				return new Marker();
			case GameObjectType.Fence:
				return new Fence();
			case GameObjectType.FordMustang:
				return new FordMustang();
			case GameObjectType.PickupTruck:
				return new PickupTruck();
			case GameObjectType.BarrelCactus:
				return new BarrelCactus();
			case GameObjectType.PearCactus:
				return new PearCactus();
			case GameObjectType.WatchTower:
				return new WatchTower();
			case GameObjectType.AssaultRifle:
				return new AssaultRifle();
			case GameObjectType.AssaultRifleAmmo:
				return new AssaultRifleAmmo();
			case GameObjectType.SniperRifle:
				return new SniperRifle();
			case GameObjectType.SniperRifleAmmo:
				return new SniperRifleAmmo();
			case GameObjectType.RPG:
				return new RPG();
			case GameObjectType.RPGAmmo:
				return new RPGAmmo();
			case GameObjectType.MolotovCocktail:
				return new MolotovCocktail();
			case GameObjectType.Vodka:
				return new Vodka();
			case GameObjectType.Matches:
				return new Matches();
			case GameObjectType.Rag:
				return new Rag();
			case GameObjectType.RPGProjectile:
				return new RPGProjectile();
			case GameObjectType.Splosion:
				return new Splosion();
			case GameObjectType.MolotovCocktailProjectile:
				return new MolotovCocktailProjectile();
			case GameObjectType.FireEffect:
				return new FireEffect();
			case GameObjectType.FlammableLiquidPuddle:
				return new FlammableLiquidPuddle();
			case GameObjectType.GunFetishistMagazine:
				return new GunFetishistMagazine();
			case GameObjectType.DemolitionSmokeEffect:
				return new DemolitionSmokeEffect();
			case GameObjectType.Billboard:
				return new Billboard();
			case GameObjectType.House2:
				return new House2();
			case GameObjectType.SaguaroCactus:
				return new SaguaroCactus();
			case GameObjectType.YuccaWhipplei:
				return new YuccaWhipplei();
			case GameObjectType.Barrier:
				return new Barrier();
			case GameObjectType.Well:
				return new Well();
			case GameObjectType.Diner:
				return new Diner();
			case GameObjectType.House3:
				return new House3();
			case GameObjectType.WaterTower:
				return new WaterTower();
			case GameObjectType.Store:
				return new Store();
			case GameObjectType.Sandbags:
				return new Sandbags();
			case GameObjectType.SolarPanel:
				return new SolarPanel();
			case GameObjectType.Swing:
				return new Swing();
			case GameObjectType.Barn:
				return new Barn();
			case GameObjectType.Outhouse:
				return new Outhouse();
			case GameObjectType.Pillbox:
				return new Pillbox();
			case GameObjectType.Shack:
				return new Shack();
			case GameObjectType.GasStation:
				return new GasStation();
			case GameObjectType.GasPump:
				return new GasPump();
			case GameObjectType.Lamp:
				return new Lamp();
			case GameObjectType.CorrugatedFence:
				return new CorrugatedFence();
			case GameObjectType.PicketFence:
				return new PicketFence();
			case GameObjectType.FenceGate:
				return new FenceGate();
			case GameObjectType.CorrugatedFenceGate:
				return new CorrugatedFenceGate();
			case GameObjectType.Church:
				return new Church();
			case GameObjectType.Maize:
				return new Maize();
			case GameObjectType.EarOfCorn:
				return new EarOfCorn();
			case GameObjectType.WateringCan:
				return new WateringCan();
			case GameObjectType.Toolbox:
				return new Toolbox();
			case GameObjectType.Cement:
				return new Cement();
			case GameObjectType.ChickenWire:
				return new ChickenWire();
			case GameObjectType.CorrugatedIron:
				return new CorrugatedIron();
			case GameObjectType.WoodPlanks:
				return new WoodPlanks();
			case GameObjectType.BackpackBunny:
				return new BackpackBunny();
			case GameObjectType.Gold:
				return new Gold();
			case GameObjectType.WaterBottle:
				return new WaterBottle();
			case GameObjectType.Cash_1DollarBill:
				return new Cash_1DollarBill();
			case GameObjectType.Cash_100DollarBill:
				return new Cash_100DollarBill();
			case GameObjectType.RoadSignSpeedLimit:
				return new RoadSignSpeedLimit();
			case GameObjectType.Sign:
				return new Sign();
			case GameObjectType.TobyReedPhoto:
				return new TobyReedPhoto();
			case GameObjectType.DejadoCarParkKey:
				return new DejadoCarParkKey();
			case GameObjectType.FarmingBook:
				return new FarmingBook();
			case GameObjectType.FitnessBook:
				return new FitnessBook();
			case GameObjectType.MedicalBook:
				return new MedicalBook();
			case GameObjectType.ConstructionBook:
				return new ConstructionBook();
			case GameObjectType.Humvee:
				return new Humvee();
			case GameObjectType.PoliceCar:
				return new PoliceCar();
			case GameObjectType.Insulin:
				return new Insulin();
			case GameObjectType.GunStoreKey:
				return new GunStoreKey();
			case GameObjectType.Antigen_Green:
				return new Antigen_Green();
			case GameObjectType.Antigen_Blue:
				return new Antigen_Blue();
			case GameObjectType.Antigen_Red:
				return new Antigen_Red();
			case GameObjectType.Bandages:
				return new Bandages();
			case GameObjectType.Locket:
				return new Locket();
			case GameObjectType.Restaurant:
				return new Restaurant();
			case GameObjectType.SignMcCoys:
				return new SignMcCoys();
			case GameObjectType.SignFatNeils:
				return new SignFatNeils();
			case GameObjectType.Barracks:
				return new Barracks();
			case GameObjectType.OfficialBuilding:
				return new OfficialBuilding();
			case GameObjectType.PropellingCharge:
				return new PropellingCharge();
			case GameObjectType.Wrapper:
				return new Wrapper();
			case GameObjectType.CactusSpringsPoliceStationKey:
				return new CactusSpringsPoliceStationKey();
			case GameObjectType.BuckeyeHospitalKey:
				return new BuckeyeHospitalKey();
			case GameObjectType.CorpseValleyKey:
				return new CorpseValleyKey();
			case GameObjectType.SilverLocket:
				return new SilverLocket();
			case GameObjectType.PequenoPharmacyKey:
				return new PequenoPharmacyKey();
			case GameObjectType.CorneliusHead:
				return new CorneliusHead();
			case GameObjectType.LosCerosPrisonKey:
				return new LosCerosPrisonKey();
			case GameObjectType.FelipeNotepad:
				return new FelipeNotepad();
			case GameObjectType.ClaraNotepad:
				return new ClaraNotepad();
			case GameObjectType.RedSandsHospitalKey:
				return new RedSandsHospitalKey();
			case GameObjectType.JohnnyCaseyHouseKey:
				return new JohnnyCaseyHouseKey();
			case GameObjectType.ShootingTarget:
				return new ShootingTarget();
			case GameObjectType.Battery:
				return new Battery();
			case GameObjectType.Fridge:
				return new Fridge();
			case GameObjectType.SolarCell:
				return new SolarCell();
			case GameObjectType.SafflowerSeeds:
				return new SafflowerSeeds();
			case GameObjectType.SolarPanelFridge:
				return new SolarPanelFridge();
			case GameObjectType.Safflower:
				return new Safflower();
			case GameObjectType.BrainScanner:
				return new BrainScanner();
			case GameObjectType.Bible:
				return new Bible();
			case GameObjectType.ClassicNovel:
				return new ClassicNovel();
			case GameObjectType.DetectiveNovel:
				return new DetectiveNovel();
			case GameObjectType.RomanceNovel:
				return new RomanceNovel();
			case GameObjectType.SciFiNovel:
				return new SciFiNovel();
			case GameObjectType.TastefulEroticaNovel:
				return new TastefulEroticaNovel();
			case GameObjectType.Cigarettes:
				return new Cigarettes();
			case GameObjectType.Chocolates:
				return new Chocolates();
			case GameObjectType.Wine:
				return new Wine();
			case GameObjectType.BlackButteKey:
				return new BlackButteKey();
			case GameObjectType.ArmouredTruck:
				return new ArmouredTruck();
			case GameObjectType.HollowRockFarmKey:
				return new HollowRockFarmKey();
			case GameObjectType.BunkerRubble:
				return new BunkerRubble();
			case GameObjectType.KnightsOfPurityCellKey:
				return new KnightsOfPurityCellKey();
			case GameObjectType.GrandArmyCellKey:
				return new GrandArmyCellKey();
			case GameObjectType.MonkeyWrenchPharmacyKey:
				return new MonkeyWrenchPharmacyKey();
			case GameObjectType.FemaPrisonKey:
				return new FemaPrisonKey();
			case GameObjectType.Town:
				return new Town();
			case GameObjectType.Crate:
				return new Crate();
			case GameObjectType.TrashCanLarge:
				return new TrashCanLarge();
			case GameObjectType.TrashCanMedium:
				return new TrashCanMedium();
			case GameObjectType.TrashCanSmall:
				return new TrashCanSmall();
			case GameObjectType.CannedFood:
				return new CannedFood();
			case GameObjectType.BulletResistantVest:
				return new BulletResistantVest();
			case GameObjectType.CigaretteSmokeEffect:
				return new CigaretteSmokeEffect();
			case GameObjectType.AlMartinNotepad:
				return new AlMartinNotepad();
			case GameObjectType.ConcreteWatchTower:
				return new ConcreteWatchTower();
			// Invalid and any type with no class of its own end up here.
			default:
				return null;
			}
		}
	}
}
