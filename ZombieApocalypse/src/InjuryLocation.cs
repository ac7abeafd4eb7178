/*
 * Six body regions numbered 0 to 5; Count is 6, one past RightLeg.
 */
namespace ZombieApocalypse
{
    public enum InjuryLocation
    {
        Torso = 0,
        Head = 1,
        LeftArm = 2,
        RightArm = 3,
        LeftLeg = 4,
        RightLeg = 5,
        Count
    }
}
