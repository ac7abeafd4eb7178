using System;
using System.Collections.Generic;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;

namespace ZombieApocalypse
{
	/// <summary>
	/// Editor-placed tile where wandering enemies appear. Each spawn point keeps one group, its own
	/// ambient community. When the group is wiped out, and a day has passed since it came, a new
	/// group is spawned there, but never while the player's side can see the tile or is close by.
	/// </summary>
	public abstract class AmbientEnemySpawnPoint : SpawnPoint
	{
		public static TimeSpan RespawnTime = Sun.DayLength;

		/// <summary>
		/// No group appears within this many tiles of a living member of the player's community.
		/// </summary>
		public const int MinDistFromPlayer = 32;

		protected Community _community;
		protected TimeSpan _nextSpawnTime;

		/// <summary>
		/// The type of the community a group from here belongs to.
		/// </summary>
		private readonly CommunityType _communityType;

		/// <summary>
		/// A group has from _minGroupSize to _maxGroupSize members.
		/// </summary>
		private readonly int _minGroupSize;
		private readonly int _maxGroupSize;

		protected AmbientEnemySpawnPoint(CommunityType communityType, int minGroupSize, int maxGroupSize)
		{
			_communityType = communityType;
			_minGroupSize = minGroupSize;
			_maxGroupSize = maxGroupSize;
		}

		/// <summary>
		/// Creates and sets up one member of a group at the tile.
		/// </summary>
		protected abstract Character SpawnCharacter(TerrainCoord tile);

		/// <summary>
		/// Shown in the editor under its class name.
		/// </summary>
		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GetType().Name);
		}

		public override void Init()
		{
			base.Init();
			Session.Instance.CommunityManager.AmbientEnemySpawnPoints.Add(this);
		}

		public override void Delete()
		{
			Session.Instance.CommunityManager.AmbientEnemySpawnPoints.Remove(this);
			base.Delete();
		}

		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);
			reflector.Add<Community>(ref _community);
			reflector.Add(ref _nextSpawnTime);
		}

		public void Update(TimeSpan dt)
		{
			Session session = Session.Instance;
			if (session.Editor || session.Time < _nextSpawnTime)
				return;
			if (_community != null && !_community.AreAllMembersDeadOrZombie())
				return;
			if (Terrain.Instance.FogOfWar.IsTileVisible(_tile.X, _tile.Y))
				return;
			Community playerCommunity = session.CommunityManager.PlayerCommunity;
			if (playerCommunity != null && playerCommunity.GetDistSqToNearestMember(_tile) < MinDistFromPlayer * MinDistFromPlayer)
				return;

			SpawnGroup();
		}

		/// <summary>
		/// A new group joins the spawn point's community, which is at war with every settled
		/// community.
		/// </summary>
		public void SpawnGroup()
		{
			CommunityManager communityManager = Session.Instance.CommunityManager;
			if (_community == null || !communityManager.Communities.Contains(_community))
			{
				_community = communityManager.CreateCommunity(_communityType);
				_community.SpawnPoint = this;
			}
			communityManager.DeclareAmbientHostilities(_community);

			int count = MathUtil.Rand.Next(_minGroupSize, _maxGroupSize + 1);
			List<Character> group = new List<Character>(count);
			for (int i = 0; i < count; ++i)
			{
				Character c = SpawnCharacter(_tile);
				_community.AddMember(c);
				group.Add(c);
			}
			// The group is one squad. Living (not zombie) members follow its leader.
			if (group.Count > 1)
			{
				Squad squad = _community.CreateSquad(group);
				Character leader = squad.GetLeader();
				for (int i = 0; i < group.Count; ++i)
				{
					if (group[i] != leader && !group[i].Zombie)
						group[i].Follow(leader);
				}
			}

			_nextSpawnTime = Session.Instance.Time + RespawnTime;
		}

		/// <summary>
		/// A new character at the tile centre with a random look and facing, set up but not yet
		/// given a goal.
		/// </summary>
		public static Character CreateCharacter(TerrainCoord tile, InfectionType infection)
		{
			Character c = new Character();
			c.Infection = infection;
			c.RandomiseAppearance();
			c.SetPosition(Terrain.Instance.GetTileCentrePos(tile));
			c.DesiredFacingAngle = (float)(MathUtil.Rand.NextDouble() * MathHelper.TwoPi);
			c.Init();
			return c;
		}
	}
}
