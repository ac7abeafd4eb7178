using System;
using System.Collections.Generic;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// The object registry behind every session: ids, lookups, the type factory and the save of
	/// the whole object set. These need no content, so they run without the game's data files.
	/// </summary>
	[Collection("GameObjectManager")]
	public class SessionTests
	{
		[Fact]
		public void InitGivesIdsAndDeleteForgetsTheObject()
		{
			GameObjectManager manager = new GameObjectManager();
			Gold gold = new Gold(3);
			Cement cement = new Cement();
			gold.Init();
			cement.Init();

			Assert.NotEqual(0, gold.Id);
			Assert.NotEqual(gold.Id, cement.Id);
			Assert.Same(gold, manager.FindGameObjectByID(gold.Id));
			// GameObjects keeps the order in which the objects were initialised.
			Assert.Equal(new List<GameObject> { gold, cement }, manager.GameObjects);

			manager.RegisterUniqueID(1234, gold);
			// Unregistering with a different object leaves gold's registration in place.
			manager.UnregisterUniqueID(1234, cement);
			Assert.Same(gold, manager.GetObjectByUniqueID(1234));

			gold.Delete();
			Assert.Null(manager.FindGameObjectByID(gold.Id));
			Assert.DoesNotContain(gold, manager.GameObjects);
		}

		[Fact]
		public void CreateMakesTheTypeItIsAskedFor()
		{
			GameObjectType[] types = {
				GameObjectType.Gold, GameObjectType.WoodPlanks, GameObjectType.Bandages, GameObjectType.Bible,
				GameObjectType.PistolAmmo, GameObjectType.MedicalBook, GameObjectType.Community, GameObjectType.ActiveQuest,
			};
			foreach (GameObjectType type in types)
				Assert.Equal(type, GameObjectManager.Create(type).GetGameObjectType());

			// Invalid has no type, so Create gives null.
			Assert.Null(GameObjectManager.Create(GameObjectType.Invalid));
			// A type's enum value is the index of its name hash in TypeNameHashes.
			Assert.Equal(GameObjectType.Gold, (GameObjectType)GameObject.TypeNameHashes.IndexOf(CoreLib.StringUtil.JenkinsHash("Gold")));
		}

		[Fact]
		public void NearestTileIsClampedIntoTheObjectAndCaptureCompletesAtOne()
		{
			QuestDestination marker = new QuestDestination();
			marker.MinTile = new TerrainCoord(10, 20);
			marker.MaxTile = new TerrainCoord(14, 22);

			// (3, 40) is clamped into 10..14 by 20..22, which gives (10, 22).
			Assert.Equal(new TerrainCoord(10, 22), marker.GetNearestTileTo(new TerrainCoord(3, 40)));
			Assert.Equal(new TerrainCoord(12, 21), marker.GetNearestTileTo(new TerrainCoord(12, 21)));
			// The centre of 10..14 by 20..22 is (12, 21).
			Assert.Equal(new TerrainCoord(12, 21), marker.GetCentreTile());

			Assert.False(marker.CaptureBuilding(0.6f, null));
			Assert.Equal(0.6f, marker.GetCaptureFraction(), 3);
			// 0.6 + 0.4 reaches 1, which completes the capture and resets the fraction to 0.
			Assert.True(marker.CaptureBuilding(0.4f, null));
			Assert.Equal(0f, marker.GetCaptureFraction());
		}

		[Fact]
		public void SavedObjectsLoadWithTheirTypesIdsAndFields()
		{
			GameObjectManager saved = new GameObjectManager();
			Gold gold = new Gold(7);
			Cement cement = new Cement();
			gold.Init();
			cement.Init();
			// The deleted cement is not saved, so only gold and planks load, in that order.
			cement.Delete();
			WoodPlanks planks = new WoodPlanks();
			planks.Init();

			CustomBinaryWriterToMemory writer = new CustomBinaryWriterToMemory(1024);
			saved.Reflect(writer, null);
			byte[] bytes = new byte[writer._index];
			Array.Copy(writer._buffer, bytes, writer._index);

			GameObjectManager loaded = new GameObjectManager();
			List<GameObject> objects = new List<GameObject>();
			loaded.Reflect(new CustomBinaryReaderFromMemory(bytes), objects);

			Assert.Equal(2, objects.Count);
			Gold loadedGold = Assert.IsType<Gold>(objects[0]);
			Assert.Equal(gold.Id, loadedGold.Id);
			Assert.Equal(7, loadedGold.Amount);
			Assert.IsType<WoodPlanks>(objects[1]);
			// References between objects are resolved by Id while loading, before any Init.
			Assert.Same(objects[1], loaded.FindGameObjectByID(planks.Id));

			foreach (GameObject obj in objects)
				obj.Init();
			Assert.Equal(objects, loaded.GameObjects);

			// New objects never reuse a loaded Id.
			Gold more = new Gold(1);
			more.Init();
			// Ids continue above the highest loaded Id.
			Assert.True(more.Id > planks.Id);
		}
	}
}
