/*
 * AI sound kinds; Invalid is 0, the default for unset values.
 */
namespace ZombieApocalypse
{
    public enum AISoundType
    {
        Invalid,
        Attack,
    }
}
