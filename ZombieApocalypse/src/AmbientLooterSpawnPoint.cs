using System;
using CoreLib;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;

namespace ZombieApocalypse
{
	/// <summary>
	/// Spawns bands of looters, some of them armed.
	/// </summary>
	public class AmbientLooterSpawnPoint : AmbientEnemySpawnPoint
	{
		const int MinGroupSize = 2;
		const int MaxGroupSize = 4;
		const float GunChance = 0.25f;
		const int MaxAmmo = 5;

		public AmbientLooterSpawnPoint()
			: base(CommunityType.AmbientLooter, MinGroupSize, MaxGroupSize)
		{
		}

		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.AmbientLooterSpawnPoint;
		}

		public override Color GetColor()
		{
			return Color.Yellow;
		}

		protected override Character SpawnCharacter(TerrainCoord tile)
		{
			Character c = CreateCharacter(tile, InfectionType.None);
			SetupLooter(c, GunChance, MaxAmmo);
			c.SetRandomPersonality();
			c.Goal = new SurvivorGoal();
			return c;
		}

		/// <summary>
		/// Gives the character random fighting skills and, with probability gunChance, a pistol
		/// with 1 to maxAmmo rounds.
		/// </summary>
		public static void SetupLooter(Character c, float gunChance, int maxAmmo)
		{
			c.SetStrength(MathUtil.Rand.Next(0, 3));
			c.SetFirearms(MathUtil.Rand.Next(0, 3));

			if (MathUtil.Rand.NextDouble() < gunChance)
			{
				c.Inventory.Add(c, Pistol.Spawn());
				if (maxAmmo > 0)
					c.Inventory.Add(c, PistolAmmo.Spawn(MathUtil.Rand.Next(1, maxAmmo + 1)));
			}
		}
	}
}
