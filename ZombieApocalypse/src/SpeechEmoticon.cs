/*
 * Holds the table of text emoticons and a record of one emoticon found in speech. BuildSpeechText
 * matches text against Emoticons, casts the matching index to Mood, and stores it with the
 * position where it was cut out.
 */
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    public struct SpeechEmoticon
    {
        public static readonly string[] Emoticons = new string[]
        {
            ":)",   //  0: Happy
            ":(",   //  1: Sad
            ";)",   //  2: WinkWink
            ":|",   //  3: Bored
            ":D",   //  4: Excited
            ":/",   //  5: Disappointed
            "8(",   //  6: ToughLuck
            ":X",   //  7: Zipped
            "{ }",  //  8: Eat
            "0_0",  //  9: Surprised
            ":*",   // 10: Like
            ":S",   // 11: Confused
            ":O",   // 12: Yawn
            "}|{",  // 13: Handshake
            "8D",   // 14: Laugh
            ":<",   // 15: Upset
            "9_9",  // 16: Dizzy
            "9v9",  // 17: DizzyCool
            ":^)",  // 18: Nose
            ":P",   // 19: Tongue
        };

        public int Emoticon;
        /// <summary>
        /// Position in the final speech text, after removal, where the emoticon stood.
        /// </summary>
        public int SplitPos;

        public static SpeechEmoticon Create(Mood emoticon, int splitPos)
        {
            SpeechEmoticon res;
            res.Emoticon = (int)emoticon;
            res.SplitPos = splitPos;
            return res;
        }
    }
}
