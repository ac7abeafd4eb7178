using System;
using System.Collections.Generic;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A group of characters with its own leader, buildings, squads and the threats it has met.
	/// Members join and leave only through AddMember/RemoveMember, which keep Character.Community
	/// and Members in step. The stores of a community are the inventories of its living members
	/// and of its buildings.
	/// </summary>
	public class Community : GameObject
	{
		public static int COMMUNITY_FEMA = StringUtil.JenkinsHash("COMMUNITY_FEMA");
		public static int COMMUNITY_LosCeros = StringUtil.JenkinsHash("COMMUNITY_LosCeros");
		public static int COMMUNITY_MonkeyWrenchGulch = StringUtil.JenkinsHash("COMMUNITY_MonkeyWrenchGulch");

		public static int HUD_MemberDied = StringUtil.JenkinsHash("HUD_MemberDied");
		public static int HUD_MemberInjured = StringUtil.JenkinsHash("HUD_MemberInjured");
		public static int HUD_MemberBitten = StringUtil.JenkinsHash("HUD_MemberBitten");
		public static int HUD_MemberJoined = StringUtil.JenkinsHash("HUD_MemberJoined");
		public static int HUD_MemberLeft = StringUtil.JenkinsHash("HUD_MemberLeft");

		/// <summary>
		/// Names of the Rank and Role values, indexed by the value. The story refers to a rank or
		/// role by the hash of its name, so the index of a hash in the hash list is the value.
		/// </summary>
		public static string[] RankNames = BuildEnumNames(typeof(Rank));
		public static string[] RoleNames = BuildEnumNames(typeof(Role));
		public static List<int> RankNameHashes = BuildNameHashes(RankNames);
		public static List<int> RoleNameHashes = BuildNameHashes(RoleNames);

		/// <summary>
		/// Crops a community wants for each living member.
		/// </summary>
		public const int MaizeCropsPerMember = 4;

		/// <summary>
		/// One outhouse is wanted for each 4 members beyond the first, as in the story's building
		/// metric.
		/// </summary>
		public const int MembersPerOuthouse = 4;

		/// <summary>
		/// Members this close to the one that met a threat are told about it.
		/// </summary>
		public const float ThreatAlertRadius = 30f;

		public CommunityType CommunityType = CommunityType.Normal;
		public Character Leader;
		public List<Character> Members = new List<Character>();
		public List<Prop> Buildings = new List<Prop>();
		public List<Squad> Squads = new List<Squad>();
		public List<Threat> Threats = new List<Threat>();
		public SpawnPoint SpawnPoint;
		public int MaizePlanted;

		protected int _uniqueID;
		Community _invasionTarget;

		public Community()
		{
		}

		static string[] BuildEnumNames(Type enumType)
		{
			// Sized by the largest value, so that every value, including the end markers, has a
			// slot.
			int max = 0;
			foreach (object v in Enum.GetValues(enumType))
				max = Math.Max(max, Convert.ToInt32(v));
			string[] names = new string[max + 1];
			for (int i = 0; i <= max; ++i)
				names[i] = Enum.GetName(enumType, i) ?? "";
			return names;
		}

		static List<int> BuildNameHashes(string[] names)
		{
			List<int> hashes = new List<int>(names.Length);
			foreach (string name in names)
				hashes.Add(StringUtil.JenkinsHash(name));
			return hashes;
		}

		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.Community;
		}

		public override int GetUniqueID()
		{
			return _uniqueID;
		}

		public override void SetUniqueID(int id)
		{
			if (_uniqueID != 0)
				GameObjectManager.Instance.UnregisterUniqueID(_uniqueID, this);

			_uniqueID = id;

			if (_uniqueID != 0)
				GameObjectManager.Instance.RegisterUniqueID(_uniqueID, this);
		}

		/// <summary>
		/// Also runs after loading: the unique id registration and the manager's list are restored
		/// here. Id, which terrain ownership, crops and relationships refer to, comes from the
		/// GameObjectManager.
		/// </summary>
		public override void Init()
		{
			base.Init();

			CommunityManager communityManager = Session.Instance.CommunityManager;
			if (_uniqueID != 0)
				GameObjectManager.Instance.RegisterUniqueID(_uniqueID, this);

			if (!communityManager.Communities.Contains(this))
				communityManager.Communities.Add(this);
		}

		public override void Delete()
		{
			// Members are let go first, so none keeps pointing at a deleted community.
			for (int i = Members.Count - 1; i >= 0; --i)
				RemoveMember(Members[i]);

			CommunityManager communityManager = Session.Instance.CommunityManager;
			communityManager.Communities.Remove(this);
			communityManager.ForgetRelationships(this);
			if (communityManager.Hunters == this)
				communityManager.Hunters = null;

			if (_uniqueID != 0)
				GameObjectManager.Instance.UnregisterUniqueID(_uniqueID, this);

			base.Delete();
		}

		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);

			reflector.Add(ref _uniqueID);
			reflector.Add(ref CommunityType);
			reflector.Add<Character>(ref Leader);
			reflector.AddGameObjectRefList(ref Members);
			reflector.AddGameObjectRefList(ref Buildings);
			reflector.Add<SpawnPoint>(ref SpawnPoint);
			reflector.Add(ref MaizePlanted);
			reflector.Add<Community>(ref _invasionTarget);

			// Squads are saved as the id and the members of each.
			int squadCount = Squads.Count;
			reflector.Add(ref squadCount);
			if (reflector.IsDeserialising)
			{
				Squads.Clear();
				for (int i = 0; i < squadCount; ++i)
					Squads.Add(new Squad());
			}
			for (int i = 0; i < squadCount; ++i)
				Squads[i].Reflect(reflector);
		}

		/// <summary>
		/// The name is the translation of the unique id; a community without one is named after its
		/// type.
		/// </summary>
		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			if (_uniqueID != 0)
			{
				sb.Append(GameImpl.Translate(_uniqueID));
				return;
			}
			sb.Append(CommunityType.ToString());
		}

		#region Members
		public void AddMember(Character c)
		{
			if (c.Community == this)
			{
				if (!Members.Contains(c))
					Members.Add(c);
				return;
			}

			if (c.Community != null)
				c.Community.RemoveMember(c);

			Members.Add(c);
			c.Community = this;
			c.DontSimulateSurvivalFactorsUntilJoinCommunity = false;

			// A joining leader takes the leader slot only if it is free. Otherwise the newcomer
			// starts with no rank.
			if (c.GetRank() == Rank.Leader)
			{
				if (Leader == null || Leader == c)
					Leader = c;
				else
					c.SetRank(Rank.None);
			}

			StoryManager.Instance.SetConditionsDirty();
		}

		public void AddMemberWithNotifications(Character c)
		{
			AddMemberWithNotifications(c, false);
		}

		/// <summary>
		/// Joining or leaving the player's community is announced unless the move is secret.
		/// </summary>
		public void AddMemberWithNotifications(Character c, bool secret)
		{
			Community oldCommunity = c.Community;
			if (oldCommunity == this)
				return;

			Community playerCommunity = Session.Instance.CommunityManager.PlayerCommunity;
			if (oldCommunity != null && oldCommunity == playerCommunity)
				oldCommunity.RemoveMemberWithNotifications(c, secret);

			AddMember(c);

			if (this == playerCommunity && !secret)
				Notify(c, HUD_MemberJoined);
		}

		public void RemoveMember(Character c)
		{
			if (c.Community != this)
			{
				Members.Remove(c);
				return;
			}

			// A leader loses the rank while still a member, so the leader slot is cleared.
			if (c.GetRank() == Rank.Leader)
				c.SetRank(Rank.None);
			if (Leader == c)
				Leader = null;

			// Community jobs end with the membership.
			c.SetRole(Role.None);
			RemoveFromSquad(c);

			Members.Remove(c);
			c.Community = null;

			StoryManager.Instance.SetConditionsDirty();
		}

		public void RemoveMemberWithNotifications(Character c)
		{
			RemoveMemberWithNotifications(c, false);
		}

		/// <summary>
		/// When the controlled character leaves the player's community, control passes to the next
		/// living member.
		/// </summary>
		public void RemoveMemberWithNotifications(Character c, bool secret)
		{
			if (c.Community != this)
				return;

			Session session = Session.Instance;
			bool isPlayerCommunity = this == session.CommunityManager.PlayerCommunity;
			if (isPlayerCommunity && session.ControlledCharacter == c)
			{
				Character next = GetNextLivingMember(c, true);
				if (next != null && next != c)
					session.ControlledCharacter = next;
			}

			RemoveMember(c);

			if (isPlayerCommunity && !secret)
				Notify(c, HUD_MemberLeft);
		}

		void Notify(Character c, int titleHash)
		{
			Hud hud = Session.Instance.Hud;
			if (hud == null || hud.NotificationManager == null)
				return;
			hud.NotificationManager.AddNotification(new CharacterNotification(c, titleHash, c.GetDisplayNameString()));
		}

		/// <summary>
		/// Walks the member list from current in the given direction, wrapping round, to the next
		/// living non-zombie member. Gives current back when it is the only one alive, and null
		/// when nobody is.
		/// </summary>
		public Character GetNextLivingMember(Character current, bool forwards)
		{
			int count = Members.Count;
			if (count == 0)
				return null;

			int start = Members.IndexOf(current);
			int step = forwards ? 1 : -1;
			int index = start;
			for (int i = 0; i < count; ++i)
			{
				index = ((index + step) % count + count) % count;
				Character member = Members[index];
				if (member != current && member.AliveAndNotZombie)
					return member;
			}

			return current != null && current.AliveAndNotZombie ? current : null;
		}

		public void OnMemberDied(Character c)
		{
			RemoveFromSquad(c);

			if (this == Session.Instance.CommunityManager.PlayerCommunity)
				Notify(c, HUD_MemberDied);

			StoryManager.Instance.SetConditionsDirty();
		}

		/// <summary>A member of the player's community is hurt: bitten when the injury carries an infection.</summary>
		public void OnMemberInjured(Character c, bool infected)
		{
			Notify(c, infected ? HUD_MemberBitten : HUD_MemberInjured);
		}

		public bool AreAllMembersDead()
		{
			foreach (Character c in Members)
			{
				if (c.Alive)
					return false;
			}
			return true;
		}

		public bool AreAllMembersDeadOrZombie()
		{
			foreach (Character c in Members)
			{
				if (c.AliveAndNotZombie)
					return false;
			}
			return true;
		}

		public bool AreAnyMembersInCombat()
		{
			foreach (Character c in Members)
			{
				if (c.AliveAndNotZombie && c.InCombat)
					return true;
			}
			return false;
		}

		public int GetLivingNonZombieMemberCount()
		{
			int count = 0;
			foreach (Character c in Members)
			{
				if (c.AliveAndNotZombie)
					count++;
			}
			return count;
		}

		/// <summary>
		/// A member is kidnapped while it follows a squad leader from another community.
		/// </summary>
		public int GetLivingNonZombieMemberCountNotIncludingKidnappedMembers()
		{
			int count = 0;
			foreach (Character c in Members)
			{
				if (c.AliveAndNotZombie && !IsKidnapped(c))
					count++;
			}
			return count;
		}

		bool IsKidnapped(Character c)
		{
			return c.SquadLeader != null && c.SquadLeader.Community != this;
		}

		public Character GetFirstBoxerReadyToFight()
		{
			foreach (Character c in Members)
			{
				if (c.AliveAndNotZombie && c.IsBoxerReadyToFight())
					return c;
			}
			return null;
		}

		public bool HasAnyBoxersReadyToFight()
		{
			return GetFirstBoxerReadyToFight() != null;
		}

		public int GetDistSqToNearestMember(TerrainCoord tile)
		{
			int best = int.MaxValue;
			foreach (Character c in Members)
			{
				if (!c.Alive)
					continue;
				TerrainCoord d = c.Tile - tile;
				best = Math.Min(best, d.X * d.X + d.Y * d.Y);
			}
			return best;
		}

		public int GetDistSqToNearestBuilding(TerrainCoord tile)
		{
			int best = int.MaxValue;
			foreach (Prop p in Buildings)
			{
				TerrainCoord d = p.GetNearestTileTo(tile) - tile;
				best = Math.Min(best, d.X * d.X + d.Y * d.Y);
			}
			return best;
		}
		#endregion

		#region Kind
		public bool IsAmbientCommunity()
		{
			return CommunityType == CommunityType.AmbientZombie || CommunityType == CommunityType.AmbientLooter
				|| IsHunterCommunity();
		}

		public bool IsHunterCommunity()
		{
			return CommunityType == CommunityType.HunterZombie || CommunityType == CommunityType.HunterLooter;
		}

		public bool IsLooterCommunity()
		{
			return CommunityType == CommunityType.Looter || CommunityType == CommunityType.AmbientLooter
				|| CommunityType == CommunityType.HunterLooter;
		}

		/// <summary>
		/// The story marks the surrender of the two communities that can give up.
		/// </summary>
		public bool IsSurrendering()
		{
			if (_uniqueID == COMMUNITY_FEMA)
				return StoryManager.Instance.GetVariable(StoryManager.VAR_FemaSurrendered) != 0;
			if (_uniqueID == COMMUNITY_LosCeros)
				return StoryManager.Instance.GetVariable(StoryManager.VAR_LosCerosSurrendered) != 0;
			return false;
		}
		#endregion

		#region Squads and threats
		/// <summary>
		/// Puts the characters into a new squad, led by the first of them.
		/// </summary>
		public Squad CreateSquad(List<Character> members)
		{
			int id = 1;
			foreach (Squad s in Squads)
				id = Math.Max(id, s.Id + 1);

			Squad squad = new Squad();
			squad.Id = id;
			Squads.Add(squad);
			foreach (Character c in members)
			{
				RemoveFromSquad(c);
				squad.Members.Add(c);
				c.SquadId = id;
			}
			return squad;
		}

		public void RemoveFromSquad(Character c)
		{
			for (int i = Squads.Count - 1; i >= 0; --i)
			{
				Squad squad = Squads[i];
				if (squad.Members.Remove(c) && squad.Members.Count == 0)
					Squads.RemoveAt(i);
			}
			c.SquadId = 0;
		}

		/// <summary>
		/// Records the threat, joined to the one its community already poses, and makes the
		/// members near the one who met it aware of it.
		/// </summary>
		public void OnEncounteredThreat(Character member, Character threat)
		{
			Threat found = null;
			foreach (Threat t in Threats)
			{
				if (t.ThreatMembers.Contains(threat) || (threat.Community != null && t.ThreatCommunity == threat.Community))
				{
					found = t;
					break;
				}
			}
			if (found == null)
			{
				found = new Threat();
				found.ThreatCommunity = threat.Community;
				Threats.Add(found);
			}
			if (!found.ThreatMembers.Contains(threat))
				found.ThreatMembers.Add(threat);
			found.LastEncounteredTime = Session.Instance.Time;

			// The player picks the fights of the player's community.
			if (this == Session.Instance.CommunityManager.PlayerCommunity)
				return;

			float radiusSq = ThreatAlertRadius * ThreatAlertRadius;
			foreach (Character c in Members)
			{
				if (c == member || !c.AliveAndNotZombie || c.IsSleeping())
					continue;
				if ((c.PosXZ - member.PosXZ).LengthSquared() <= radiusSq)
					c.GetOrCreateTarget(threat).OnVisible();
			}
		}

		/// <summary>
		/// Drops the members that died and the threats not met for a day.
		/// </summary>
		public void UpdateThreats()
		{
			TimeSpan now = Session.Instance.Time;
			for (int i = Threats.Count - 1; i >= 0; --i)
			{
				Threat t = Threats[i];
				t.ThreatMembers.RemoveAll(c => !c.Alive);
				if (t.ThreatMembers.Count == 0 || now - t.LastEncounteredTime > Sun.DayLength)
					Threats.RemoveAt(i);
			}
		}

		/// <summary>
		/// After a ceasefire the other community is no threat, and an invasion of it ends.
		/// </summary>
		public void OnCeaseFire(Community other)
		{
			Threats.RemoveAll(t => t.ThreatCommunity == other);
			foreach (Threat t in Threats)
				t.ThreatMembers.RemoveAll(c => c.Community == other);

			if (_invasionTarget == other)
			{
				_invasionTarget = null;
				foreach (Character c in Members)
					c.HangOutLocation = c.InitialHangOutLocation;
			}
		}

		/// <summary>
		/// The community goes to war with the other and its members make the other's ground their
		/// hang-out, so they go there and fight whoever they meet.
		/// </summary>
		public void SetInvasionTarget(Community other)
		{
			_invasionTarget = other;
			if (other == null)
				return;

			Session.Instance.CommunityManager.SetRelationship(this, other, CommunityRelationshipType.Hostile);

			TerrainCoord destination = TerrainCoord.Invalid;
			if (other.Leader != null && other.Leader.AliveAndNotZombie)
				destination = other.Leader.Tile;
			else if (other.Buildings.Count > 0)
				destination = other.Buildings[0].Tile;
			else
			{
				foreach (Character c in other.Members)
				{
					if (c.AliveAndNotZombie)
					{
						destination = c.Tile;
						break;
					}
				}
			}

			if (destination == TerrainCoord.Invalid)
				return;

			foreach (Character c in Members)
			{
				if (c.AliveAndNotZombie)
					c.HangOutLocation = destination;
			}
		}
		#endregion

		#region Opinion
		/// <summary>
		/// The mean of the living members' opinions of the other community.
		/// </summary>
		public void CalcApprovalRating(Community other, out float approval, out float respect)
		{
			approval = 0f;
			respect = 0f;
			int count = 0;
			foreach (Character c in Members)
			{
				if (!c.AliveAndNotZombie)
					continue;
				float a, r;
				c.CalcCommunityApprovalRating(other, out a, out r);
				approval += a;
				respect += r;
				count++;
			}
			if (count > 0)
			{
				approval /= count;
				respect /= count;
			}
		}
		#endregion

		#region Stores
		/// <summary>
		/// The inventories that make up the community's stores: each living member's and each
		/// building's.
		/// </summary>
		IEnumerable<EquipmentContainer> GetInventories()
		{
			foreach (Character c in Members)
			{
				if (c.AliveAndNotZombie && c.Inventory != null)
					yield return c.Inventory;
			}
			foreach (Prop p in Buildings)
			{
				if (p.Inventory != null)
					yield return p.Inventory;
			}
		}

		IEnumerable<Equipment> GetItems()
		{
			foreach (EquipmentContainer inventory in GetInventories())
			{
				for (int i = 0; i < inventory.Count; ++i)
				{
					Equipment item = inventory.GetItem(i);
					if (item != null)
						yield return item;
				}
			}
		}

		public int CountFoodItems()
		{
			int count = 0;
			foreach (Equipment item in GetItems())
			{
				if (item.GetNuitrition() > 0f)
					count += item.Amount;
			}
			return count;
		}

		public int CountDrinkItems()
		{
			int count = 0;
			foreach (EquipmentContainer inventory in GetInventories())
				count += inventory.CountDrinkItems();
			return count;
		}

		public int CountBackpacks()
		{
			int count = 0;
			foreach (Equipment item in GetItems())
			{
				if (item is Backpack)
					count += item.Amount;
			}
			return count;
		}

		public int CountInventoryItemsOfType(GameObjectType type)
		{
			int count = 0;
			foreach (Equipment item in GetItems())
			{
				if (item.GetGameObjectType() == type)
					count += item.Amount;
			}
			return count;
		}

		/// <summary>
		/// Also gives the item's name (in a new StringBuilder when sb is null) and icon, taken
		/// from the first item of the type found.
		/// </summary>
		public int CountInventoryItemsOfTypeAndGetIcon(GameObjectType type, ref StringBuilder sb, ref Texture2D icon)
		{
			int count = 0;
			Equipment first = null;
			foreach (Equipment item in GetItems())
			{
				if (item.GetGameObjectType() == type)
				{
					if (first == null)
						first = item;
					count += item.Amount;
				}
			}
			if (first != null)
			{
				if (sb == null)
					sb = new StringBuilder(50);
				first.BuildDisplayName(sb, true);
				icon = first.Icon;
			}
			return count;
		}

		public Equipment FindInventoryItemOfType(GameObjectType type)
		{
			foreach (Equipment item in GetItems())
			{
				if (item.GetGameObjectType() == type)
					return item;
			}
			return null;
		}
		#endregion

		#region Farming and housing
		public int GetCurrentMaizeCropCount()
		{
			return Session.Instance.MaizeManager.GetCommunityMaizeCount(Id);
		}

		/// <summary>
		/// The crops the community wants for its living members. With includePlanned the crops
		/// already in the ground count towards it (the total); without, they are taken off, which
		/// leaves how many more to plant.
		/// </summary>
		public int GetDesiredMaizeCropCount(bool includePlanned)
		{
			int desired = GetLivingNonZombieMemberCount() * MaizeCropsPerMember;
			if (!includePlanned)
				desired = Math.Max(0, desired - GetCurrentMaizeCropCount());
			return desired;
		}

		public bool IsUnhygienic()
		{
			int totalOuthouses, recommendedOuthouses;
			return IsUnhygienic(out totalOuthouses, out recommendedOuthouses);
		}

		public bool IsUnhygienic(out int totalOuthouses, out int recommendedOuthouses)
		{
			totalOuthouses = 0;
			foreach (Prop p in Buildings)
			{
				if (IsUsable(p) && p.GetGameObjectType() == GameObjectType.Outhouse)
					totalOuthouses++;
			}
			recommendedOuthouses = Math.Max(0, GetLivingNonZombieMemberCount() - 1) / MembersPerOuthouse;
			return totalOuthouses < recommendedOuthouses;
		}

		public bool LacksSpace()
		{
			int totalBeds, recommendedBeds;
			return LacksSpace(out totalBeds, out recommendedBeds);
		}

		/// <summary>
		/// A bed is an inside slot of a finished building; every living member wants one.
		/// </summary>
		public bool LacksSpace(out int totalBeds, out int recommendedBeds)
		{
			totalBeds = 0;
			foreach (Prop p in Buildings)
			{
				Building building = p as Building;
				if (building == null || !IsUsable(p))
					continue;
				InhabitantSlotDef[] slots = building.GetInhabitantSlotDefs();
				if (slots == null)
					continue;
				foreach (InhabitantSlotDef slot in slots)
				{
					if (!slot.External)
						totalBeds++;
				}
			}
			recommendedBeds = GetLivingNonZombieMemberCount();
			return totalBeds < recommendedBeds;
		}

		static bool IsUsable(Prop p)
		{
			return p.GetUnderConstructionInfo() == null && !p.Destroyed;
		}
		#endregion
	}
}
