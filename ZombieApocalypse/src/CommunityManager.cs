using System;
using System.Collections.Generic;
using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// Holds the communities of the world, the player's among them, and how each pair of
	/// communities stands towards each other. A relationship belongs to the pair, so it reads the
	/// same from either side. Pairs never set are Unknown; a community is at Ceasefire with itself.
	/// </summary>
	public class CommunityManager : IReflectable
	{
		public List<Community> Communities = new List<Community>();
		public List<AmbientEnemySpawnPoint> AmbientEnemySpawnPoints = new List<AmbientEnemySpawnPoint>();
		public List<Town> Towns = new List<Town>();
		public Community PlayerCommunity;

		/// <summary>
		/// The hunter group that is out after the player's community, if any.
		/// </summary>
		public Community Hunters;

		/// <summary>
		/// Every few days a group of zombies or looters sets out from a named town to hunt the
		/// player's community, once the last group can no longer act.
		/// </summary>
		public static TimeSpan HunterInterval = TimeSpan.FromTicks(Sun.DayLength.Ticks * 3);
		const int MinHunters = 3;
		const int MaxHunters = 5;
		const float HunterGunChance = 0.5f;
		const int HunterMaxAmmo = 7;

		TimeSpan _nextHuntersTime = TimeSpan.FromTicks(Sun.DayLength.Ticks * 3);

		Dictionary<long, CommunityRelationshipType> _relationships = new Dictionary<long, CommunityRelationshipType>();

		public CommunityManager()
		{
		}

		static long MakeKey(int idA, int idB)
		{
			int lo = Math.Min(idA, idB);
			int hi = Math.Max(idA, idB);
			return ((long)lo << 32) | (uint)hi;
		}

		public CommunityRelationshipType GetRelationship(Community a, Community b)
		{
			if (a == null || b == null)
				return CommunityRelationshipType.Unknown;
			if (a == b)
				return CommunityRelationshipType.Ceasefire;

			CommunityRelationshipType relationship;
			if (_relationships.TryGetValue(MakeKey(a.Id, b.Id), out relationship))
				return relationship;
			return CommunityRelationshipType.Unknown;
		}

		/// <summary>
		/// Conditions that test relationships are re-evaluated after a change.
		/// </summary>
		public void SetRelationship(Community a, Community b, CommunityRelationshipType relationship)
		{
			if (a == null || b == null || a == b)
				return;

			long key = MakeKey(a.Id, b.Id);
			CommunityRelationshipType old;
			if (_relationships.TryGetValue(key, out old) && old == relationship)
				return;

			if (relationship == CommunityRelationshipType.Unknown)
				_relationships.Remove(key);
			else
				_relationships[key] = relationship;

			if (StoryManager.Instance != null)
				StoryManager.Instance.SetConditionsDirty();
		}

		/// <summary>
		/// Drops every relationship of a community that is being deleted.
		/// </summary>
		public void ForgetRelationships(Community community)
		{
			List<long> keys = new List<long>();
			foreach (long key in _relationships.Keys)
			{
				if ((int)(key >> 32) == community.Id || (int)(key & 0xffffffffL) == community.Id)
					keys.Add(key);
			}
			foreach (long key in keys)
				_relationships.Remove(key);
		}

		/// <summary>
		/// Creates and registers a new community of the given type.
		/// </summary>
		public Community CreateCommunity(CommunityType type)
		{
			Community community = new Community();
			community.CommunityType = type;
			community.Init();
			return community;
		}

		/// <summary>
		/// An ambient or hunter group is at war with the player's community and with every
		/// community that is not itself ambient.
		/// </summary>
		public void DeclareAmbientHostilities(Community ambient)
		{
			foreach (Community other in Communities)
			{
				if (other == ambient || other.IsAmbientCommunity())
					continue;
				SetRelationship(ambient, other, CommunityRelationshipType.Hostile);
			}
		}

		/// <summary>
		/// Once a frame: threats are aged and the ambient spawn points may send out a new group.
		/// </summary>
		public void Update(TimeSpan dt)
		{
			for (int i = 0; i < Communities.Count; ++i)
				Communities[i].UpdateThreats();

			for (int i = 0; i < AmbientEnemySpawnPoints.Count; ++i)
				AmbientEnemySpawnPoints[i].Update(dt);

			UpdateHunters();
		}

		bool AreHuntersOut()
		{
			if (Hunters == null || !Communities.Contains(Hunters))
				return false;
			return Hunters.CommunityType == CommunityType.HunterZombie ? !Hunters.AreAllMembersDead() : !Hunters.AreAllMembersDeadOrZombie();
		}

		void UpdateHunters()
		{
			Session session = Session.Instance;
			if (session.Editor || session.Time < _nextHuntersTime || AreHuntersOut())
				return;

			_nextHuntersTime = session.Time + HunterInterval;

			Character prey = PlayerCommunity != null ? PlayerCommunity.Leader : null;
			if (prey == null || !prey.AliveAndNotZombie)
				prey = PlayerCommunity != null ? PlayerCommunity.GetNextLivingMember(null, true) : null;
			if (prey == null)
				return;

			// Hunters come from a town with a name, so the notification can say where.
			List<Town> towns = new List<Town>();
			foreach (Town town in Towns)
			{
				if (town.GetUniqueID() != 0)
					towns.Add(town);
			}
			if (towns.Count == 0)
				return;

			SpawnHunters(towns[MathUtil.Rand.Next(towns.Count)], MathUtil.Rand.Next(2) == 0 ? CommunityType.HunterZombie : CommunityType.HunterLooter, prey);
		}

		/// <summary>
		/// Sends a squad out of the town towards the prey: zombies of the town's strain, or armed
		/// looters. The squad's leader heads for the prey's tile and the rest follow.
		/// </summary>
		Community SpawnHunters(Town town, CommunityType type, Character prey)
		{
			Community hunters = CreateCommunity(type);
			DeclareAmbientHostilities(hunters);

			List<Character> group = new List<Character>();
			int count = MathUtil.Rand.Next(MinHunters, MaxHunters + 1);
			for (int i = 0; i < count; ++i)
			{
				Character c;
				if (type == CommunityType.HunterZombie)
				{
					c = AmbientEnemySpawnPoint.CreateCharacter(town.Tile, town.Infection != InfectionType.None ? town.Infection : InfectionType.Green);
					AmbientZombieSpawnPoint.SetupZombie(c);
					c.Goal = new ZombieGoal();
				}
				else
				{
					c = AmbientEnemySpawnPoint.CreateCharacter(town.Tile, InfectionType.None);
					AmbientLooterSpawnPoint.SetupLooter(c, HunterGunChance, HunterMaxAmmo);
					c.SetRandomPersonality();
					c.Goal = new SurvivorGoal();
				}
				hunters.AddMember(c);
				c.HangOutLocation = prey.Tile;
				group.Add(c);
			}

			Squad squad = hunters.CreateSquad(group);
			Character leader = squad.GetLeader();
			foreach (Character c in group)
			{
				if (c != leader)
					c.Follow(leader);
			}

			Hunters = hunters;

			Hud hud = Session.Instance.Hud;
			if (hud != null && hud.NotificationManager != null)
				hud.NotificationManager.AddNotification(new HunterNotification(town, type));

			return hunters;
		}

		/// <summary>
		/// The communities themselves are saved with the other game objects; this saves which one
		/// is the player's, the hunters and the relationships.
		/// </summary>
		public void Reflect(Reflector reflector)
		{
			reflector.Add<Community>(ref PlayerCommunity);
			reflector.Add<Community>(ref Hunters);
			reflector.Add(ref _nextHuntersTime);

			int count = _relationships.Count;
			reflector.Add(ref count);
			if (reflector.IsDeserialising)
			{
				_relationships.Clear();
				for (int i = 0; i < count; ++i)
				{
					int idA = 0, idB = 0, value = 0;
					reflector.Add(ref idA);
					reflector.Add(ref idB);
					reflector.Add(ref value);
					_relationships[MakeKey(idA, idB)] = (CommunityRelationshipType)value;
				}
			}
			else
			{
				foreach (KeyValuePair<long, CommunityRelationshipType> kvp in _relationships)
				{
					int idA = (int)(kvp.Key >> 32);
					int idB = (int)(kvp.Key & 0xffffffffL);
					int value = (int)kvp.Value;
					reflector.Add(ref idA);
					reflector.Add(ref idB);
					reflector.Add(ref value);
				}
			}
		}
	}
}
