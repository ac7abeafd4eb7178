// Stands in for the game's missing world editor: the contents of the new-game world (Terrain.map),
// placed with the game's own spawn code the way its cheat menu and spawn points place them, and
// saved with Session's own save code.
using System;
using System.IO;
using CoreLib;
using ZombieApocalypse;

namespace WorldBuilder
{
	public static class NewWorld
	{
		/// <summary>
		/// Seed of the game's shared random numbers (MathUtil.Rand) while the world is made, so
		/// surnames, personalities and skills come out the same in every build. Looks, and with
		/// them gender and so the first name, come from the character models' own random source
		/// and still vary.
		/// </summary>
		private const int Seed = 20101;

		/// <summary>
		/// Builds the world in an editor session and saves it to path.
		/// The terrain is the flat blank one of LoadBlank; a new game reads its heights and tile
		/// flags from FixedTerrain.map (Terrain.Reflect), which is flat as well, at the same size.
		/// Around the middle of the map:
		/// - the player community: its leader (the controlled character) with a pistol and ammo, a
		///   toolbox, food, water and a bandage; a farmer with a watering can and seeds; a third
		///   member with what Molotov cocktails and bandages are made of; each with a backpack,
		///   the room to carry a plank;
		/// - its house, holding building materials, a brain scanner, food, bandages and water; a
		///   well; four maize crops from just planted to ripe; a wire fence with a gate; a watch
		///   tower to guard;
		/// - an unowned crate to search, and an abandoned house with supplies to scavenge or take over;
		/// - a neighbouring community with a shack, a trader (gold and goods), an armed member and
		///   ripe maize;
		/// - far away (outside the area FixedTerrain.map keeps free of spawns), a zombie spawn point.
		/// </summary>
		public static void Build(string path)
		{
			Random shared = MathUtil.Rand;
			MathUtil.Rand = new Random(Seed);
			try
			{
				Session session = new Session(true);
				session.LoadBlank();
				Populate(session);
				Save(session, path);
				session.Unload();
			}
			finally
			{
				MathUtil.Rand = shared;
			}
		}

		private static void Populate(Session session)
		{
			Community player = session.CommunityManager.PlayerCommunity;

			// The player community
			Character leader = Survivor(player, At(0, 2), Rank.Leader, true);
			leader.SetFirearms(2);
			leader.SetConstruction(1);
			// About 18 kg: under the 20 kg that even the weakest character carries unencumbered. A
			// plank weighs 25: each member's backpack makes the room to fetch one.
			Give(leader, Item<Pistol>(1), Item<PistolAmmo>(24), Item<Toolbox>(1), Item<CannedFood>(2),
				Item<WaterBottle>(1), Item<Bandages>(1), Item<BackpackMedium>(1));
			session.ControlledCharacter = leader;

			Character farmer = Survivor(player, At(3, 4), Rank.None, true);
			farmer.SetFarming(2);
			farmer.SetRole(Role.Farmer);
			Give(farmer, Item<WateringCan>(1), Item<SafflowerSeeds>(4), Item<Crisps>(2), Item<BackpackMedium>(1));

			Character medic = Survivor(player, At(-3, 4), Rank.None, true);
			medic.SetMedicine(2);
			Give(medic, Item<Vodka>(1), Item<Rag>(2), Item<Matches>(1), Item<WaterBottle>(1), Item<BackpackMedium>(1));

			House1 house = House1.Spawn(At(12, 0), Prop.OrientationType.Deg0);
			house.SetCommunity(player);
			Store(house, Item<WoodPlanks>(12), Item<Cement>(4), Item<ChickenWire>(4), Item<CorrugatedIron>(2),
				Item<BrainScanner>(1), Item<CannedFood>(4), Item<Bandages>(2), Item<WaterBottle>(1), Item<ClassicNovel>(1));

			Well well = Place(new Well(), At(-8, -6));
			well.SetCommunity(player);

			// Crops from just planted to ripe (Maize.MaxStage), in a row west of the leader.
			float[] stages = { 0, 2, 4, Maize.MaxStage };
			for (int i = 0; i < stages.Length; ++i)
			{
				Maize.Spawn(At(-14 + i, 6), stages[i], player);
			}

			// A wire fence running east to west, with a gate in the middle (Deg90 gates join the
			// fences to their east and west). Fences are placed as Fence.Spawn places them.
			for (int x = -18; x <= -8; ++x)
			{
				if (x != -13)
				{
					PlaceFence(GameObjectType.Fence, At(x, 12), player);
				}
			}
			FenceGate gate = FenceGate.Spawn(At(-13, 12), Prop.OrientationType.Deg90);
			gate.SetCommunity(player);

			WatchTower tower = WatchTower.Spawn(At(4, -10), Prop.OrientationType.Deg0);
			tower.SetCommunity(player);

			// Things nobody owns
			Crate crate = Place(new Crate(), At(-6, -12));
			Store(crate, Item<Bandages>(2), Item<PistolAmmo>(12), Item<DetectiveNovel>(1));

			House2 abandoned = House2.Spawn(At(-34, -24), Prop.OrientationType.Deg0);
			Store(abandoned, Item<CannedFood>(3), Item<WoodPlanks>(6), Item<Cigarettes>(1), Item<Chocolates>(1));

			// The neighbours
			Community neighbours = session.CommunityManager.CreateCommunity(CommunityType.Normal);
			Shack shack = Shack.Spawn(At(30, -14), Prop.OrientationType.Deg0);
			shack.SetCommunity(neighbours);

			Character trader = Survivor(neighbours, At(27, -8), Rank.Leader, false);
			trader.Trader = true;
			Give(trader, Item<Gold>(50), Item<CannedFood>(6), Item<WaterBottle>(2), Item<Bandages>(4), Item<Wine>(1));

			Character guard = Survivor(neighbours, At(33, -8), Rank.None, false);
			guard.SetFirearms(2);
			Give(guard, Item<Shotgun>(1), Item<ShotgunShell>(12));

			// Their ripe maize, which the player's people can steal.
			for (int i = 0; i < 3; ++i)
			{
				Maize.Spawn(At(24 + i, -4), Maize.MaxStage, neighbours);
			}

			// Zombies come from a spawn point, as in the rest of the game.
			PlaceOnTile(new AmbientZombieSpawnPoint(), At(150, 150));
		}

		/// <summary>
		/// Saves the session as a save game is saved (SaveGameMenu.Save), to a temporary file that
		/// then replaces path.
		/// </summary>
		private static void Save(Session session, string path)
		{
			string temp = path + ".tmp";
			using (FileStream stream = File.Create(temp))
			{
				using (CustomBinaryWriter writer = new CustomBinaryWriter(stream))
				{
					session.Reflect(writer);
				}
			}
			File.Move(temp, path, true);
		}

		/// <summary>
		/// Loads the file as GameImpl's new game does (Session.Load(reader, true), which also gives
		/// every character its starting goal and queues the story's start events) and checks that
		/// the controlled character is the living leader of the player community. Returns what was
		/// loaded, in a line.
		/// </summary>
		public static string CheckLoadsAsNewGame(string path)
		{
			Session session = new Session(false);
			using (Stream stream = File.OpenRead(path))
			{
				using (CustomBinaryReader reader = new CustomBinaryReader(stream))
				{
					session.Load(reader, true);
				}
			}

			Community player = session.CommunityManager.PlayerCommunity;
			Character controlled = session.ControlledCharacter;
			string problem = null;
			if (player == null)
				problem = "no player community";
			else if (controlled == null)
				problem = "no controlled character";
			else if (controlled != player.Leader || !controlled.Alive || controlled.Zombie)
				problem = "the controlled character is not the living leader of the player community";
			else if (player.GetLivingNonZombieMemberCount() < 3)
				problem = "the player community has " + player.GetLivingNonZombieMemberCount() + " living members";
			string summary = session.CommunityManager.Communities.Count + " communities, "
				+ session.CharacterManager.Characters.Count + " characters, "
				+ session.BuildingManager.Buildings.Count + " buildings and props, "
				+ GameObjectManager.Instance.GameObjects.Count + " game objects in all; controlled: "
				+ (controlled != null ? controlled.GetDisplayNameString() : "none");
			session.Unload();

			if (problem != null)
				throw new InvalidDataException(path + " does not load as a new game: " + problem);
			return summary;
		}

		/// <summary>A tile relative to the middle of the map.</summary>
		private static TerrainCoord At(int dx, int dy)
		{
			int middle = Terrain.DefaultSize / 2;
			return new TerrainCoord(middle + dx, middle + dy);
		}

		/// <summary>
		/// A survivor made as the cheat menu makes one (random look, name and personality), joined to
		/// the community with the given rank. Only the player's own members have their names known.
		/// </summary>
		private static Character Survivor(Community community, TerrainCoord tile, Rank rank, bool nameKnown)
		{
			Character c = AmbientEnemySpawnPoint.CreateCharacter(tile, InfectionType.None);
			c.SetRandomName();
			c.SetRandomPersonality();
			c.SetNameKnown(nameKnown);
			c.SetRank(rank);
			community.AddMember(c);
			return c;
		}

		/// <summary>A new item; a stack of the given amount for stackable types.</summary>
		private static T Item<T>(int amount) where T : Equipment, new()
		{
			T item = new T();
			if (item.CanBeCombined())
				item.SetNewAmount(amount);
			item.Init();
			return item;
		}

		private static void Give(Character c, params Equipment[] items)
		{
			foreach (Equipment item in items)
				c.Inventory.Add(c, item);
		}

		private static void Store(Prop prop, params Equipment[] items)
		{
			foreach (Equipment item in items)
				prop.Inventory.Add(prop, item);
		}

		/// <summary>A prop put on the map at a tile, facing Deg0.</summary>
		private static T Place<T>(T prop, TerrainCoord tile) where T : Prop
		{
			prop.SetTile(tile);
			prop.Init();
			return prop;
		}

		/// <summary>A spawn point or other one-tile object put on the map.</summary>
		private static T PlaceOnTile<T>(T obj, TerrainCoord tile) where T : FixedSingleTileObject
		{
			obj.SetTileGhost(tile);
			obj.Init();
			return obj;
		}

		/// <summary>
		/// A fence of the given buildable type, placed as Fence.Spawn places one (the fence classes
		/// themselves are internal to the game).
		/// </summary>
		private static void PlaceFence(GameObjectType type, TerrainCoord tile, Community community)
		{
			BaseFence fence = (BaseFence)Buildable.FindByType(type).CreateFunc();
			fence.SetTileGhost(tile);
			fence.UpdateModelAndAngle();
			fence.Init();
			fence.RecalcNeighbours();
			fence.SetCommunity(community);
		}
	}
}
