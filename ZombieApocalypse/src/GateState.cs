/*
 * Gate conditions; Open is 0 and so the default.
 */
namespace ZombieApocalypse
{
    public enum GateState
    {
        Open,
        Closed,
        Locked
    }
}
