/*
 * Hair and headwear models numbered 0 to 16, each prefixed Male_ or Female_ but interleaved rather
 * than grouped; Count equals 17.
 */
namespace ZombieApocalypse
{
    public enum HairModelType
    {
        Male_Short = 0,
        Female_Ponytail = 1,
        Female_Ponytail_Strands = 2,
        Female_Ponytail_Strands2 = 3,
        Male_Bald = 4,
        Male_CowboyHat = 5,
        Female_Long = 6,
        Female_CowboyHat = 7,
        Female_Curls = 8,
        Female_Bun = 9,
        Male_Afro = 10,
        Male_African_Short = 11,
        Male_VeryShort = 12,
        Male_BaseballCap = 13,
        Female_BaseballCap = 14,
        Male_Mullet = 15,
        Male_Hazmat = 16,
        Count
    }
}
