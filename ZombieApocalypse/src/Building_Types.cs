/*
 * Defines the concrete building kinds placed on the terrain. Each is a Building subclass that
 * overrides the base class's fixed data: model, interior texture, tile extents, height, damage and
 * inventory limits, repair and capture resources, inhabitant slots, entrance placement and a
 * translated display name. Each class builds its slot definitions and localisation key hashes once
 * per type in static fields, so all instances of that type share them. Every class is created
 * through its static Spawn, which builds the object, stores its tile and orientation, then calls
 * Init. OfficialBuilding alone picks its name at run time from a sign-board variation, and
 * WatchTower alone adjusts raycast flags before deferring to Building.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// Diner with four internal slots. Its extents run x -6..6 and y -3..2, and its entrance at (0,
	/// -4) is one step past the minimum y of -3.
	/// </summary>
	public class Diner : Building
	{
		/// <summary>
		/// Returns the enum tag for this kind; each class in this file returns its own distinct
		/// GameObjectType value.
		/// </summary>
		public override GameObjectType GetGameObjectType() { return GameObjectType.Diner; }

		/// <summary>
		/// The model is a static field on Building, so every Diner instance draws the same mesh.
		/// </summary>
		public override BasicModelWrapper Model { get { return Building.DinerModel; } }
		
		/// <summary>
		/// Every class in this file returns this same interior texture, HouseInterior1Tex.
		/// </summary>
		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		/// <summary>
		/// Extents are a min/max pair of TerrainCoord offsets. Here y runs -3..2, so the box is not
		/// centred on the anchor tile in y.
		/// </summary>
		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-6, -3); } }
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord( 6,  2); } }

		/// <summary>
		/// Heights in this file range from 2.25 (Pillbox) to 5.5 (WaterTower).
		/// </summary>
		public override float Height { get { return 3.3f; } }

		/// <summary>
		/// Built once for the type and returned by reference from GetInhabitantSlotDefs, so a
		/// change to any element would reach every Diner at once. The array length is the number of
		/// slot definitions offered.
		/// </summary>
		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal()
		};
		/// <summary>
		/// Localisation key: the Jenkins hash of the key string, computed once at type
		/// initialisation and passed to GameImpl.Translate in BuildDisplayName.
		/// </summary>
		static int BUILDING_Diner = StringUtil.JenkinsHash("BUILDING_Diner");

		/// <summary>
		/// A damage capacity of 40 is shared by all eight four-slot buildings; the smaller
		/// structures use 10 to 20.
		/// </summary>
		public override float GetMaxDamage() { return 40.0f; }
		public override float GetMaxInventoryWeight() { return 5000.0f; }

		/// <summary>
		/// Repair takes 5 wood, the same type and amount as capture below.
		/// </summary>
		public override ResourceType GetRepairResourceType() { return ResourceType.Wood; }
		public override float GetRepairResourceNeeded() { return 5.0f; }

		public override ResourceType GetCaptureResourceType() { return ResourceType.Wood; }
		public override float GetCaptureResourceNeeded() { return 5.0f; }

		/// <summary>
		/// Returns the shared static array itself, not a copy.
		/// </summary>
		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		/// <summary>
		/// The entrance pattern holds for every class in this file. The offset lies one step
		/// outside the extents, and the angle follows the side: 0 for negative y, PI for positive
		/// y, and PI/2 for House1's negative-x side.
		/// </summary>
		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(0, -4); } }
		public override float EntranceAngle { get { return 0.0f; } }

		/// <summary>
		/// Appends to the caller's StringBuilder without clearing it, so any text already in sb
		/// stays ahead of the name.
		/// </summary>
		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_Diner));
		}

		/// <summary>
		/// Creates the object, sets Tile and Orientation, then calls Init last. Every Spawn in this
		/// file follows this same order.
		/// </summary>
		public static Diner Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			Diner diner = new Diner();
			diner.Tile = tile;
			diner.Orientation = orientation;
			diner.Init();
			return diner;
		}
	}

	/// <summary>
	/// Gas station with four internal slots. It is repaired with cement but captured with wood, a
	/// split shared only with ConcreteWatchTower.
	/// </summary>
	public class GasStation : Building
	{
		public override GameObjectType GetGameObjectType() { return GameObjectType.GasStation; }

		public override BasicModelWrapper Model { get { return Building.GasStationModel; } }

		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		/// <summary>
		/// Extents run x -5..7, so the footprint reaches two tiles further toward positive x than
		/// negative x.
		/// </summary>
		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-5, -2); } }
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord(7, 3); } }

		public override float Height { get { return 3.0f; } }

		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal()
		};
		static int BUILDING_GasStation = StringUtil.JenkinsHash("BUILDING_GasStation");

		public override float GetMaxDamage() { return 40.0f; }
		public override float GetMaxInventoryWeight() { return 5000.0f; }

		/// <summary>
		/// Repair takes 5 cement, while capture below still takes 5 wood.
		/// </summary>
		public override ResourceType GetRepairResourceType() { return ResourceType.Cement; }
		public override float GetRepairResourceNeeded() { return 5.0f; }

		public override ResourceType GetCaptureResourceType() { return ResourceType.Wood; }
		public override float GetCaptureResourceNeeded() { return 5.0f; }

		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		/// <summary>
		/// The entrance at (-1, -3) is one step past the minimum y of -2 and is off-centre in x;
		/// its angle is 0.
		/// </summary>
		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(-1, -3); } }
		public override float EntranceAngle { get { return 0.0f; } }

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_GasStation));
		}

		public static GasStation Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			GasStation gasStation = new GasStation();
			gasStation.Tile = tile;
			gasStation.Orientation = orientation;
			gasStation.Init();
			return gasStation;
		}
	}

	/// <summary>
	/// First of three house kinds. All three hash the same "BUILDING_House" key, so they show the
	/// same translated name.
	/// </summary>
	public class House1 : Building
	{
		public override GameObjectType GetGameObjectType() { return GameObjectType.House1; }

		public override BasicModelWrapper Model { get { return Building.House1Model; } }

		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		/// <summary>
		/// Extents run x -3..7 and y -4..4. The entrance at (-4, -2) is one step past the minimum
		/// x, the only side entrance in this file.
		/// </summary>
		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-3, -4); } }
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord(7, 4); } }

		public override float Height { get { return 3.25f; } }
		
		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal()
		};
		static int BUILDING_House = StringUtil.JenkinsHash("BUILDING_House");

		public override float GetMaxDamage() { return 40.0f; }
		/// <summary>
		/// Holds 2500 weight, less than House2 (4000) and House3 (3000).
		/// </summary>
		public override float GetMaxInventoryWeight() { return 2500.0f; }

		public override ResourceType GetRepairResourceType() { return ResourceType.Wood; }
		public override float GetRepairResourceNeeded() { return 5.0f; }

		public override ResourceType GetCaptureResourceType() { return ResourceType.Wood; }
		/// <summary>
		/// Capture needs 4 wood, one less than the 5 needed to repair.
		/// </summary>
		public override float GetCaptureResourceNeeded() { return 4.0f; }

		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(-4, -2); } }
		/// <summary>
		/// PI/2 radians, a quarter turn, matching the entrance on the negative-x side.
		/// </summary>
		public override float EntranceAngle { get { return (float)Math.PI / 2.0f; } }

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_House));
		}

		public static House1 Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			House1 house = new House1();
			house.Tile = tile;
			house.Orientation = orientation;
			house.Init();
			return house;
		}

		/// <summary>
		/// Public static Jenkins hash of a unique-id key string, computed once at type
		/// initialisation like the name keys.
		/// </summary>
		public static int UNIQUEID_DejadoHouse1 = StringUtil.JenkinsHash("UNIQUEID_DejadoHouse1");
	}
	
	/// <summary>
	/// Second house kind. It has the same slot count and name key as House1 but a taller shell
	/// (4.25) and a larger inventory (4000).
	/// </summary>
	public class House2 : Building
	{
		public override GameObjectType GetGameObjectType() { return GameObjectType.House2; }

		public override BasicModelWrapper Model { get { return Building.House2Model; } }

		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-5, -4); } }
		/// <summary>
		/// y runs -4..5, so the entrance at (0, 6) is one step past the maximum y.
		/// </summary>
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord(5,  5); } }

		public override float Height { get { return 4.25f; } }
		
		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal()
		};
		/// <summary>
		/// Hashes the same string as House1's key, so it yields the same int and the same
		/// translated name.
		/// </summary>
		static int BUILDING_House = StringUtil.JenkinsHash("BUILDING_House");

		public override float GetMaxDamage() { return 40.0f; }
		public override float GetMaxInventoryWeight() { return 4000.0f; }

		public override ResourceType GetRepairResourceType() { return ResourceType.Wood; }
		public override float GetRepairResourceNeeded() { return 5.0f; }

		public override ResourceType GetCaptureResourceType() { return ResourceType.Wood; }
		public override float GetCaptureResourceNeeded() { return 4.0f; }

		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(0, 6); } }
		/// <summary>
		/// PI radians, a half turn, used with every entrance on the positive-y side in this file.
		/// </summary>
		public override float EntranceAngle { get { return (float)Math.PI; } }

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_House));
		}

		public static House2 Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			House2 house = new House2();
			house.Tile = tile;
			house.Orientation = orientation;
			house.Init();
			return house;
		}
	}

	/// <summary>
	/// Third house kind: the narrowest house (x -3..3) and the tallest at 4.75.
	/// </summary>
	public class House3 : Building
	{
		public override GameObjectType GetGameObjectType() { return GameObjectType.House3; }

		public override BasicModelWrapper Model { get { return Building.House3Model; } }

		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-3, -5); } }
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord( 3,  4); } }

		public override float Height { get { return 4.75f; } }

		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal()
		};
		static int BUILDING_House = StringUtil.JenkinsHash("BUILDING_House");

		public override float GetMaxDamage() { return 40.0f; }
		public override float GetMaxInventoryWeight() { return 3000.0f; }

		public override ResourceType GetRepairResourceType() { return ResourceType.Wood; }
		public override float GetRepairResourceNeeded() { return 5.0f; }

		public override ResourceType GetCaptureResourceType() { return ResourceType.Wood; }
		public override float GetCaptureResourceNeeded() { return 4.0f; }

		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		/// <summary>
		/// The entrance at (0, 5) is one step past the maximum y of 4, and faces PI like House2.
		/// </summary>
		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(0, 5); } }
		public override float EntranceAngle { get { return (float)Math.PI; } }

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_House));
		}

		public static House3 Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			House3 house = new House3();
			house.Tile = tile;
			house.Orientation = orientation;
			house.Init();
			return house;
		}
	}

	/// <summary>
	/// Store with four internal slots and extents x -4..4, y -2..2. Its inventory limit of 2000 is
	/// the smallest among the four-slot buildings.
	/// </summary>
	public class Store : Building
	{
		public override GameObjectType GetGameObjectType() { return GameObjectType.Store; }

		public override BasicModelWrapper Model { get { return Building.StoreModel; } }
		
		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-4, -2); } }
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord( 4,  2); } }

		public override float Height { get { return 3.0f; } }

		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal()
		};
		/// <summary>
		/// Public because OfficialBuilding.BuildDisplayName reads it for its fallback name.
		/// </summary>
		public static int BUILDING_Store = StringUtil.JenkinsHash("BUILDING_Store");

		public override float GetMaxDamage() { return 40.0f; }
		public override float GetMaxInventoryWeight() { return 2000.0f; }

		public override ResourceType GetRepairResourceType() { return ResourceType.Wood; }
		public override float GetRepairResourceNeeded() { return 5.0f; }

		public override ResourceType GetCaptureResourceType() { return ResourceType.Wood; }
		public override float GetCaptureResourceNeeded() { return 4.0f; }

		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(0, -3); } }
		public override float EntranceAngle { get { return 0.0f; } }

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_Store));
		}

		public static Store Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			Store store = new Store();
			store.Tile = tile;
			store.Orientation = orientation;
			store.Init();
			return store;
		}
	}

	/// <summary>
	/// Shares the Diner's extents, entrance and angle, but is 3.0 high instead of 3.3. Its display
	/// name depends on the model variation named SignBoard.
	/// </summary>
	public class OfficialBuilding : Building
	{
		public override GameObjectType GetGameObjectType() { return GameObjectType.OfficialBuilding; }

		public override BasicModelWrapper Model { get { return Building.OfficialBuildingModel; } }

		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-6, -3); } }
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord(6, 2); } }

		public override float Height { get { return 3.0f; } }

		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal()
		};
		static int BUILDING_PoliceStation = StringUtil.JenkinsHash("BUILDING_PoliceStation");
		static int BUILDING_Hospital = StringUtil.JenkinsHash("BUILDING_Hospital");
		static int BUILDING_Headquarters = StringUtil.JenkinsHash("BUILDING_Headquarters");

		/// <summary>
		/// Name handed to GetVariation; the int it returns selects the display name.
		/// </summary>
		static string SignBoard = "SignBoard";

		public override float GetMaxDamage() { return 40.0f; }
		public override float GetMaxInventoryWeight() { return 5000.0f; }

		public override ResourceType GetRepairResourceType() { return ResourceType.Wood; }
		public override float GetRepairResourceNeeded() { return 5.0f; }

		public override ResourceType GetCaptureResourceType() { return ResourceType.Wood; }
		public override float GetCaptureResourceNeeded() { return 5.0f; }

		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(0, -4); } }
		public override float EntranceAngle { get { return 0.0f; } }

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			// Example trace: a variation of 7 appends the police-station name. Any value other
			// than 5, 7 or 8, including 0, falls through to the store name.
			int variation = GetVariation(SignBoard);
			switch(variation)
			{
			case 5: sb.Append(GameImpl.Translate(BUILDING_Hospital)); break;
			case 7: sb.Append(GameImpl.Translate(BUILDING_PoliceStation)); break;
			case 8: sb.Append(GameImpl.Translate(BUILDING_Headquarters)); break;
			// The fallback reuses Store's public key, so an unmatched sign shows the same name as
			// a Store.
			default: sb.Append(GameImpl.Translate(Store.BUILDING_Store)); break;
			}
		}

		public static OfficialBuilding Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			OfficialBuilding store = new OfficialBuilding();
			store.Tile = tile;
			store.Orientation = orientation;
			store.Init();
			return store;
		}
	}

	/// <summary>
	/// Outhouse: a single internal slot and zero-size extents, with min and max both at (0, 0).
	/// </summary>
	public class Outhouse : Building
	{
		public override GameObjectType GetGameObjectType() { return GameObjectType.Outhouse; }

		public override BasicModelWrapper Model { get { return Building.OuthouseModel; } }
		
		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(0, 0); } }
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord(0, 0); } }

		public override float Height { get { return 2.4f; } }

		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
		};
		static int BUILDING_Outhouse = StringUtil.JenkinsHash("BUILDING_Outhouse");

		/// <summary>
		/// Low limits: 200 weight and 10 damage.
		/// </summary>
		public override float GetMaxInventoryWeight() { return 200.0f; }
		public override float GetMaxDamage() { return 10.0f; }

		public override ResourceType GetRepairResourceType() { return ResourceType.Wood; }
		public override float GetRepairResourceNeeded() { return 2.0f; }

		public override ResourceType GetCaptureResourceType() { return ResourceType.Wood; }
		/// <summary>
		/// Capture costs 1 wood and repair costs 2.
		/// </summary>
		public override float GetCaptureResourceNeeded() { return 1.0f; }

		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(0, -1); } }
		public override float EntranceAngle { get { return 0.0f; } }

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_Outhouse));
		}

		public static Outhouse Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			Outhouse outhouse = new Outhouse();
			outhouse.Tile = tile;
			outhouse.Orientation = orientation;
			outhouse.Init();
			return outhouse;
		}
	}

	/// <summary>
	/// Defence post whose only slot is external. It is the only class here both repaired and
	/// captured with cement.
	/// </summary>
	public class Pillbox : Building
	{
		public override GameObjectType GetGameObjectType() { return GameObjectType.Pillbox; }

		public override BasicModelWrapper Model { get { return Building.PillboxModel; } }
		
		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-1, -1); } }
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord(1, 1); } }

		public override float Height { get { return 2.25f; } }

		/// <summary>
		/// The single slot comes from CreateExternal at offset (0, 0, 0) with arguments 4.0, 5, 3
		/// and 10. The two watch towers pass 4.0, 10, 5 and 10 instead.
		/// </summary>
		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateExternal(new Vector3(0, 0, 0), 4.0f, 5, 3, 10),
		};
		static int BUILDING_Pillbox = StringUtil.JenkinsHash("BUILDING_Pillbox");

		public override float GetMaxInventoryWeight() { return 500.0f; }
		public override float GetMaxDamage() { return 20.0f; }
		/// <summary>
		/// Returns false here, as does ConcreteWatchTower; every other class in this file keeps
		/// Building's answer.
		/// </summary>
		public override bool IsFlammable() { return false; }

		public override ResourceType GetRepairResourceType() { return ResourceType.Cement; }
		public override float GetRepairResourceNeeded() { return 2.0f; }

		public override ResourceType GetCaptureResourceType() { return ResourceType.Cement; }
		public override float GetCaptureResourceNeeded() { return 1.0f; }

		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(0, 2); } }
		public override float EntranceAngle { get { return (float)Math.PI; } }

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_Pillbox));
		}

		public static Pillbox Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			Pillbox pillbox = new Pillbox();
			pillbox.Tile = tile;
			pillbox.Orientation = orientation;
			pillbox.Init();
			return pillbox;
		}
	}

	/// <summary>
	/// Restaurant with a square footprint from -4 to 4 on both axes. Its entrance at (-1, -5) is
	/// off-centre in x and one step past the minimum y.
	/// </summary>
	public class Restaurant : Building
	{
		public override GameObjectType GetGameObjectType() { return GameObjectType.Restaurant; }

		public override BasicModelWrapper Model { get { return Building.RestaurantModel; } }
		
		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-4, -4); } }
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord( 4,  4); } }

		public override float Height { get { return 4.0f; } }

		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal()
		};
		static int BUILDING_Restaurant = StringUtil.JenkinsHash("BUILDING_Restaurant");

		public override float GetMaxDamage() { return 40.0f; }
		public override float GetMaxInventoryWeight() { return 2500.0f; }

		public override ResourceType GetRepairResourceType() { return ResourceType.Wood; }
		public override float GetRepairResourceNeeded() { return 5.0f; }

		public override ResourceType GetCaptureResourceType() { return ResourceType.Wood; }
		public override float GetCaptureResourceNeeded() { return 5.0f; }

		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(-1, -5); } }
		public override float EntranceAngle { get { return 0.0f; } }

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_Restaurant));
		}

		public static Restaurant Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			Restaurant restaurant = new Restaurant();
			restaurant.Tile = tile;
			restaurant.Orientation = orientation;
			restaurant.Init();
			return restaurant;
		}
	}

	/// <summary>
	/// Shack with two internal slots and extents x -1..2, y -1..1. Its damage capacity of 15 sits
	/// between the outhouse's 10 and the pillbox's 20.
	/// </summary>
	public class Shack : Building
	{
		public override GameObjectType GetGameObjectType() { return GameObjectType.Shack; }

		public override BasicModelWrapper Model { get { return Building.ShackModel; } }
		
		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-1, -1); } }
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord( 2, 1); } }

		public override float Height { get { return 3.3f; } }

		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
			InhabitantSlotDef.CreateInternal()
		};
		static int BUILDING_Shack = StringUtil.JenkinsHash("BUILDING_Shack");

		public override float GetMaxDamage() { return 15.0f; }
		public override float GetMaxInventoryWeight() { return 800.0f; }

		public override ResourceType GetRepairResourceType() { return ResourceType.Wood; }
		public override float GetRepairResourceNeeded() { return 2.0f; }

		public override ResourceType GetCaptureResourceType() { return ResourceType.Wood; }
		public override float GetCaptureResourceNeeded() { return 1.0f; }

		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(0, -2); } }
		public override float EntranceAngle { get { return 0.0f; } }

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_Shack));
		}

		public static Shack Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			Shack shack = new Shack();
			shack.Tile = tile;
			shack.Orientation = orientation;
			shack.Init();
			return shack;
		}
	}

	/// <summary>
	/// Wooden watch tower: zero-size extents, one external slot, and the only raycast override in
	/// this file.
	/// </summary>
	public class WatchTower : Building
	{
		public override GameObjectType GetGameObjectType() { return GameObjectType.WatchTower; }

		public override BasicModelWrapper Model { get { return Building.WatchTowerModel; } }

		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(0, 0); } }
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord(0, 0); } }

		public override float Height { get { return 5.2f; } }

		/// <summary>
		/// The external slot is offset to y 3.05, the same y ConcreteWatchTower uses, on a tower
		/// 5.2 high.
		/// </summary>
		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateExternal(new Vector3(0, 3.05f, 0), 4.0f, 10, 5, 10),
		};
		static int BUILDING_WatchTower = StringUtil.JenkinsHash("BUILDING_WatchTower");

		public override float GetMaxInventoryWeight() { return 100.0f; }
		public override float GetMaxDamage() { return 10.0f; }

		public override ResourceType GetRepairResourceType() { return ResourceType.Wood; }
		public override float GetRepairResourceNeeded() { return 3.0f; }

		public override ResourceType GetCaptureResourceType() { return ResourceType.Wood; }
		public override float GetCaptureResourceNeeded() { return 1.0f; }

		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(0, 1); } }
		public override float EntranceAngle { get { return (float)Math.PI; } }

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_WatchTower));
		}

		public static WatchTower Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			WatchTower watchTower = new WatchTower();
			watchTower.Tile = tile;
			watchTower.Orientation = orientation;
			watchTower.Init();
			return watchTower;
		}

		/// <summary>
		/// If bit 2048 of flags is set, bit 4 is added before the call goes to Building.Raycast.
		/// flags is an int passed by value, so the caller's variable is unchanged.
		/// </summary>
		public override float? Raycast(Ray ray, int flags, ref Vector3 normal, ref Bone bone, ref Vector3 hitPosInBoneSpace,
			Character source, TileObject target)
		{
			// Example: flags 2048 becomes 2052; flags 2 stays 2 and passes through untouched.
			if ((flags & 2048) != 0)
			{
				flags |= 4;
			}
			return base.Raycast(ray, flags, ref normal, ref bone, ref hitPosInBoneSpace, source, target);
		}
	}

	/// <summary>
	/// Concrete variant of the watch tower. It has twice the damage (20) and inventory (200), is
	/// not flammable, is repaired with cement but captured with wood, and has no raycast override.
	/// </summary>
	public class ConcreteWatchTower : Building
	{
		public override GameObjectType GetGameObjectType() { return GameObjectType.ConcreteWatchTower; }

		public override BasicModelWrapper Model { get { return Building.ConcreteWatchTowerModel; } }

		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-1, 0); } }
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord(0, 1); } }

		public override float Height { get { return 5.4f; } }

		/// <summary>
		/// The slot offset (-0.5, 3.05, 0.25) differs from WatchTower's only in x and z. The
		/// extents likewise move to x -1..0 and y 0..1.
		/// </summary>
		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateExternal(new Vector3(-0.5f, 3.05f, 0.25f), 4.0f, 10, 5, 10),
		};
		static int BUILDING_ConcreteWatchTower = StringUtil.JenkinsHash("BUILDING_ConcreteWatchTower");

		public override float GetMaxInventoryWeight() { return 200.0f; }
		public override float GetMaxDamage() { return 20.0f; }
		public override bool IsFlammable() { return false; }

		public override ResourceType GetRepairResourceType() { return ResourceType.Cement; }
		public override float GetRepairResourceNeeded() { return 3.0f; }

		public override ResourceType GetCaptureResourceType() { return ResourceType.Wood; }
		public override float GetCaptureResourceNeeded() { return 1.0f; }

		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(-1, 2); } }
		public override float EntranceAngle { get { return (float)Math.PI; } }

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_ConcreteWatchTower));
		}

		public static ConcreteWatchTower Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			ConcreteWatchTower concreteWatchTower = new ConcreteWatchTower();
			concreteWatchTower.Tile = tile;
			concreteWatchTower.Orientation = orientation;
			concreteWatchTower.Init();
			return concreteWatchTower;
		}
	}

	/// <summary>
	/// Water tower with one internal slot. It overrides neither capture resource type nor amount,
	/// so both come from Building.
	/// </summary>
	public class WaterTower : Building
	{
		public override GameObjectType GetGameObjectType() { return GameObjectType.WaterTower; }

		public override BasicModelWrapper Model { get { return Building.WaterTowerModel; } }

		public override Texture2D InteriorTexture { get { return Building.HouseInterior1Tex; } }

		public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-1, 0); } }
		public override TerrainCoord ExtentsMax { get { return new TerrainCoord(0, 1); } }

		public override float Height { get { return 5.5f; } }

		static InhabitantSlotDef[] _slots = new InhabitantSlotDef[]
		{
			InhabitantSlotDef.CreateInternal(),
		};
		static int BUILDING_WaterTower = StringUtil.JenkinsHash("BUILDING_WaterTower");

		public override float GetMaxDamage() { return 10.0f; }
		public override float GetMaxInventoryWeight() { return 200.0f; }

		public override ResourceType GetRepairResourceType() { return ResourceType.Wood; }
		/// <summary>
		/// Repair takes 4 wood.
		/// </summary>
		public override float GetRepairResourceNeeded() { return 4.0f; }

		public override InhabitantSlotDef[] GetInhabitantSlotDefs() { return _slots; }

		public override TerrainCoord EntranceOffset { get { return new TerrainCoord(0, 2); } }
		public override float EntranceAngle { get { return (float)Math.PI; } }

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GameImpl.Translate(BUILDING_WaterTower));
		}

		public static WaterTower Spawn(TerrainCoord tile, Prop.OrientationType orientation)
		{
			WaterTower waterTower = new WaterTower();
			waterTower.Tile = tile;
			waterTower.Orientation = orientation;
			waterTower.Init();
			return waterTower;
		}
	}
}
