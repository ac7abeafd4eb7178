/*
 * Hand and arm models; the zero default is Hands, not None.
 */
namespace ZombieApocalypse
{
    public enum HandsModelType
    {
        Hands = 0,
        Arms_Male = 1,
        Arms_Female = 2,
        None = 3,
        Count
    }
}
