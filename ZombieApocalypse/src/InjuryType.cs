/*
 * Causes of an injury; Bullet is 0 and so the default.
 */
namespace ZombieApocalypse
{
    public enum InjuryType
    {
        Bullet,
        ZombieBite,
        Explosion,
        Fire,
        Melee,
        BulletAbsorbedByVest
    }
}
