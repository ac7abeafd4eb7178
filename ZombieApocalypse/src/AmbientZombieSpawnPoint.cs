using System;
using CoreLib;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;

namespace ZombieApocalypse
{
	/// <summary>
	/// Spawns packs of wandering zombies.
	/// </summary>
	public class AmbientZombieSpawnPoint : AmbientEnemySpawnPoint
	{
		const int MinGroupSize = 2;
		const int MaxGroupSize = 5;

		public AmbientZombieSpawnPoint()
			: base(CommunityType.AmbientZombie, MinGroupSize, MaxGroupSize)
		{
		}

		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.AmbientZombieSpawnPoint;
		}

		public override Color GetColor()
		{
			return Color.Red;
		}

		protected override Character SpawnCharacter(TerrainCoord tile)
		{
			Character c = CreateCharacter(tile, InfectionType.Green);
			SetupZombie(c);
			c.Goal = new ZombieGoal();
			return c;
		}

		/// <summary>
		/// Makes the character a zombie (green strain unless it already carries one) with a random
		/// strength.
		/// </summary>
		public static void SetupZombie(Character c)
		{
			if (c.Infection == InfectionType.None)
				c.Infection = InfectionType.Green;
			c.SetStrength(MathUtil.Rand.Next(1, 4));
		}
	}
}
