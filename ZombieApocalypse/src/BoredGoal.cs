using System;

namespace ZombieApocalypse
{
	/// <summary>
	/// What a survivor does when nothing else needs doing: goes back to its hang-out location
	/// when it is away from it (not while the player steers it), otherwise idles for a few
	/// seconds at a time.
	/// </summary>
	public class BoredGoal : StateMachineGoal
	{
		/// <summary>
		/// Further than this (world units) from the hang-out location the survivor walks back.
		/// </summary>
		static float HangOutRadius = 4.0f;

		public BoredGoal()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.BoredGoal;
		}

		/// <summary>
		/// Minor AI, as the other role goals: not while the player steers the character, whose
		/// idle Wait (an AnimationGoal) would take direct control away and cut short an attack,
		/// a reload or a swap of weapons.
		/// </summary>
		public override bool IsPossible(Character character, Goal parent)
		{
			if (!character.CanBreakOutOfDirectControlForMinorAI())
				return false;
			return base.IsPossible(character, parent);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			SetSubGoal(character, parent, CalcNextStep(character));
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			return CalcNextStep(character);
		}

		Goal CalcNextStep(Character character)
		{
			TerrainCoord hangOut = character.HangOutLocation;
			if (!(this.SubGoal is MoveTo) && hangOut != TerrainCoord.Invalid && character.InTerrain && character.InsideBuilding == null
				&& !character.DontWander && !character.DirectControlledMajorAIDisabled
				&& (character.PosXZ - Terrain.Instance.GetTileCentreXZ(hangOut)).Length() > HangOutRadius)
				return new MoveAsCloseAsPossibleTo(MovementType.Walk, hangOut);
			return new Wait(TimeSpan.FromSeconds(2 + 4 * MathUtil.RandomFloat()));
		}
	}
}
