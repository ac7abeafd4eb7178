using System;
using System.Collections.Generic;
using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// The builder role: works through the queued construction sites (Buildings) one at a time.
	/// For each it fetches the missing resources from nearby buildings, takes out the toolbox,
	/// walks up to the site and hammers (BuildAnim); each Build event puts one resource in. When
	/// all resources are in, the building is finished and the builder steps out of the site.
	/// </summary>
	public class BuildGoal : StateMachineGoal
	{
		/// <summary>
		/// How many fences a builder may have queued at once.
		/// </summary>
		public static int MaxQueuedFences = 10;

		public static TimeSpan MinTimeBetweenAttempts = TimeSpan.FromSeconds(10);

		public List<TileObject> Buildings = new List<TileObject>();

		/// <summary>
		/// A year back, so the first attempt is not held up.
		/// </summary>
		TimeSpan _lastAttemptedTime = TimeSpan.FromDays(-365);

		public BuildGoal()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.BuildGoal;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _lastAttemptedTime);
			int count = this.Buildings.Count;
			reflector.Add(ref count);
			if (reflector.IsDeserialising)
				this.Buildings.Clear();
			for (int i = 0; i < count; i++)
			{
				TileObject building = reflector.IsDeserialising ? null : this.Buildings[i];
				reflector.Add(ref building);
				if (reflector.IsDeserialising && building != null)
					this.Buildings.Add(building);
			}
		}

		#region Queue
		/// <summary>
		/// The tile outside the building's footprint nearest to the character that can be stood on.
		/// </summary>
		public static TerrainCoord FindSuitableExitTileStatic(Character c, TileObject building)
		{
			Terrain terrain = Terrain.Instance;
			TerrainCoord min = building.GetMinTile() - new TerrainCoord(1, 1);
			TerrainCoord max = building.GetMaxTile() + new TerrainCoord(1, 1);
			TerrainCoord best = c.Tile;
			float bestDistSq = float.MaxValue;
			for (int y = min.Y; y <= max.Y; y++)
			{
				for (int x = min.X; x <= max.X; x++)
				{
					// Only the ring around the footprint.
					if (x != min.X && x != max.X && y != min.Y && y != max.Y)
						continue;
					if (terrain.IsImpassable(x, y, 3, c, building))
						continue;
					TerrainCoord tile = new TerrainCoord(x, y);
					float distSq = c.Tile.GetDistSquared(tile);
					if (distSq < bestDistSq)
					{
						best = tile;
						bestDistSq = distSq;
					}
				}
			}
			return best;
		}

		public void AddBuilding(Character c, TileObject building)
		{
			if (!this.Buildings.Contains(building))
				this.Buildings.Add(building);
			ResetLastAttemptedTime();
		}

		public void ForgetBuildings()
		{
			this.Buildings.Clear();
		}

		/// <summary>
		/// True while the character stands on the footprint of the site being built.
		/// </summary>
		public bool IsInsideBuilding(Character c)
		{
			if (this.Buildings.Count == 0)
				return false;
			TileObject building = this.Buildings[0];
			return c.Tile.IsWithinBounds(building.GetMinTile(), building.GetMaxTile());
		}

		/// <summary>
		/// A queued site was removed: forget it, and if it was being built, step off it.
		/// </summary>
		public void OnBuildingGotDeleted(Character c, SurvivorGoal parent, TileObject building)
		{
			bool current = this.Buildings.Count > 0 && this.Buildings[0] == building;
			this.Buildings.Remove(building);
			if (current && this.Active)
				SetSubGoal(c, parent, null);
		}

		public void ResetLastAttemptedTime()
		{
			_lastAttemptedTime = TimeSpan.FromDays(-365);
		}

		public void SetLastAttemptedTimeToNow()
		{
			_lastAttemptedTime = Session.Instance.Time;
		}
		#endregion

		public override bool IsPossible(Character character, Goal parent)
		{
			if (character.Role != Role.Builder || this.Buildings.Count == 0 || !character.InTerrain)
				return false;
			if (!this.Active && Session.Instance.Time - _lastAttemptedTime < MinTimeBetweenAttempts)
				return false;
			return base.IsPossible(character, parent);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			Goal next = CalcNextStep(character, parent);
			if (next != null)
				SetSubGoal(character, parent, next);
			else
				this.Finished = true;
		}

		/// <summary>
		/// The first resource the site still lacks, or Invalid when it has everything.
		/// </summary>
		static ResourceType GetNeededResource(TileObject building)
		{
			Buildable buildable = Buildable.FindByType(building.GetGameObjectType());
			UnderConstructionInfo info = building.GetUnderConstructionInfo();
			if (buildable == null || info == null)
				return ResourceType.Invalid;
			for (int i = 0; i < buildable.Resources.Length; i++)
			{
				if (info.ResourcesUsed[i] < buildable.Resources[i])
					return (ResourceType)i;
			}
			return ResourceType.Invalid;
		}

		static int GetNeededAmount(TileObject building, ResourceType type)
		{
			Buildable buildable = Buildable.FindByType(building.GetGameObjectType());
			return buildable.Resources[(int)type] - building.GetUnderConstructionInfo().ResourcesUsed[(int)type];
		}

		/// <summary>
		/// All resources are in: the building stands.
		/// </summary>
		static void FinishConstruction(Character character, TileObject building)
		{
			building.SetUnderConstructionInfo(null);
			Terrain.Instance.BuildMinimap(building.GetMinTile(), building.GetMaxTile());
			StoryManager.Instance.SetConditionsDirty();
		}

		Goal CalcNextStep(Character character, Goal parent)
		{
			while (this.Buildings.Count > 0)
			{
				TileObject building = this.Buildings[0];
				if (building.Deleted || building.GetUnderConstructionInfo() == null)
				{
					this.Buildings.RemoveAt(0);
					continue;
				}

				Buildable buildable = Buildable.FindByType(building.GetGameObjectType());
				if (buildable == null)
				{
					this.Buildings.RemoveAt(0);
					continue;
				}
				if (!character.CanBuild(buildable))
				{
					Hud.Instance.HintManager.OnConstructionSkillTooLowToResume(character, buildable.Level);
					StopBuilding(character);
					return null;
				}

				ResourceType needed = GetNeededResource(building);
				if (needed == ResourceType.Invalid)
				{
					FinishConstruction(character, building);
					this.Buildings.RemoveAt(0);
					SetTarget(character, parent, null);
					// Step off the finished building.
					if (character.Tile.IsWithinBounds(building.GetMinTile(), building.GetMaxTile()))
						return new MoveTo(MovementType.Walk, FindSuitableExitTileStatic(character, building));
					continue;
				}

				building.GetUnderConstructionInfo().Builder = character;
				SetTarget(character, parent, character.GetOrCreateTarget(building));

				if (!(character.EquipedItem is Toolbox))
				{
					Equipment toolbox = character.Inventory.FindItemOfType(GameObjectType.Toolbox);
					if (toolbox == null)
					{
						StopBuilding(character);
						return null;
					}
					return new Equip(toolbox);
				}

				Equipment resource = character.Inventory.GetResourceOfType(needed);
				if (resource == null)
				{
					Prop source = FindNearestBuildingWithResource(character, needed);
					if (source == null)
					{
						StopBuilding(character);
						return null;
					}
					Equipment item = source.GetInventory().GetResourceOfType(needed);
					// As RepairGoal does: with no room to carry one, say so and stop.
					if (!character.HasInventorySpaceFor(item.GetWeight()))
					{
						character.Speak(StoryManager.Instance.GetSpeechForSituation(character, null, SpeechSituation.GatherTooHeavy));
						StopBuilding(character);
						return null;
					}
					return new MoveToAndTake(character, source, item, GetNeededAmount(building, needed), false, MovementType.Walk);
				}

				if (!MoveAdjacentToTarget.IsNextTo(character, building))
					return new MoveAdjacentToTarget(MovementType.Walk);
				return new BuildAnim(building);
			}

			// Everything built.
			StopBuilding(character);
			return null;
		}

		void StopBuilding(Character character)
		{
			_lastAttemptedTime = Session.Instance.Time;
			character.SetRole(Role.None, true);
		}

		Prop FindNearestBuildingWithResource(Character character, ResourceType type)
		{
			Prop best = null;
			float bestDistSq = float.MaxValue;
			foreach (Prop prop in Session.Instance.BuildingManager.Buildings)
			{
				if (prop.GetUnderConstructionInfo() != null || prop.GetInventory().GetResourceOfType(type) == null)
					continue;
				Building building = prop as Building;
				if (building != null && !building.CouldEnterIfNotFull(character))
					continue;
				float distSq = (prop.PosXZ - character.PosXZ).LengthSquared();
				if (distSq < bestDistSq)
				{
					best = prop;
					bestDistSq = distSq;
				}
			}
			return best;
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			MoveTo move = this.SubGoal as MoveTo;
			MoveToAndTake take = this.SubGoal as MoveToAndTake;
			if ((move != null && !move.Success && !(move.GetGoalType() == GoalType.MoveTo)) || (take != null && take.AmountRetrieved == 0))
			{
				// Could not get there or got nothing: try again later.
				_lastAttemptedTime = Session.Instance.Time;
				return null;
			}
			return CalcNextStep(character, parent);
		}
	}
}
