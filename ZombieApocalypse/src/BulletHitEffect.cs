/*
 * Visual result of a bullet hit; None is 0 and the default.
 */
namespace ZombieApocalypse
{
    public enum BulletHitEffect
    {
        None = 0,
        Blood = 1,
        Smoke = 2,
        Ricochet = 3,
    }

}
