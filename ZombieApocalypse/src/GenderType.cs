/*
 * Two genders; Count is 2, one past Female.
 */
namespace ZombieApocalypse
{
    public enum GenderType
    {
        Male,
        Female,
        Count
    }
}
