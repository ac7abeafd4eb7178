/*
 * Sixteen eye colours numbered 0 to 15, loosely ordered blue, grey, green, orange, brown; Count
 * equals 16.
 */
namespace ZombieApocalypse
{
    public enum EyeColourType
    {
        Blue = 0,
        MarineBlue = 1,
        BlueRusty = 2,
        BlueGreenOrange = 3,
        TurquoiseOrange = 4,
        LightBlue = 5,
        LightBlueOrange = 6,
        Grey = 7,
        GreyBrown = 8,
        Green = 9,
        DarkGreen = 10,
        GreenBrown = 11,
        Orange = 12,
        Brown = 13,
        DarkBrown = 14,
        VeryDarkBrown = 15,
        Count,
    }
}
