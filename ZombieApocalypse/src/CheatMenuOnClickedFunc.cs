/*
 * Parameterless callback with no result, for cheat menu click handlers.
 */
namespace ZombieApocalypse
{
    public delegate void CheatMenuOnClickedFunc();
}
