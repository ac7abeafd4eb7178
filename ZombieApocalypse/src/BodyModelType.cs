/*
 * Body and clothing models numbered 0 to 9, male at 0 to 3 and 8 to 9, female at 4 to 7; Count
 * equals 10.
 */
namespace ZombieApocalypse
{
    public enum BodyModelType
    {
        Male_Suit = 0,
        Male_Shirt = 1,
        Male_Shirt_ShortSleeved = 2,
        Male_TShirt_ShortSleeved = 3,
        Female_Shirt = 4,
        Female_TShirt_LongSleeved = 5,
        Female_TShirt_ShortSleeved = 6,
        Female_Suit = 7,
        Male_Hazmat = 8,
        Male_Suit_And_Tie = 9,
        Count
    }
}
