/*
 * Pathfinding priority levels; Unknown is -1, and real levels run from 0 to 2.
 */
namespace ZombieApocalypse
{
    public enum AStarPriority
    {
        Unknown = -1,
        Low = 0,
        Medium = 1,
        High = 2,
    }
}
