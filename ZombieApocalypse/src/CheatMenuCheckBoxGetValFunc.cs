/*
 * Parameterless callback that returns a cheat menu checkbox's bool value.
 */
namespace ZombieApocalypse
{
    public delegate bool CheatMenuCheckBoxGetValFunc();
}
