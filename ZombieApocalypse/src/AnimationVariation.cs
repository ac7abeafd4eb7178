/*
 * Animation sets numbered 0 to 14: the default, then weapons and tools, then zombie variants by
 * strain; Count equals 15.
 */
namespace ZombieApocalypse
{
    public enum AnimationVariation
    {
        Default = 0,
        Pistol = 1,
        Shotgun = 2,
        AssaultRifle = 3,
        SniperRifle = 4,
        RPG = 5,
        MolotovCocktail = 6,
        WateringCan = 7,
        Hammer = 8,
        Zombie = 9,
        GreenStrainZombie = 10,
        BlueStrainZombie = 11,
        RedStrainZombie = 12,
        WhiteStrainZombie = 13,
        InvisibleStrainZombie = 14,
        Count
    }
}
