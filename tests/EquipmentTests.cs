using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CoreLib;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// Inventories, guns, gates and prop damage, through the project's own classes. Only the
	/// managers these rules use are put in place; characters are bare objects with an inventory
	/// (no graphics or content).
	/// </summary>
	public class EquipmentTests
	{
		static T Bare<T>()
		{
			return (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
		}

		static void NewWorld()
		{
			new GameObjectManager();
			Session session = Bare<Session>();
			session.CommunityManager = new CommunityManager();
			session.BuildingManager = new BuildingManager();
			session.SpecialEffectManager = new SpecialEffectManager();
			Session.Instance = session;
		}

		static Character MakeCharacter()
		{
			Character c = Bare<Character>();
			c.Alive = true;
			c.Inventory = new EquipmentContainer();
			c.Injuries = new List<Injury>();
			return c;
		}

		static T Spawned<T>(T item, int amount) where T : Equipment
		{
			item.SetNewAmount(amount);
			item.Init();
			return item;
		}

		[Fact]
		public void MovingEquipmentBetweenContainersKeepsCountsAndWeightsAndRefusesWhatDoesNotFit()
		{
			NewWorld();
			Crate from = new Crate();
			Crate to = new Crate();
			Equipment planks = Spawned(new WoodPlanks(), 2);
			from.Inventory.Add(from, planks);

			// One plank moved over: the stack is split, each side holds one plank's weight.
			to.Inventory.Add(to, from.Inventory.Take(from, planks, 1));
			Assert.Equal(1, from.Inventory.CountItemsOfType(GameObjectType.WoodPlanks));
			Assert.Equal(1, to.Inventory.CountItemsOfType(GameObjectType.WoodPlanks));
			Assert.Equal(25.0f, from.Inventory.GetWeight());
			Assert.Equal(25.0f, to.Inventory.GetWeight());

			// The last plank joins the stack already there; the source is left empty.
			to.Inventory.Add(to, from.Inventory.Take(from, planks, 1));
			Assert.Equal(0, from.Inventory.Count);
			Assert.Equal(1, to.Inventory.Count);
			Assert.Equal(2, to.Inventory.GetItem(0).Amount);
			Assert.Equal(50.0f, to.Inventory.GetWeight());

			// The crate (50 at most) is full: a sack of cement does not fit, a planks stack back does.
			Equipment cement = Spawned(new Cement(), 1);
			Assert.False(to.HasInventorySpaceFor(cement.GetWeight()));
			Assert.Equal(0, to.GetAmountOfEquipmentThatCanBeStored(cement));
			Assert.Equal(2, from.GetAmountOfEquipmentThatCanBeStored(planks));
		}

		[Fact]
		public void AGunFiresOnlyWithAmmoAndReloadsFromTheCarriersInventory()
		{
			NewWorld();
			Character carrier = MakeCharacter();
			Pistol pistol = Spawned(new Pistol(), 1);
			carrier.Inventory.Add(carrier, pistol);
			carrier.Inventory.Add(carrier, Spawned(new PistolAmmo(), 10));
			carrier.EquipedItem = pistol;

			// Empty: pulling the trigger does nothing at all (the bare carrier has no body to aim).
			pistol.OnFired(carrier, null, false, false, false);
			Assert.Equal(0, pistol.CurrentAmmo);

			AnimationEvent reload = new AnimationEvent(AnimationEventType.Reload, TimeSpan.Zero, true);
			carrier.OnAnimationEvent(reload);
			Assert.Equal(pistol.GetMaxAmmo(), pistol.CurrentAmmo);
			Assert.Equal(3, carrier.Inventory.GetAmmoCountOfType(AmmoType.Pistol, false));
			Assert.Equal(10, carrier.Inventory.GetAmmoCountOfType(AmmoType.Pistol, true));

			// Two rounds spent: the reload tops up from the stack; the last three empty it.
			pistol.CurrentAmmo -= 2;
			carrier.OnAnimationEvent(reload);
			Assert.Equal(7, pistol.CurrentAmmo);
			pistol.CurrentAmmo = 0;
			carrier.OnAnimationEvent(reload);
			Assert.Equal(1, pistol.CurrentAmmo);
			Assert.Null(carrier.Inventory.GetAmmoOfType(AmmoType.Pistol));
			Assert.Equal(1, carrier.Inventory.Count);
		}

		[Fact]
		public void AGateOpensClosesAndStaysLockedToThoseWithoutItsKey()
		{
			NewWorld();
			Session.Instance.CommunityManager.PlayerCommunity = new Community();
			FenceGate gate = new FenceGate();
			gate.SetUniqueID(StringUtil.JenkinsHash("UNIQUEID_DejadoCarParkGate"));
			Character stranger = MakeCharacter();
			Character keyHolder = MakeCharacter();
			keyHolder.Inventory.Add(keyHolder, Spawned(new DejadoCarParkKey(), 1));
			TerrainCoord tile = new TerrainCoord(1, 1);

			Assert.Equal(GateState.Closed, gate.GateState);
			Assert.True(gate.Open(stranger));
			Assert.Equal(GateState.Open, gate.GateState);
			Assert.False(gate.IsImpassable(stranger, 0, tile, CompressedTerrainCoord.Invalid));
			gate.Close(stranger);
			Assert.Equal(GateState.Closed, gate.GateState);

			Assert.True(gate.Lock(keyHolder));
			Assert.False(gate.Open(stranger));
			Assert.Equal(GateState.Locked, gate.GateState);
			Assert.False(gate.CanOpenMe(stranger, false));
			Assert.True(gate.IsImpassable(stranger, 0, tile, CompressedTerrainCoord.Invalid));
			Assert.False(gate.IsImpassable(keyHolder, 0, tile, CompressedTerrainCoord.Invalid));

			Assert.True(gate.Open(keyHolder));
			Assert.Equal(GateState.Open, gate.GateState);
		}

		[Fact]
		public void APropsDamageLeadsToItsDestruction()
		{
			NewWorld();
			Terrain terrain = new Terrain();
			terrain.InitSize(16);
			Well well = Well.Spawn(new TerrainCoord(5, 5), Prop.OrientationType.Deg90);
			Assert.Contains(well, Session.Instance.BuildingManager.Buildings);
			Assert.Same(well, terrain.GetProp(5, 5));

			// Half its maximum: scorched but standing.
			well.OnExplosionImpact(null, well, well.GetBoundingBoxCentre(), well.GetMaxDamage() / 2, 3.0f, false);
			Assert.Equal(0.5f, well.GetDamageFraction(), 3);
			Assert.Single(well.DamagePoints);
			Assert.False(well.Destroyed);

			// The rest destroys it; it sinks away and is removed from the world.
			well.OnExplosionImpact(null, well, well.GetBoundingBoxCentre(), well.GetMaxDamage(), 3.0f, false);
			Assert.True(well.Destroyed);
			for (int i = 0; i < 10 && !well.Deleted; ++i)
				Session.Instance.BuildingManager.Update(TimeSpan.FromSeconds(1));
			Assert.True(well.Deleted);
			Assert.DoesNotContain(well, Session.Instance.BuildingManager.Buildings);
			Assert.Null(terrain.GetProp(5, 5));
		}
	}
}
