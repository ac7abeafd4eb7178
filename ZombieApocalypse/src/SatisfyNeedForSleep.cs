/*
 * Makes a character sleep by deciding whether sleep is allowed, scoring its urgency from sleep
 * deprivation, and on activation either idling in place if the character can already sleep or
 * choosing the nearest suitable building to enter. After a successful entry the next subgoal is
 * Idle. A failed search stamps _lastSearchedTime, which IsPossible uses to block new searches
 * until MinTimeBetweenSearches has passed.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CoreLib;

//----------------------------------------------------------------------------

namespace ZombieApocalypse
{
	class SatisfyNeedForSleep : StateMachineGoal
	{
		public static TimeSpan MinTimeBetweenSearches = TimeSpan.FromSeconds(10.0);
		public static Profiler _Timer = new Profiler("Update.SleepGoalSearch");

		/// <summary>
		/// Session time of the last failed or abandoned search, and the start of the cooldown
		/// checked in IsPossible.
		/// </summary>
		private TimeSpan _lastSearchedTime;

		public SatisfyNeedForSleep()
		{
		}

		public override Texture2D GetOverheadActionIcon()
		{
			return Cursor.CursorSleep;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);

			reflector.Add(ref _lastSearchedTime);
		}

		public override GoalType GetGoalType()
		{
			return GoalType.SatisfyNeedForSleep;
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			if (character.GetDontSimulateSurvivalFactorsUntilDiscovered()
				|| character.GetDontSimulateSurvivalFactorsUntilJoinCommunity())
				return false;

			if (character.CanSleep())
				return true;

			if (character.CanFollowPlayer && !character.IsControllableByPlayer() && character.GetSleepDeprivation() < Character.SleepDeprivationCriticalTime)
				return false;

			if (character.HasBeenPlayerControlledRecently(character.GetSleepDeprivation() >= Character.SleepDeprivationCriticalTime))
				return false;

			// The cooldown and sibling-goal checks apply only before activation, so they never
			// cancel a sleep already under way.
			if (!Active)
			{
				if (Session.Instance.Time - _lastSearchedTime < MinTimeBetweenSearches)
					return false;

				SurvivorGoal parentSurvivorGoal = parent as SurvivorGoal;
				if (parentSurvivorGoal != null)
				{
					// An unfinished hunger, thirst or ammo-restock subgoal of the parent survivor
					// goal is not interrupted by a new sleep search.
					if (parentSurvivorGoal.SubGoal != null && !parentSurvivorGoal.SubGoal.Finished)
					{
						GoalType subGoalType = parentSurvivorGoal.SubGoal.GetGoalType();
						if (subGoalType == GoalType.SatisfyHunger
							|| subGoalType == GoalType.SatisfyThirst
							|| subGoalType == GoalType.RestockAmmoGoal)
							return false;
					}
				}
			}

			return base.IsPossible(character, parent);
		}
	
		public override float CalcPriority(Character character, Goal parent)
		{
			if (!character.IsSleeping() && character.GetSleepDeprivation() < Character.SleepyTime)
				return 0.0f;

			float priority = base.CalcPriority(character, parent);
			if (priority <= 0.0f)
				return 0.0f;

			float bonus = 0.0f;

			// Handle gatherers.
			if (character.Role == Role.Gatherer)
			{
				// Only consider sleeping if at or near home.
				float weight = GatherGoal.GetGatheredItemWeight(character);
				Building home = GatherGoal.GetBuildingToStoreSuppliesIn(character, weight);
				if (home != null)
				{
					if (character.Tile.GetDistSquared(home.Tile) > Character.GathererCloseToHomeDist * Character.GathererCloseToHomeDist
						|| character.HasGatheredItems())
					{
						// A gatherer who is away from home or carrying items gets zero priority
						// for a new sleep goal unless deprivation is critical, so it delivers
						// first.
						if (!Active && character.GetSleepDeprivation() < Character.SleepDeprivationCriticalTime)
							return 0.0f;
					}
					else
					{
						// A gatherer near home with empty hands gets a bonus, which is larger for
						// starting sleep (1.25) than for continuing it (0.75).
						bonus = (Active ? 0.75f : 1.25f);
					}
				}
			}

			// The fraction is 0 at SleepyTime and 1 at the critical time, so halfway adds 0.5 and
			// critical adds 2.0. A sleeping character below SleepyTime has a negative fraction,
			// and squaring turns it into a positive amount.
			float fraction = (character.GetSleepDeprivation() - Character.SleepyTime) / (Character.SleepDeprivationCriticalTime - Character.SleepyTime);
			return priority
				+ fraction * fraction * 2.0f
				+ bonus;
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);

			// If already tired, sleep anywhere for a bit.
			if (character.CanSleep())
			{
				SetSubGoal(character, parent, new Idle());
				return;
			}

			// Otherwise, find somewhere to sleep.
			Session session = Session.Instance;
			Terrain terrain = Terrain.Instance;
			TerrainCoord tile = character.Tile;
			bool isControllableByPlayer = character.IsControllableByPlayer();
			bool extendedSearch = false;

			// Player-controllable characters search a smaller radius (80) than others (200).
			float bestDist = (isControllableByPlayer ? 80.0f : 200.0f);
			Building bestBuilding = null;

			// If getting close to the drop dead stage, extend search range.
			if (character.GetSleepDeprivation() >= Character.SleepDeprivationDieTime - Sun.DayLengthSecs)
			{
				// Within one day of SleepDeprivationDieTime the radius is unlimited, and buildings
				// of other communities become candidates.
				bestDist = float.MaxValue;
				extendedSearch = true;
			}

			using (ProfileMarker profileMarker = new ProfileMarker(_Timer))
			{
				foreach (Prop prop in Session.Instance.BuildingManager.Buildings)
				{
					Building building = prop as Building;
					if (building != null
						&& building.CanEnter(character))
					{
						float dist = building.Tile.GetDist(tile);

						if (building.Community != character.Community)
						{
							if (!extendedSearch)
								continue;
							// The 250 penalty means a foreign building wins only if it is more
							// than 250 closer than any own-community option.
							dist += 250.0f;
						}
						else
						{
							// Towers, pillboxes and outhouses are made to look farther away, so
							// ordinary buildings are preferred at similar distances.
							switch (prop.GetGameObjectType())
							{
								case GameObjectType.WatchTower:
								case GameObjectType.WaterTower:
									dist += 50.0f;
									break;

								case GameObjectType.Outhouse:
									dist += 30.0f;
									break;

								case GameObjectType.Pillbox:
								case GameObjectType.ConcreteWatchTower:
									dist += 50.0f;
									break;
							}
						}

						// A candidate must have internal slots and be strictly closer than the
						// current best. For player-controllable characters, at least one of its
						// corner tiles must also be explored.
						if (building.HasAnyInternalSlots()
							&& (!isControllableByPlayer || terrain.FogOfWar.IsAnyTileInRectCornersExplored(building.GetMinTile(), building.GetMaxTile()))
							&& dist < bestDist)
						{
							bestBuilding = building;
							bestDist = dist;
						}
					}
				}
			}

			if (bestBuilding != null)
			{
				// The line is spoken only when no Pip speech bubble is showing.
				if (character.IsControllableByPlayer() && Hud.Instance.SpeechBubbleManager.PipSpeechBubble == null)
				{
					Speech speech = StoryManager.Instance.GetSpeechForSituation(character, null, SpeechSituation.GoingToBed);
					if (speech != null)
						character.Speak(speech);
				}

				SetSubGoal(character, parent, new MoveToAndEnterBuilding(character, bestBuilding));
			}
			else
			{
				// With no building found, the search time is recorded and the goal finishes, so
				// IsPossible rejects a retry for the next 10 seconds.
				_lastSearchedTime = session.Time;
				Finished = true;
			}
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			// A successful entry continues as Idle inside the building. Any other outcome restarts
			// the search cooldown.
			if (SubGoal is MoveToAndEnterBuilding && (SubGoal as MoveToAndEnterBuilding).Success)
				return new Idle();

			// If couldn't find a building to sleep in, don't search for one again for a while.
			_lastSearchedTime = Session.Instance.Time;

			return base.GetNextSubGoal(character, parent);
		}
	}
}
