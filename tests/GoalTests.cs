/*
 * Runs the AI goal classes and a few character rules on a 16 by 16 flat terrain with a real A*
 * path finder. Characters, the session and the game object are made without running constructors,
 * and only the fields the goals read are filled in, by reflection where needed. The tests
 * overwrite the shared singletons: NewWorld replaces the session and builds the terrain, and the
 * conversation test also sets the game instance. The originals are captured when the class is
 * built and put back in Dispose. RunAndWalk drives a movement goal by alternating goal updates
 * with instant steps along the character's route.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using CoreLib;
using Microsoft.Xna.Framework;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// The AI goal framework and the goals that move characters, run on a small flat terrain with
	/// its real path finder. Characters are bare objects (no graphics) with just the state the
	/// goals read put in place.
	/// </summary>
	[Collection("GameObjectManager")]
	public class GoalTests : IDisposable
	{
		/// <summary>
		/// Edge length in tiles given to InitSize; every tile the tests wall off or walk to (at
		/// most 12) lies inside it.
		/// </summary>
		const int Size = 16;

		// The world singletons the tests replace, put back afterwards for the other tests.
		readonly Session _session = Session.Instance;
		/// <summary>
		/// xUnit builds a new instance for each test, so these initialisers capture the singletons
		/// as they stand just before that test, and Dispose restores them after it, even when the
		/// test fails.
		/// </summary>
		readonly Terrain _terrain = Terrain.Instance;
		readonly GameImpl _game = GameImpl.Instance;
		readonly GameObjectManager _objects = GameObjectManager.Instance;
		readonly CharacterModelManager _models = Character.ModelManager;

		public void Dispose()
		{
			Session.Instance = _session;
			Terrain.Instance = _terrain;
			GameImpl.Instance = _game;
			GameObjectManager.Instance = _objects;
			Character.ModelManager = _models;
		}

		/// <summary>
		/// GetUninitializedObject skips every constructor, so all fields start as zero or null and
		/// only what the caller sets afterwards exists.
		/// </summary>
		static T Bare<T>()
		{
			return (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
		}

		/// <summary>
		/// GetField on a derived type does not see private fields declared in its base classes, so
		/// the loop climbs the base types until one declares the name; a name that no type declares
		/// ends in a NullReferenceException once BaseType runs out.
		/// </summary>
		static void SetField(object obj, string name, object value)
		{
			Type type = obj.GetType();
			while (type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance) == null)
				type = type.BaseType;
			type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(obj, value);
		}

		static Terrain NewWorld()
		{
			Session session = Bare<Session>();
			// Set before anything reads the clock; the bare session would otherwise start at zero.
			session.Time = TimeSpan.FromSeconds(100);
			Session.Instance = session;
			Terrain terrain = new Terrain();
			terrain.InitSize(Size);
			// The path finder is put in by hand, built over this terrain.
			typeof(Terrain).GetField("_aStar", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(terrain, new AStar(terrain));
			return terrain;
		}

		static Character MakeCharacter(TerrainCoord tile)
		{
			Character c = Bare<Character>();
			// Bare ran no constructor, so the backing fields of the AStarRequester and Targets
			// properties and the route list are created here directly.
			SetField(c, "<AStarRequester>k__BackingField", new AStarRequester());
			SetField(c, "<Targets>k__BackingField", new Dictionary<TileObject, Target>());
			SetField(c, "_route", new List<TerrainCoord>());
			c.Alive = true;
			c.InTerrain = true;
			Place(c, tile);
			return c;
		}

		static void Place(Character c, TerrainCoord tile)
		{
			// Moves the character at once by writing its position; no movement or animation code
			// runs.
			SetField(c, "_position", Terrain.Instance.GetTileCentrePos(tile));
		}

		/// <summary>
		/// Updates the goal until the character has a route (or the goal ends), then walks the
		/// route tile by tile the way the character's movement does, collecting the tiles.
		/// </summary>
		static List<TerrainCoord> RunAndWalk(Goal goal, Character c)
		{
			List<TerrainCoord> walked = new List<TerrainCoord>();
			Stopwatch watch = Stopwatch.StartNew();
			// The ten-second limit ends the loop if the goal never finishes, so a stuck goal fails
			// the assertions that follow instead of hanging the run.
			while (!goal.Finished && watch.Elapsed < TimeSpan.FromSeconds(10))
			{
				goal.Update(c, null);
				// Walks the whole route before the next Update, so the goal always sees the
				// character at the end of the route it was given.
				while (!c.IsFinishedRoute())
				{
					TerrainCoord next = c.GetRouteNextNode();
					Place(c, next);
					walked.Add(next);
					c.PopNextRouteNode();
				}
				Thread.Sleep(1);
			}
			return walked;
		}

		[Fact]
		public void MoveToWalksAroundAWallOntoTheTile()
		{
			Terrain terrain = NewWorld();
			// A wall on column 5 from y 3 to 8; start and target both sit on row 5, so the
			// straight line crosses it and the route has to pass round an end of the wall.
			for (int y = 3; y <= 8; y++)
				terrain._tiles[5, y].SetFlag(TileFlags.Impassable, true);
			Character c = MakeCharacter(new TerrainCoord(2, 5));

			MoveTo move = new MoveTo(MovementType.Walk, new TerrainCoord(8, 5));
			move.OnActivate(c, null);
			List<TerrainCoord> walked = RunAndWalk(move, c);

			Assert.True(move.Finished);
			Assert.True(move.Success);
			Assert.Equal(new TerrainCoord(8, 5), c.Tile);
			Assert.DoesNotContain(walked, t => t.X == 5 && t.Y >= 3 && t.Y <= 8);

			// A walled-in destination can't be reached: the goal ends without success.
			for (int x = 10; x <= 12; x++)
				for (int y = 10; y <= 12; y++)
					if (x != 11 || y != 11)
						terrain._tiles[x, y].SetFlag(TileFlags.Impassable, true);
			MoveTo blocked = new MoveTo(MovementType.Walk, new TerrainCoord(11, 11));
			blocked.OnActivate(c, null);
			RunAndWalk(blocked, c);
			Assert.True(blocked.Finished);
			Assert.False(blocked.Success);
		}

		[Fact]
		public void FollowerKeepsUpWithItsLeader()
		{
			NewWorld();
			Character leader = MakeCharacter(new TerrainCoord(3, 3));
			Character follower = MakeCharacter(new TerrainCoord(12, 12));
			follower.SquadLeader = leader;
			leader.Followers = new List<Character> { follower };

			FollowGoal follow = new FollowGoal();
			Assert.True(follow.IsPossible(follower, null));
			follow.OnActivate(follower, null);
			Assert.Same(leader, follow.GetTargetCharacter());
			// The assertions allow this distance plus one unit of slack between follower and
			// leader.
			float maxDist = FollowGoal.CalcMaxFollowerDist(leader);
			// Far behind: it runs to its place behind the leader.
			MoveTo move = Assert.IsType<MoveAsCloseAsPossibleTo>(follow.SubGoal);
			Assert.Equal(MovementType.Run, move.GetMovementType());
			RunAndWalk(move, follower);
			Assert.True(move.Success);
			Assert.InRange((follower.PosXZ - leader.PosXZ).Length(), 0f, maxDist + 1f);

			// The leader moves off: the follower goes after it.
			Place(leader, new TerrainCoord(12, 3));
			// One update after the leader moves is expected to produce a fresh movement sub goal.
			follow.Update(follower, null);
			move = Assert.IsType<MoveAsCloseAsPossibleTo>(follow.SubGoal);
			RunAndWalk(move, follower);
			Assert.InRange((follower.PosXZ - leader.PosXZ).Length(), 0f, maxDist + 1f);

			// Without a leader there is nothing to follow.
			follower.SquadLeader = null;
			Assert.False(follow.IsPossible(follower, null));
		}

		/// <summary>
		/// Stub goal whose possibility the test switches on and off and which counts how often it
		/// is activated.
		/// </summary>
		class Step : Goal
		{
			public bool Possible = true;
			public int Activations;
			public override GoalType GetGoalType() { return GoalType.Wait; }
			public override bool IsPossible(Character character, Goal parent) { return Possible; }
			public override void OnActivate(Character character, Goal parent) { base.OnActivate(character, parent); Activations++; }
		}

		class Chooser : PrioritiserGoal
		{
			public override GoalType GetGoalType() { return GoalType.SurvivorGoal; }
		}

		/// <summary>
		/// GetNextSubGoal pre-increments Steps: calls one and two return a Step, and the third
		/// returns null with Steps at 3, which lets the machine finish.
		/// </summary>
		class Sequence : StateMachineGoal
		{
			public int Steps;
			public override GoalType GetGoalType() { return GoalType.ScriptedGoal; }
			protected override Goal GetNextSubGoal(Character character, Goal parent)
			{
				return ++Steps < 3 ? new Step() : null;
			}
		}

		[Fact]
		public void PrioritiserRunsTheMostImportantPossibleGoal()
		{
			Chooser chooser = new Chooser();
			Step idle = new Step();
			Step urgent = new Step();
			chooser.AddSubGoal(idle, 1f);
			chooser.AddSubGoal(urgent, 8f);
			// A null character is accepted here because Step never reads it.
			chooser.OnActivate(null, null);
			chooser.Update(null, null);
			Assert.Same(urgent, chooser.SubGoal);

			urgent.Possible = false;
			chooser.Update(null, null);
			Assert.Same(idle, chooser.SubGoal);

			// The urgent one comes back and takes over; a finished goal is started again.
			urgent.Possible = true;
			chooser.Update(null, null);
			Assert.Same(urgent, chooser.SubGoal);
			urgent.Finished = true;
			chooser.Update(null, null);
			Assert.Same(urgent, chooser.SubGoal);
			Assert.False(urgent.Finished);
			// Activated once on the first choice, again when it returns after being impossible,
			// and a third time when restarted after finishing.
			Assert.Equal(3, urgent.Activations);
			Assert.Same(idle, chooser.FindSubGoalByType(GoalType.Wait));

			// A state machine steps through its sub goals and then finishes.
			Sequence sequence = new Sequence();
			sequence.OnActivate(null, null);
			for (int i = 0; i < 4 && !sequence.Finished; i++)
			{
				sequence.Update(null, null);
				// Marking the sub goal finished makes the next Update ask for the following one;
				// the four passes leave one to spare over the three calls needed.
				if (sequence.SubGoal != null)
					sequence.SubGoal.Finished = true;
			}
			Assert.True(sequence.Finished);
			Assert.Equal(3, sequence.Steps);
		}

		[Fact]
		public void InjuryBleedsUntilBandagedAndAntigenCuresItsStrain()
		{
			NewWorld();
			Character.ModelManager = Bare<CharacterModelManager>();
			// The model manager is a bare object holding only a one-slot bandage decal array.
			Character.ModelManager.BandageDecalTexture = new Microsoft.Xna.Framework.Graphics.Texture2D[1];

			Injury injury = new Injury();
			injury.Location = Injury.GetInjuryLocationFromBone(Bone.knee_L);
			// With the skill level at -1 the wound reads as not bandaged, as the assertions below
			// check.
			injury.BandagedSkillLevel = -1;
			injury.InfectionType = InfectionType.Blue;
			Assert.Equal(InjuryLocation.LeftLeg, injury.Location);
			Assert.True(injury.IsLegs());
			Assert.Equal(InjuryLocation.RightArm, Injury.GetInjuryLocationFromBone(Bone.finger_1_2_R));
			Assert.Equal(InjuryLocation.Head, Injury.GetInjuryLocationFromBone(Bone.mouth));
			Assert.False(injury.Bandaged);
			Assert.True(injury.GetInfectionProgressionRate() > 0f);

			// ApplyBandage and ApplyAntigen hand back an Injury, and the test goes on using the
			// original, so each later call starts from the unbandaged wound with its Blue
			// infection.
			Injury bandaged = injury.ApplyBandage(5);
			Assert.True(bandaged.Bandaged);
			Assert.Equal(5, bandaged.BandagedSkillLevel);
			Assert.True(bandaged.BandagedHealTime > Session.Instance.Time);
			// A worse medic takes longer to heal the wound.
			Assert.True(injury.ApplyBandage(0).BandagedHealTime > bandaged.BandagedHealTime);

			// An antigen of another strain leaves the infection as it was; only the matching
			// strain clears it.
			Assert.Equal(InfectionType.Blue, injury.ApplyAntigen(InfectionType.Green).InfectionType);
			Injury cured = injury.ApplyAntigen(InfectionType.Blue);
			Assert.Equal(InfectionType.None, cured.InfectionType);
			Assert.Equal(0f, cured.GetInfectionProgressionRate());
		}

		[Fact]
		public void SkillsLevelUpAtTheThresholdsUpToTheCap()
		{
			Skillset skills = new Skillset();
			skills.SetCap(SkillType.Medicine, 2);
			// One short of the level 1 threshold stays at level 0; the single point added next
			// reaches it.
			skills.AddProgress(null, SkillType.Medicine, Skillset.ProgressionToLevel[1] - 1);
			Assert.Equal(0, skills.GetLevel(SkillType.Medicine));
			skills.AddProgress(null, SkillType.Medicine, 1);
			Assert.Equal(1, skills.GetLevel(SkillType.Medicine));
			// Adding the next threshold raises exactly one level.
			skills.AddProgress(null, SkillType.Medicine, Skillset.ProgressionToLevel[2]);
			Assert.Equal(2, skills.GetLevel(SkillType.Medicine));
			// The cap stops it.
			skills.AddProgress(null, SkillType.Medicine, 100000);
			Assert.Equal(2, skills.GetLevel(SkillType.Medicine));
			// Progress stops at the threshold of the capped level, not at the sum of everything
			// added.
			Assert.Equal(Skillset.ProgressionToLevel[2], skills.GetProgression(SkillType.Medicine));
			Assert.Equal(0, skills.GetLevel(SkillType.Strength));
		}

		static Speech MakeSpeech(string key)
		{
			// The speech is known only by the hash of its key; the key is stored under that hash
			// in the English keys, so GameImplKeys has to be set before this is called.
			Speech speech = new Speech();
			speech.Hash = CoreLib.StringUtil.JenkinsHash(key);
			speech.Situation = SpeechSituation.Important;
			GameImplKeys[speech.Hash] = key;
			return speech;
		}

		static Dictionary<int, string> GameImplKeys;

		static void Think(Character c)
		{
			// One AI tick, in the order the three calls must run.
			c.Goal.PreUpdate(c, null);
			c.Goal.Update(c, null);
			c.Goal.PostUpdate(c, null);
		}

		static Character MakeTalker(TerrainCoord tile)
		{
			Character c = MakeCharacter(tile);
			c.QueuedSpeeches = new List<QueuedSpeech>();
			c.SpokenSpeeches = new List<SpeechMemory>();
			c.SpeakingEmoticons = new List<SpeechEmoticon>();
			// Held in a whole-body pose, so the idle animations the goals ask for are refused
			// (there is no animation content here).
			SetField(c, "_reaction", Reaction.DamagedRagdoll);
			return c;
		}

		[Fact]
		public void ConversationRunsSpeechReplyAndTheReplysEvents()
		{
			NewWorld();
			// Fresh managers for the conversation code to use, with a character manager on the
			// bare session.
			new GameObjectManager();
			new StoryManager();
			Session.Instance.CharacterManager = new CharacterManager();
			GameImpl game = Bare<GameImpl>();
			Translation english = new Translation();
			GameImplKeys = english.Keys;
			// The game is a bare object carrying only the English translation whose keys
			// MakeSpeech fills.
			SetField(game, "EnglishTranslation", english);
			GameImpl.Instance = game;

			Character speaker = MakeTalker(new TerrainCoord(4, 4));
			Character listener = MakeTalker(new TerrainCoord(5, 4));
			Speech hello = MakeSpeech("TEST_Hello");
			Speech reply = MakeSpeech("TEST_HelloBack");
			hello.Replies = new SharedResourceList<Speech> { reply };
			Event e = new Event();
			e.Type = EventType.SetVariable;
			reply.Events = new List<Event> { e };

			// The speech is queued before the goals are given, and the asserts below show the
			// speaker already saying it with the listener as its target.
			speaker.PushQueuedSpeech(hello, listener);
			speaker.Goal = new Conversation();
			listener.Goal = new Conversation();
			Conversation talk = (Conversation)speaker.Goal;
			Assert.True(talk.IsSpeaking());
			Assert.Same(hello, speaker.Speaking);
			Assert.Same(listener, talk.GetTargetCharacter());

			// The listener turns to listen; when the speech ends it queues the story's reply and
			// the speaker waits for it.
			Think(listener);
			// Ends the speech as if it had played out, so the speaker's next tick moves on to
			// waiting for the reply.
			speaker.OnSpeechFinished(false);
			Think(speaker);
			Assert.True(talk.IsWaitingForReply());
			Assert.Same(hello, talk.LastSpeechToReplyTo);
			Assert.Equal(reply, Assert.Single(listener.QueuedSpeeches).Speech);

			// The listener says it, which ends the wait; its events are queued when it is over.
			Think(listener);
			Assert.Same(reply, listener.Speaking);
			Assert.True(talk.SubGoal.Finished);
			// Counted first because the story manager may already hold events; the reply's one
			// SetVariable event should add exactly one.
			int queued = StoryManager.Instance.QueuedEvents.Count;
			listener.OnSpeechFinished(false);
			Assert.Equal(queued + 1, StoryManager.Instance.QueuedEvents.Count);
			Assert.Empty(listener.QueuedSpeeches);
		}
	}
}
