using System.Collections.Generic;

namespace ZombieApocalypse
{
	/// <summary>
	/// The top goal of every living, non-zombie character: picks between idling at the hang-out,
	/// the community role (gathering, farming, guarding, building, repairing), personal needs,
	/// following the squad leader, scripted moves, leader commands, conversations and panic.
	/// </summary>
	public class SurvivorGoal : PrioritiserGoal
	{
		/// <summary>
		/// The role seen at the last update, to notice a new repair or capture order.
		/// </summary>
		Role _lastRole = Role.None;

		static List<TileObject> _objectsAtTile = new List<TileObject>();

		public SurvivorGoal()
		{
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _lastRole);
		}

		/// <summary>
		/// A character newly told to repair or capture works on the building at its hang-out
		/// location (where the order pointed).
		/// </summary>
		public override void Update(Character character, Goal parent)
		{
			if (character.Role != _lastRole)
			{
				_lastRole = character.Role;
				if (_lastRole == Role.Repairing || _lastRole == Role.Capturing)
				{
					RepairGoal repairGoal = FindSubGoalByType(GoalType.RepairGoal) as RepairGoal;
					TileObject building = FindBuildingAt(character.HangOutLocation);
					if (repairGoal != null && building != null)
						repairGoal.SetBuilding(character, this, building, _lastRole == Role.Capturing);
				}
			}
			base.Update(character, parent);
		}

		static TileObject FindBuildingAt(TerrainCoord tile)
		{
			if (tile == TerrainCoord.Invalid)
				return null;
			TileObject found = null;
			Terrain.Instance.GetObjectsInRect(tile, tile, _objectsAtTile);
			foreach (TileObject obj in _objectsAtTile)
			{
				if (!(obj is Character) && !(obj is Maize))
				{
					found = obj;
					break;
				}
			}
			_objectsAtTile.Clear();
			return found;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.SurvivorGoal;
		}

		/// <summary>
		/// Fixed weights: the role goals 2 beat idling (1); needs add their own urgency on top of
		/// their base; following 4, scripted moves 8, commands and conversations 16, panic 32.
		/// A loaded goal keeps its saved candidates.
		/// </summary>
		public override void OnActivate(Character character, Goal parent)
		{
			if (this.SubGoals.Count == 0)
			{
				AddSubGoal(new BoredGoal(), 1f);
				AddSubGoal(new RestockAmmoGoal(), 1f);
				AddSubGoal(new SatisfyNeedForSleep(), 1f);
				AddSubGoal(new GatherGoal(), 2f);
				AddSubGoal(new FarmingGoal(), 2f);
				AddSubGoal(new GuardGoal(), 2f);
				AddSubGoal(new BuildGoal(), 2f);
				AddSubGoal(new RepairGoal(), 2f);
				AddSubGoal(new ConsumeGift(), 2.5f);
				AddSubGoal(new FollowGoal(), 4f);
				AddSubGoal(new ScriptedGoal(), 8f);
				AddSubGoal(new ObeyLeaderGoal(), 16f);
				AddSubGoal(new Conversation(), 16f);
				if (character.PlayDead)
					AddSubGoal(new PlayDead(), 16f);
				AddSubGoal(new PanicGoal(), 32f);
			}

			base.OnActivate(character, parent);

			// A marker set before this goal existed still applies.
			if (character.ScriptedGoalMarker != null)
				GetScriptedGoal().SetMarker(character, this, character.ScriptedGoalMarker, MovementType.Walk, false, 0);
		}

		public ScriptedGoal GetScriptedGoal()
		{
			return FindSubGoalByType(GoalType.ScriptedGoal) as ScriptedGoal;
		}

		public void SetScriptedGoalMarker(Character character, Goal parent, TileObject marker, MovementType movementType, bool disableWhenReachedMarker, float priorityOverride)
		{
			ScriptedGoal scriptedGoal = GetScriptedGoal();
			if (scriptedGoal != null)
				scriptedGoal.SetMarker(character, this, marker, movementType, disableWhenReachedMarker, priorityOverride);
		}

		/// <summary>
		/// A command without a goal but with a construction site as target (the player placing or
		/// resuming a building) queues the site for the builder role.
		/// </summary>
		public override void SetLeaderCommand(Character character, Goal parent, Goal command, TileObject target, bool fromPlayer)
		{
			if (command == null && target != null && target.GetUnderConstructionInfo() != null)
			{
				BuildGoal buildGoal = FindSubGoalByType(GoalType.BuildGoal) as BuildGoal;
				if (buildGoal != null)
					buildGoal.AddBuilding(character, target);
			}

			ObeyLeaderGoal obeyLeader = GetObeyLeaderGoal();
			if (obeyLeader != null)
				obeyLeader.SetCommand(character, this, command, target, fromPlayer);
		}
	}
}
