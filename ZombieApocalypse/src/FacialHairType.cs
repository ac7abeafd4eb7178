/*
 * Facial hair models: male entries at 0 to 8, then Female_Eyebrows at 9; Count equals 10.
 */
namespace ZombieApocalypse
{
    public enum FacialHairType
    {
        Male_Eyebrows = 0,
        Male_Beard = 1,
        Male_Beard_NoMoustache = 2,
        Male_Goattee = 3,
        Male_Goattee2 = 4,
        Male_Goattee3 = 5,
        Male_Goattee4 = 6,
        Male_Goattee5 = 7,
        Male_Moustache = 8,
        Female_Eyebrows = 9,
        Count
    }
}
