using System;

namespace ZombieApocalypse
{
	/// <summary>
	/// Leaves the story for good: the character runs off away from the player community and,
	/// once no player character can see it any more, disappears from the world.
	/// </summary>
	public class FleeAndDisappearGoal : StateMachineGoal
	{
		/// <summary>
		/// How far (tiles) to run from the nearest player character before vanishing.
		/// </summary>
		static int FleeDist = 30;

		public FleeAndDisappearGoal()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.FleeAndDisappearGoal;
		}

		public override bool AIOverridesControl(Character character)
		{
			return true;
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			SetSubGoal(character, parent, CalcNextStep(character));
		}

		Character FindNearestPlayerCharacter(Character character)
		{
			Character nearest = null;
			float nearestDistSq = float.MaxValue;
			foreach (Character member in Session.Instance.CommunityManager.PlayerCommunity.Members)
			{
				if (member == character || !member.AliveAndNotZombie)
					continue;
				float distSq = (member.PosXZ - character.PosXZ).LengthSquared();
				if (distSq < nearestDistSq)
				{
					nearest = member;
					nearestDistSq = distSq;
				}
			}
			return nearest;
		}

		Goal CalcNextStep(Character character)
		{
			Character nearest = FindNearestPlayerCharacter(character);
			TerrainCoord tile = character.Tile;
			bool seen = Terrain.Instance.FogOfWar.IsTileVisible(tile.X, tile.Y);
			if (nearest == null || (!seen && character.Tile.GetDistSquared(nearest.Tile) >= FleeDist * FleeDist))
				return null;

			SetTarget(character, null, character.GetOrCreateTarget(nearest));
			return new FleeFromTarget(MovementType.Run, FleeDist);
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			Goal next = CalcNextStep(character);
			TerrainCoord tile = character.Tile;
			// Far enough and unseen, or stuck but out of sight: vanish.
			if (next == null || !Terrain.Instance.FogOfWar.IsTileVisible(tile.X, tile.Y))
			{
				Disappear(character);
				return null;
			}
			return next;
		}

		void Disappear(Character character)
		{
			if (character.Disappeared)
				return;
			if (character.InsideBuilding != null)
				character.InsideBuilding.OnCharacterLeave(character, false, false);
			if (character.Community != null)
				character.Community.RemoveMemberWithNotifications(character);
			character.Disappeared = true;
			character.RemoveFromTerrain();
		}
	}
}
