/*
 * Infection strains; None is 0, the default, and Count is 6.
 */
namespace ZombieApocalypse
{
    public enum InfectionType
    {
        None,
        Green,
        Blue,
        Red,
        Black,
        Invisible,
        Count
    }
}
