/*
 * Keeps a guard at its assigned tower tile by recomputing each step in CalcNextStep: enter the
 * building standing there, wait five seconds once inside, or, with no building, walk to the tile
 * and wait on it. A failed entry records the session time and ends the steps, after which
 * IsPossible refuses an inactive goal for MinTimeBetweenAttempts.
 */
using System;

namespace ZombieApocalypse
{
	/// <summary>
	/// The guard role: goes into the building at Character.GuardTowerLocation (a watch tower) and
	/// stays there; without a building there it stands watch on that tile. A failed attempt waits
	/// MinTimeBetweenAttempts.
	/// </summary>
	public class GuardGoal : StateMachineGoal
	{
		/// <summary>
		/// A failure at session time 100 s keeps an inactive goal from starting again before 110 s.
		/// </summary>
		public static TimeSpan MinTimeBetweenAttempts = TimeSpan.FromSeconds(10);

		/// <summary>
		/// A year back, so the first attempt is not held up.
		/// </summary>
		TimeSpan _lastAttemptedTime = TimeSpan.FromDays(-365);

		public GuardGoal()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.GuardGoal;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			// Stored with the base state, so the cooldown after a failed entry is kept.
			reflector.Add(ref _lastAttemptedTime);
		}

		public void ResetLastAttemptedTime()
		{
			_lastAttemptedTime = TimeSpan.FromDays(-365);
		}

		Building GetTower(Character character)
		{
			TerrainCoord tile = character.GuardTowerLocation;
			if (tile == TerrainCoord.Invalid)
				return null;
			// Null when the tile holds no prop, or a prop that is not a Building.
			return Terrain.Instance.GetProp(tile.X, tile.Y) as Building;
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			if (character.Role != Role.Guard || character.GuardTowerLocation == TerrainCoord.Invalid)
				return false;
			if (!character.CanBreakOutOfDirectControlForMinorAI())
				return false;
			// The cooldown only blocks starting; an already active goal is not dropped by it.
			if (!this.Active && Session.Instance.Time - _lastAttemptedTime < MinTimeBetweenAttempts)
				return false;
			return base.IsPossible(character, parent);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			SetSubGoal(character, parent, CalcNextStep(character));
		}

		Goal CalcNextStep(Character character)
		{
			Building tower = GetTower(character);
			if (tower != null)
			{
				if (character.InsideBuilding == tower)
					return new Wait(TimeSpan.FromSeconds(5));
				return new MoveToAndEnterBuilding(character, tower);
			}
			if (character.Tile != character.GuardTowerLocation)
				return new MoveAsCloseAsPossibleTo(MovementType.Walk, character.GuardTowerLocation);
			return new Wait(TimeSpan.FromSeconds(5));
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			MoveToAndEnterBuilding enter = this.SubGoal as MoveToAndEnterBuilding;
			if (enter != null && !enter.Success)
			{
				_lastAttemptedTime = Session.Instance.Time;
				return null;
			}
			// Recomputed after every step, so a finished wait checks again whether the guard is
			// still inside the tower.
			return CalcNextStep(character);
		}
	}
}
