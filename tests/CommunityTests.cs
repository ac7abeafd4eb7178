/*
 * Tests the community rules through the story system: each test first builds a minimal world of
 * singletons, makes communities whose unique IDs are hashes, fires story events and asks story
 * conditions by those hashes. The last test writes a community manager to bytes and reads it back
 * into a new one. Every test rebuilds the world, so no state carries over between them.
 */
using System.IO;
using System.Runtime.CompilerServices;
using CoreLib;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// The community relationship rules, driven through the story's own events and conditions.
	/// Only the managers the rules use are put in place; the session, HUD and cursor are bare
	/// objects (no graphics). In the "GameObjectManager" collection because the tests set the
	/// managers' singletons.
	/// </summary>
	[Collection("GameObjectManager")]
	public class CommunityTests
	{
		/// <summary>
		/// These hashes serve as the communities' unique IDs and as the subject and object hashes
		/// of events and conditions.
		/// </summary>
		static int HashA = StringUtil.JenkinsHash("COMMUNITY_TestA");
		static int HashB = StringUtil.JenkinsHash("COMMUNITY_TestB");

		static T Bare<T>()
		{
			// No constructor runs, so all fields stay at their defaults; only the fields set
			// afterwards are filled in.
			return (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
		}

		static void NewWorld()
		{
			// The results are discarded: each manager is kept only through the singleton its
			// construction sets.
			new GameObjectManager();
			new StoryManager();
			Session session = Bare<Session>();
			// MakeCommunity goes through Session.Instance, so the manager has to be in place
			// before any community is made.
			session.CommunityManager = new CommunityManager();
			Session.Instance = session;
			Hud hud = Bare<Hud>();
			hud.Cursor = Bare<Cursor>();
			Hud.Instance = hud;
		}

		static Community MakeCommunity(int uniqueID)
		{
			Community community = Session.Instance.CommunityManager.CreateCommunity(CommunityType.Normal);
			// Events and conditions find a community by this ID, so it must match the hash passed
			// to them.
			community.SetUniqueID(uniqueID);
			return community;
		}

		static void Fire(EventType type, int subject, int obj, Character actor)
		{
			Event e = new Event();
			e.Type = type;
			e.SubjectHash = subject;
			e.ObjectHash = obj;
			e.Secret = true;
			StoryManager.TriggerEvent(e, actor, null);
		}

		static bool Holds(ConditionType type, int subject, int obj)
		{
			Condition condition = new Condition();
			condition.Type = type;
			condition.SubjectHash = subject;
			condition.ObjectHash = obj;
			// Data is 1 in every check. A community with one member meets the member count
			// condition, and one with none does not.
			condition.Data = 1;
			return StoryManager.IsConditionSatisfied(condition, null, null, 0);
		}

		[Fact]
		public void WarIsDeclaredOnBothSidesAndACeasefireEndsIt()
		{
			NewWorld();
			MakeCommunity(HashA);
			MakeCommunity(HashB);

			Fire(EventType.DeclareWar, HashA, HashB, null);
			// The war is declared by A on B but is asked from B's side, so it holds for both
			// communities.
			Assert.True(Holds(ConditionType.CommunityIsAtWar, HashB, HashA));
			Assert.False(Holds(ConditionType.CommunityHasCeasedFire, HashA, HashB));

			Fire(EventType.CeaseFire, HashB, HashA, null);
			Assert.True(Holds(ConditionType.CommunityHasCeasedFire, HashA, HashB));
			Assert.False(Holds(ConditionType.CommunityIsAtWar, HashA, HashB));
		}

		[Fact]
		public void GettingAcquaintedOnlyRaisesAndForgettingOnlyUndoesAnIntroduction()
		{
			NewWorld();
			Community a = MakeCommunity(HashA);
			Community b = MakeCommunity(HashB);
			CommunityManager manager = Session.Instance.CommunityManager;

			Assert.False(Holds(ConditionType.CommunityIsIntroduced, HashA, HashB));
			Fire(EventType.Introduce, HashA, HashB, null);
			Assert.Equal(CommunityRelationshipType.Known, manager.GetRelationship(b, a));
			Assert.True(Holds(ConditionType.CommunityIsIntroduced, HashA, HashB));

			// A relationship already past Known must survive both a new introduction and its end.
			manager.SetRelationship(a, b, CommunityRelationshipType.Hostile);
			Fire(EventType.Introduce, HashA, HashB, null);
			Fire(EventType.IntroductionFinished, HashA, HashB, null);
			Assert.Equal(CommunityRelationshipType.Hostile, manager.GetRelationship(a, b));

			// Finishing an introduction turns only Introducing back to Unknown.
			manager.SetRelationship(a, b, CommunityRelationshipType.Introducing);
			Fire(EventType.IntroductionFinished, HashA, HashB, null);
			Assert.Equal(CommunityRelationshipType.Unknown, manager.GetRelationship(a, b));
		}

		[Fact]
		public void ConditionsOnAScriptedCharacterWhoIsGoneDoNotThrow()
		{
			NewWorld();
			// No actor and no subject: a scripted move of nobody is over, and nobody approves.
			Assert.True(Holds(ConditionType.ScriptedMoveHasFinished, 0, 0));
			Assert.True(Holds(ConditionType.ScriptedMoveHasSucceeded, 0, 0));
			Assert.False(Holds(ConditionType.CharacterIsUsableAndApproves, 0, 0));
		}

		[Fact]
		public void JoiningACommunityLeavesTheOldOne()
		{
			NewWorld();
			Community a = MakeCommunity(HashA);
			Community b = MakeCommunity(HashB);
			Character c = Bare<Character>();
			// The character is bare, so only Alive is set before it joins.
			c.Alive = true;
			a.AddMember(c);
			Assert.True(Holds(ConditionType.CommunityMemberCount, HashA, 0));

			Fire(EventType.ActorJoinCommunity, HashB, 0, c);

			Assert.Same(b, c.Community);
			Assert.DoesNotContain(c, a.Members);
			Assert.False(Holds(ConditionType.CommunityMemberCount, HashA, 0));
			Assert.True(Holds(ConditionType.CommunityMemberCount, HashB, 0));
		}

		[Fact]
		public void RelationshipsAndThePlayerCommunityAreKeptInSaves()
		{
			NewWorld();
			CommunityManager manager = Session.Instance.CommunityManager;
			manager.PlayerCommunity = manager.CreateCommunity(CommunityType.Player);
			Community other = MakeCommunity(HashA);
			manager.SetRelationship(manager.PlayerCommunity, other, CommunityRelationshipType.Ceasefire);

			byte[] bytes;
			using (MemoryStream stream = new MemoryStream())
			{
				// Disposing the writer first flushes it; ToArray still works on the disposed
				// MemoryStream.
				using (CustomBinaryWriter writer = new CustomBinaryWriter(stream))
					manager.Reflect(writer);
				bytes = stream.ToArray();
			}

			CommunityManager loaded = new CommunityManager();
			using (CustomBinaryReader reader = new CustomBinaryReader(new MemoryStream(bytes)))
				loaded.Reflect(reader);

			// Same, not Equal: loading is expected to hand back the existing community object, not
			// a copy.
			Assert.Same(manager.PlayerCommunity, loaded.PlayerCommunity);
			// The relationship is set as player to other and read back in the reverse order.
			Assert.Equal(CommunityRelationshipType.Ceasefire, loaded.GetRelationship(other, loaded.PlayerCommunity));
		}
	}
}
