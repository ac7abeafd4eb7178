/*
 * Six hair colours numbered 0 to 5; Count equals 6.
 */
namespace ZombieApocalypse
{
    public enum HairColourType
    {
        Black = 0,
        Brown = 1,
        Red = 2,
        Blond = 3,
        BlondHighlights = 4,
        White = 5,
        Count,
    }
}
