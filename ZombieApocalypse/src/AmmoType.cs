/*
 * Ammunition kinds; Invalid is -1, so real types number 0 to 4.
 */
namespace ZombieApocalypse
{
    public enum AmmoType
    {
        Invalid = -1,
        Pistol,
	    Shotgun,
	    AssaultRifle,
        SniperRifle,
        RPG,
    }
}
