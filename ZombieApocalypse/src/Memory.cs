using System;
using System.Collections.Generic;
using CoreLib;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Something a character remembers another character (Actor) doing, possibly to a third
	/// object, and how much it changed the rememberer's approval of and respect for the actor.
	/// A value type kept in Character.Memories, sorted by Score.
	/// </summary>
	public struct Memory : IReflectable
	{
		/// <summary>
		/// Hash of each MemoryType name, indexed by the type, so story conditions can name a type.
		/// </summary>
		public static List<int> TypeNameHashes = StringUtil.GetEnumNameHashes<MemoryType>();

		/// <summary>
		/// Approval and respect change for one unit of each memory type, indexed by MemoryType.
		/// </summary>
		static Vector2[] _baseContributions = CreateBaseContributions();

		/// <summary>
		/// A witness further away than this (in tiles) does not see an event.
		/// </summary>
		static float WitnessRange = 20.0f;

		public MemoryType Type;
		public Character Actor;
		public GameObject Object;
		public float QuantityFactor;
		public float ApprovalContribution;
		public float RespectContribution;
		public float Score;
		public TimeSpan Time;

		static Vector2[] CreateBaseContributions()
		{
			Vector2[] c = new Vector2[(int)MemoryType.Count];
			c[(int)MemoryType.AccidentallyHurt] = new Vector2(-5, 0);
			c[(int)MemoryType.IntentionallyHurt] = new Vector2(-15, 2);
			c[(int)MemoryType.Killed] = new Vector2(-40, 5);
			c[(int)MemoryType.KilledZombie] = new Vector2(1, 2);
			c[(int)MemoryType.Trespassed] = new Vector2(-5, 0);
			c[(int)MemoryType.Begged] = new Vector2(0, -5);
			c[(int)MemoryType.ThreatenedSuccessfully] = new Vector2(-10, 5);
			c[(int)MemoryType.ThreatenedUnsuccessfully] = new Vector2(-5, -5);
			c[(int)MemoryType.GaveGift] = new Vector2(10, 0);
			c[(int)MemoryType.GaveInappropriateGift] = new Vector2(-5, 0);
			c[(int)MemoryType.SelfPitied] = new Vector2(0, -3);
			c[(int)MemoryType.Helped] = new Vector2(10, 3);
			c[(int)MemoryType.FailedToHelp] = new Vector2(-5, -3);
			c[(int)MemoryType.WorkedFor] = new Vector2(5, 2);
			c[(int)MemoryType.FailedWorkFor] = new Vector2(-3, -3);
			c[(int)MemoryType.CausedDeath] = new Vector2(-30, 0);
			c[(int)MemoryType.Bandaged] = new Vector2(5, 0);
			c[(int)MemoryType.BandagedForFree] = new Vector2(10, 0);
			c[(int)MemoryType.Angry] = new Vector2(-5, 2);
			c[(int)MemoryType.Sneered] = new Vector2(-5, -2);
			c[(int)MemoryType.Encouraged] = new Vector2(5, 2);
			c[(int)MemoryType.Insulted] = new Vector2(-10, 0);
			c[(int)MemoryType.Supported] = new Vector2(5, 0);
			c[(int)MemoryType.DisagreedWith] = new Vector2(-3, 1);
			c[(int)MemoryType.Sympathised] = new Vector2(5, 0);
			c[(int)MemoryType.Insensitive] = new Vector2(-5, 0);
			c[(int)MemoryType.Protective] = new Vector2(5, 3);
			c[(int)MemoryType.Callous] = new Vector2(-5, 1);
			c[(int)MemoryType.Cowardly] = new Vector2(0, -10);
			c[(int)MemoryType.NegotiatedSuccessfully] = new Vector2(0, 5);
			c[(int)MemoryType.NegotiatedUnsuccessfully] = new Vector2(0, -3);
			c[(int)MemoryType.Robbed] = new Vector2(-20, 0);
			c[(int)MemoryType.CausedInfection] = new Vector2(-20, 0);
			c[(int)MemoryType.FlirtedWith] = new Vector2(5, 0);
			c[(int)MemoryType.HungOutWith] = new Vector2(2, 0);
			c[(int)MemoryType.PositiveApprovalHistory] = new Vector2(10, 0);
			c[(int)MemoryType.NegativeApprovalHistory] = new Vector2(-10, 0);
			c[(int)MemoryType.PositiveRespectHistory] = new Vector2(0, 10);
			c[(int)MemoryType.NegativeRespectHistory] = new Vector2(0, -10);
			c[(int)MemoryType.Partner] = new Vector2(50, 10);
			c[(int)MemoryType.Sibling] = new Vector2(30, 5);
			c[(int)MemoryType.Brave] = new Vector2(0, 10);
			c[(int)MemoryType.SavedLife] = new Vector2(20, 10);
			c[(int)MemoryType.SoldTo] = new Vector2(2, 0);
			c[(int)MemoryType.BoughtFrom] = new Vector2(2, 0);
			c[(int)MemoryType.LeadershipCausedDeath] = new Vector2(-10, -10);
			c[(int)MemoryType.LeadershipCausedThirst] = new Vector2(-2, -2);
			c[(int)MemoryType.LeadershipCausedHunger] = new Vector2(-2, -2);
			c[(int)MemoryType.LeadershipCausedSleepDeprivation] = new Vector2(-2, -2);
			c[(int)MemoryType.LeadershipCausedHighBloodSugar] = new Vector2(-2, -2);
			c[(int)MemoryType.LeadershipCausedLackOfHygiene] = new Vector2(-2, -2);
			c[(int)MemoryType.LeadershipCausedLackOfSpace] = new Vector2(-2, -2);
			c[(int)MemoryType.LeadershipBuiltWaterTower] = new Vector2(5, 5);
			c[(int)MemoryType.LeadershipBuiltFridge] = new Vector2(5, 5);
			c[(int)MemoryType.KickedFromCommunity] = new Vector2(-30, 0);
			c[(int)MemoryType.KilledLooter] = new Vector2(0, 3);
			c[(int)MemoryType.LeadershipGaveGift] = new Vector2(5, 0);
			c[(int)MemoryType.LeftCommunity] = new Vector2(-10, 0);
			c[(int)MemoryType.LeadershipDefeated] = new Vector2(0, -20);
			c[(int)MemoryType.WonFisticuffs] = new Vector2(0, 5);
			c[(int)MemoryType.LostFisticuffs] = new Vector2(0, -5);
			c[(int)MemoryType.MadeParanoid] = new Vector2(-10, 0);
			c[(int)MemoryType.DeclaredWar] = new Vector2(-50, 0);
			c[(int)MemoryType.Betrayed] = new Vector2(-40, 0);
			return c;
		}

		public static Memory Create(MemoryType type, Character actor, GameObject obj, float quantityFactor)
		{
			Memory memory = new Memory();
			memory.Type = type;
			memory.Actor = actor;
			memory.Object = obj;
			memory.QuantityFactor = quantityFactor;
			memory.Time = Session.Instance.Time;
			return memory;
		}

		/// <summary>
		/// Tells everyone who witnessed the event to remember it: the object (if a character), and
		/// unless the event is secret, every living character within sight of the actor.
		/// </summary>
		public static void OnMemorableEvent(MemoryType type, Character actor, GameObject obj, float quantityFactor, bool secret)
		{
			if (actor == null)
				return;

			Character victim = obj as Character;
			if (victim != null && victim != actor)
				victim.AddMemory(type, actor, obj, quantityFactor);

			if (secret)
				return;

			foreach (Character c in Session.Instance.CharacterManager.Characters)
			{
				if (c == actor || c == victim || !c.AliveAndNotZombie || !c.InTerrain)
					continue;
				float range = Math.Min(WitnessRange, c.GetSightRange());
				if (c.Tile.GetDistSquared(actor.Tile) <= range * range)
					c.AddMemory(type, actor, obj, quantityFactor);
			}
		}

		public void Reflect(Reflector reflector)
		{
			reflector.Add(ref this.Type);
			reflector.Add(ref this.Actor);
			reflector.Add(ref this.Object);
			reflector.Add(ref this.QuantityFactor);
			reflector.Add(ref this.ApprovalContribution);
			reflector.Add(ref this.RespectContribution);
			reflector.Add(ref this.Score);
			reflector.Add(ref this.Time);
		}

		/// <summary>
		/// How much the memory matters: the size of its effect, fading to half after ten in-game
		/// days.
		/// </summary>
		public float CalcScore()
		{
			float days = (float)(Session.Instance.Time - this.Time).TotalSeconds / Sun.DayLengthSecs;
			return (Math.Abs(this.ApprovalContribution) + Math.Abs(this.RespectContribution)) / (1.0f + Math.Max(days, 0.0f) * 0.1f);
		}

		/// <summary>
		/// Scores the memory for the rememberer c; memories of its own community leader and of its
		/// own community count a little more.
		/// </summary>
		public void CalcPriority(Character c)
		{
			float score = CalcScore();
			if (this.Actor != null && c.Community != null && this.Actor.Community == c.Community)
				score *= this.Actor == c.Community.Leader ? 1.5f : 1.25f;
			this.Score = score;
		}

		/// <summary>
		/// Sets the approval and respect change the memory makes for c. Hurting or killing a
		/// member of c's own community, or c itself, counts double.
		/// </summary>
		public void CalcApprovalRespectContribution(Character c)
		{
			Vector2 contribution = (int)this.Type >= 0 && (int)this.Type < _baseContributions.Length ? _baseContributions[(int)this.Type] : Vector2.Zero;
			float factor = this.QuantityFactor;
			Character victim = this.Object as Character;
			if (victim != null && contribution.X < 0 && (victim == c || (c.Community != null && victim.Community == c.Community)))
				factor *= 2.0f;
			this.ApprovalContribution = MathHelper.Clamp(contribution.X * factor, -100.0f, 100.0f);
			this.RespectContribution = MathHelper.Clamp(contribution.Y * factor, -100.0f, 100.0f);
		}

		/// <summary>
		/// The same kind of thing done by the same actor to the same object is one memory.
		/// </summary>
		public bool ShouldMerge(Memory other)
		{
			return this.Type == other.Type && this.Actor == other.Actor && this.Object == other.Object;
		}

		/// <summary>
		/// Folds an older memory into this one: quantities and effects add up.
		/// </summary>
		public void Merge(Memory other)
		{
			this.QuantityFactor += other.QuantityFactor;
			this.ApprovalContribution = MathHelper.Clamp(this.ApprovalContribution + other.ApprovalContribution, -100.0f, 100.0f);
			this.RespectContribution = MathHelper.Clamp(this.RespectContribution + other.RespectContribution, -100.0f, 100.0f);
			if (other.Time > this.Time)
				this.Time = other.Time;
		}
	}
}
