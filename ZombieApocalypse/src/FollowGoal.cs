using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Keeps a squad member near its squad leader: each follower has a place behind the leader
	/// (rows of three, along the direction the leader last moved in, see Character.FollowMeDirAngle)
	/// and walks, jogs or runs there whenever it is further than CalcMaxFollowerDist from it;
	/// otherwise it waits facing the leader.
	/// </summary>
	public class FollowGoal : StateMachineGoal
	{
		/// <summary>
		/// Further than this from its place (world units) a follower runs, closer it walks.
		/// </summary>
		static float RunDist = 8.0f;

		TerrainCoord _followTile = TerrainCoord.Invalid;

		public FollowGoal()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.FollowGoal;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _followTile);
		}

		/// <summary>
		/// How far a follower may be from its place before it moves: the bigger the squad, the
		/// looser the formation.
		/// </summary>
		public static float CalcMaxFollowerDist(Character leader)
		{
			int followers = leader.Followers != null ? leader.Followers.Count : 0;
			return 2.0f + 0.5f * followers;
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			Character leader = character.SquadLeader;
			if (leader == null || !leader.Alive || leader.Deleted)
				return false;
			// Inside a building a follower stays while the leader is in there too (or inside
			// anywhere); once the leader is out, the walk starts by leaving (see MoveTo).
			if (character.InsideBuilding != null && (leader.InsideBuilding != null || !leader.InTerrain))
				return false;
			if (!character.InTerrain && character.InsideBuilding == null)
				return false;
			if (!character.CanBreakOutOfDirectControlForMinorAI())
				return false;
			return base.IsPossible(character, parent);
		}

		public override Target CalcBestTarget(Character character, Goal parent)
		{
			return character.SquadLeader != null ? character.GetOrCreateTarget(character.SquadLeader) : null;
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			SetSubGoal(character, parent, CalcNextStep(character));
		}

		/// <summary>
		/// The leader changed: plan again from scratch.
		/// </summary>
		public void OnSquadLeaderChanged(Character c, Goal parent)
		{
			if (!this.Active)
				return;
			if (c.SquadLeader == null)
			{
				this.Finished = true;
				return;
			}
			SetSubGoal(c, parent, CalcNextStep(c));
		}

		public override void Update(Character character, Goal parent)
		{
			if (character.SquadLeader != null && this.SubGoal != null && !this.SubGoal.Finished)
			{
				float maxDist = CalcMaxFollowerDist(character.SquadLeader);
				TerrainCoord wanted = CalcFollowTile(character);
				if (this.SubGoal is MoveTo)
				{
					// The leader went on: head for the new place.
					if (_followTile.GetDistSquared(wanted) > maxDist * maxDist)
						SetSubGoal(character, parent, CalcNextStep(character));
				}
				else if (GetDistToTile(character, wanted) > maxDist)
				{
					// Left behind while waiting.
					SetSubGoal(character, parent, CalcNextStep(character));
				}
			}
			base.Update(character, parent);
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			if (character.SquadLeader == null)
				return null;
			return CalcNextStep(character);
		}

		Goal CalcNextStep(Character character)
		{
			Character leader = character.SquadLeader;
			if (leader == null)
				return new Idle();
			TerrainCoord wanted = CalcFollowTile(character);
			float dist = GetDistToTile(character, wanted);
			if (dist <= CalcMaxFollowerDist(leader))
				return new WaitAndFaceTarget(TimeSpan.FromSeconds(1));

			_followTile = wanted;
			MovementType movementType = MovementType.Walk;
			if (dist > RunDist || leader.GetMovementType() == MovementType.Run)
				movementType = MovementType.Run;
			else if (leader.GetMovementType() == MovementType.Jog)
				movementType = MovementType.Jog;
			MoveAsCloseAsPossibleTo move = new MoveAsCloseAsPossibleTo(movementType, wanted);
			move.AStarPriority = AStarPriority.High;
			return move;
		}

		static float GetDistToTile(Character character, TerrainCoord tile)
		{
			return (character.PosXZ - Terrain.Instance.GetTileCentreXZ(tile)).Length();
		}

		/// <summary>
		/// This follower's place: rows of three behind the leader, 1.5 units apart.
		/// </summary>
		static TerrainCoord CalcFollowTile(Character character)
		{
			Character leader = character.SquadLeader;
			int index = leader.Followers != null ? Math.Max(0, leader.Followers.IndexOf(character)) : 0;
			float angle = leader.FollowMeDirAngle;
			// A facing angle a looks along (-sin a, -cos a).
			Vector2 back = new Vector2((float)Math.Sin(angle), (float)Math.Cos(angle));
			Vector2 side = new Vector2(back.Y, -back.X);
			int row = index / 3;
			int column = index % 3 - 1;
			Vector2 pos = leader.PosXZ + back * (1.5f * (row + 1)) + side * (1.5f * column);
			return Terrain.Instance.GetTileCoordForPosXZ(pos);
		}
	}
}
