/*
 * Ten morph channels: five for features, two for expression, two for speaking and one for
 * blinking; Count equals 10.
 */
namespace ZombieApocalypse
{
    public enum FaceMorphChannel
    {
        Features_Gender = 0,
        Features_Fatness = 1,
        Features_NoseShape = 2,
        Features_EyesShape = 3,
        Features_Flatness = 4,
        Expression_Mouth = 5,
        Expression_Eyebrows = 6,
        Speaking_MouthOpen = 7,
        Speaking_MouthOpenPursed = 8,
        Blinking = 9,
        Count
    }
}
