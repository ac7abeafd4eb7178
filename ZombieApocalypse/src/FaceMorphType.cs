/*
 * Face morph targets numbered 0 to 31, grouped in the same order as FaceMorphChannel: gender,
 * fatness, nose shapes, eye shapes, flatness, then mouth and eyebrow expressions, speaking and
 * blinking.
 */
namespace ZombieApocalypse
{
    public enum FaceMorphType
    {
        Female = 0,
        Male = 1,
        Fat = 2,
        Thin = 3,
        NoseAfrican = 4,
        NoseBig = 5,
        NoseIndian = 6,
        NosePointy = 7,
        NoseRoman = 8,
        NoseRomanBig = 9,
        NoseSmall = 10,
        NoseSnub = 11,
        NoseThin = 12,
        NoseThinPointy = 13,
        NoseWideFlat = 14,
        EyesChinese = 15,
        EyesWideSeparation = 16,
        EyesNarrowSeparation = 17,
        Flat = 18,
        MouthSmile = 19,
        MouthSneer = 20,
        MouthSad = 21,
        MouthExhausted = 22,
        MouthSnarl = 23,
        EyebrowsSurprised = 24,
        EyebrowsAngry = 25,
        EyebrowsSad = 26,
        EyebrowsWide = 27,
        EyebrowsSnarl = 28,
        MouthOpen = 29,
        MouthOpenPursed = 30,
        Blink = 31,
        /// <summary>
        /// Count is 32, one past Blink.
        /// </summary>
        Count
    }
}
