/*
 * Builds the text of character speech and draws it inside a nine-slice bubble texture, either
 * above a speaker in the world, beside the Pip viewport, or next to the controlled character as a
 * scrolling list of reply choices. BuildSpeechText translates a speech hash, swaps its %n
 * placeholders for names, pronouns, prices, random wine words and memory details, then strips
 * emoticon sequences and reports where each one stood. SetSpeaking (one line, World or Pip
 * bubbles) or UpdateSpeeches (a list of choices, Cursor bubbles) fills the text and measures
 * _size. Update fades _transition in or out each frame, and Draw reads both to size, scale and
 * place the bubble. LoadContent must run before any Draw, since the texture and effect are static
 * and shared by every bubble.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using CoreLib;

namespace ZombieApocalypse
{
    public class SpeechBubble
    {
        /// <summary>
        /// Caps the summed height of a Cursor bubble's choices (scaled by OldCoordinateConverter,
        /// so 400 at a converter of 1) and also serves as the wrap width when MaxWidth does not
        /// pick 600.
        /// </summary>
        const float MaxHeight = 400.0f;

        /// <summary>
        /// Hashes of translation keys, passed to GameImpl.Translate in BuildSpeechText to pick
        /// gendered or first-person words; computed once by the static field initialisers.
        /// </summary>
        public static int SPEECH_Guy = StringUtil.JenkinsHash("SPEECH_Guy");
        public static int SPEECH_Girl = StringUtil.JenkinsHash("SPEECH_Girl");
        public static int SPEECH_Chick = StringUtil.JenkinsHash("SPEECH_Chick");
        public static int SPEECH_Sir = StringUtil.JenkinsHash("SPEECH_Sir");
        public static int SPEECH_Madam = StringUtil.JenkinsHash("SPEECH_Madam");
        public static int SPEECH_Me = StringUtil.JenkinsHash("SPEECH_Me");
        public static int SPEECH_I = StringUtil.JenkinsHash("SPEECH_I");
        public static int SPEECH_Us = StringUtil.JenkinsHash("SPEECH_Us");
        public static int SPEECH_Himself = StringUtil.JenkinsHash("SPEECH_Himself");
        public static int SPEECH_Herself = StringUtil.JenkinsHash("SPEECH_Herself");
        public static int SPEECH_Him = StringUtil.JenkinsHash("SPEECH_Him");
        public static int SPEECH_His = StringUtil.JenkinsHash("SPEECH_His");
        public static int SPEECH_Her = StringUtil.JenkinsHash("SPEECH_Her");
        public static int SPEECH_He = StringUtil.JenkinsHash("SPEECH_He");
        public static int SPEECH_She = StringUtil.JenkinsHash("SPEECH_She");
        public static int SPEECH_My = StringUtil.JenkinsHash("SPEECH_My");
        public static int SPEECH_Possessive = StringUtil.JenkinsHash("SPEECH_Possessive");
        public static int SPEECH_Bro = StringUtil.JenkinsHash("SPEECH_Bro");
        public static int SPEECH_Sis = StringUtil.JenkinsHash("SPEECH_Sis");

        /// <summary>
        /// Scratch buffers shared by every BuildSpeechText call on every bubble: one for the main
        /// text and a small one for formatting prices. Each is reset at the start of its use and
        /// the result is copied out with ToString, so one call has to finish before the next
        /// starts.
        /// </summary>
        static System.Text.StringBuilder _stringBuilder = new System.Text.StringBuilder(200);
        static System.Text.StringBuilder _subStringBuilder = new System.Text.StringBuilder(20);

        /// <summary>
        /// Chooses how Draw anchors the bubble: World billboards it at WorldPos in 3D, Pip places
        /// it beside the Pip viewport, and Cursor places it by the controlled character's eyes on
        /// screen and shows a scrollable list.
        /// </summary>
        public enum EType
        {
            World,
            Pip,
            Cursor,
        }

        /// <summary>
        /// English wine-tasting adjectives, 35 entries, the same count BuildSpeechText passes with
        /// the WINE_ADJ key.
        /// </summary>
        static string[] WineAdjectives = new string[]
        {
            "sultry", "surly", "non-toxic", "generic", "enthusiastic", "generous", "tangy", "idiosyncratic", "steamy",
            "harmonious", "organic", "enticing", "grungy", "horsey", "crusty", "trite", "unforgettable", "surprising",
            "melancholy", "elegant", "third-rate", "greedy", "powerful", "strong", "weak", "heavy-hearted", "intelligent",
            "mild-mannered", "sanctimonious", "sour", "sweet", "bitter", "antagonistic", "buttery", "bubbly",
        };

        static string[] WineNouns = new string[]
        {
            "chestnut", "pickle", "lemon", "strawberry", "raspberry", "grapefruit", "nutmeg", "pickle", "leather", "whiskey",
            "apple", "fruitbat", "grasshopper", "caramel", "gravy", "cat-vomit", "vagina", "panda", "petrol",
        };

        /// <summary>
        /// Verbs for joining flavours, 10 entries, the count passed with the WINE_WITH key.
        /// </summary>
        static string[] WineWith = new string[]
        {
            "fused", "intertwined", "mixed", "combined", "insinuated", "merged", "spliced", "entwined", "entangled", "blended",
        };

        /// <summary>
        /// Plural descriptor words, 5 entries, the count passed with WINE_DESC_PL.
        /// </summary>
        static string[] WineDescriptorsPlural = new string[]
        {
            "mid-tones", "flavours", "overtones", "elements", "undertones",
        };

        /// <summary>
        /// Singular descriptor words, 5 entries, the count passed with WINE_DESC_SG.
        /// </summary>
        static string[] WineDescriptorsSingular = new string[]
        {
            "essence", "aftertaste", "aroma", "scent", "finish",
        };

        /// <summary>
        /// Loads the bubble texture and creates the effect that each bubble's Draw configures and
        /// hands to SpriteBatch; must run before the first Draw.
        /// </summary>
        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            Speech = content.Load<Texture2D>("Textures\\HUD\\Speech");
            BasicEffect = new BasicEffect(graphicsDevice);
        }

        public static void UnloadContent()
        {
        }

        /// <summary>
        /// Returns the index of the first "%" followed by the one-based digit for paramIndex, so
        /// index 0 finds "%1" and index 2 finds "%3", or -1 when there is none. The scan stops one
        /// short of the end, so a "%" in the last position is never paired with a character past
        /// it.
        /// </summary>
        static int FindParamPos(System.Text.StringBuilder stringBuilder, int paramIndex)
        {
            for (int i = 0; i < stringBuilder.Length - 1; i++)
            {
                if (stringBuilder[i] == '%' && stringBuilder[i + 1] == '1' + paramIndex)
                {
                    return i;
                }
            }

            return -1;
        }
        /// <summary>
        /// Produces the display text of speech for the given speaker and listener. Each parameter i
        /// replaces only the first occurrence of its placeholder; listener may be null, in which
        /// case listener-based placeholders become empty. param selects which of the speaker's
        /// memories the Memory cases read. Emoticons found in the result are removed and, when
        /// emoticons is not null, appended to it with their position in the final text.
        /// </summary>
        public static void BuildSpeechText(Speech speech, Character speaker, Character listener, out string speechText,
            List<SpeechEmoticon> emoticons, int param)
        {
            _stringBuilder.Length = 0;
            // The translated template is the starting text; placeholders are edited in place
            // inside it.
            _stringBuilder.Append(GameImpl.Translate(speech.Hash));

            if (speech.Params != null)
            {
                for (int i = 0; i < speech.Params.Count; i++)
                {
                    // The position is searched again for each parameter because earlier insertions
                    // shift the text.
                    int pos = FindParamPos(_stringBuilder, i);
                    if (pos != -1)
                    {
                        // The two-character placeholder is removed first, so any case that inserts
                        // nothing, such as a null listener or an unmatched type, leaves the text
                        // with the placeholder simply gone.
                        _stringBuilder.Remove(pos, 2);

                        switch (speech.Params[i].Type)
                        {
                            case SpeechParamType.SpeakerFirstName:
                                _stringBuilder.Insert(pos, GameImpl.Translate(speaker.FirstNameHash));
                                break;

                            case SpeechParamType.SpeakerSurname:
                                _stringBuilder.Insert(pos, GameImpl.Translate(speaker.SurnameHash));
                                break;

                            case SpeechParamType.TargetFirstName:
                                if (listener != null) _stringBuilder.Insert(pos, GameImpl.Translate(listener.FirstNameHash));
                                break;

                            case SpeechParamType.TargetSurname:
                                if (listener != null) _stringBuilder.Insert(pos, GameImpl.Translate(listener.SurnameHash));
                                break;

                            case SpeechParamType.TargetNounColloquial:
                                // Male listeners get SPEECH_Guy, every other gender SPEECH_Chick.
                                if (listener != null) _stringBuilder.Insert(pos, GameImpl.Translate(listener.Appearance.Gender == GenderType.Male ? SPEECH_Guy : SPEECH_Chick));
                                break;

                            case SpeechParamType.TargetSirOrMadam:
                                if (listener != null) _stringBuilder.Insert(pos, GameImpl.Translate(listener.Appearance.Gender == GenderType.Male ? SPEECH_Sir : SPEECH_Madam));
                                break;

                            case SpeechParamType.TargetHimOrHer:
                                if (listener != null) _stringBuilder.Insert(pos, GameImpl.Translate(listener.Appearance.Gender == GenderType.Male ? SPEECH_Him : SPEECH_Her));
                                break;

                            case SpeechParamType.PriceForSpeakerToBandageTarget:
                                if (listener != null)
                                {
                                    // Prices are written into _subStringBuilder with the
                                    // StringUtil garbage-free helpers and then inserted, instead
                                    // of going through int.ToString.
                                    int price = speaker.GetPriceToBandage(listener);
                                    _subStringBuilder.Length = 0;
                                    StringUtil.AppendWithoutGarbage(_subStringBuilder, price);
                                    StringUtil.InsertWithoutGarbage(_stringBuilder, pos, _subStringBuilder);
                                }
                                break;

                            case SpeechParamType.PriceToSellItemToTarget:
                                if (listener != null)
                                {
                                    // The parameter's SubjectHash is looked up in
                                    // GameObject.TypeNameHashes and its index there is used as the
                                    // object type to find in the speaker's inventory; if no such
                                    // item is held, nothing is inserted.
                                    GameObjectType objType = (GameObjectType)GameObject.TypeNameHashes.IndexOf(speech.Params[i].SubjectHash);
                                    Equipment toSell = speaker.Inventory.FindItemOfType(objType);
                                    if (toSell != null)
                                    {
                                        _subStringBuilder.Length = 0;
                                        // The sell price is truncated to an int before being
                                        // written.
                                        StringUtil.AppendWithoutGarbage(_subStringBuilder, (int)speaker.GetPriceToSell(toSell, listener));
                                        StringUtil.InsertWithoutGarbage(_stringBuilder, pos, _subStringBuilder);
                                    }
                                }
                                break;

                            case SpeechParamType.PriceForHostage:
                                if (listener != null)
                                {
                                    _subStringBuilder.Length = 0;
                                    StringUtil.AppendWithoutGarbage(_subStringBuilder, speaker.GetPriceForHostage(listener));
                                    StringUtil.InsertWithoutGarbage(_stringBuilder, pos, _subStringBuilder);
                                }
                                break;

                            case SpeechParamType.SpeakerCommunityMeOrUs:
                                // SPEECH_Us when the speaker's community has more than one living
                                // non-zombie member, e.g. 3 members gives the "us" translation and
                                // 1 gives "me"; a speaker with no community also gets SPEECH_Me.
                                _stringBuilder.Insert(pos, GameImpl.Translate(speaker.Community != null && speaker.Community.GetLivingNonZombieMemberCount() > 1 ? SPEECH_Us : SPEECH_Me));
                                break;

                            case SpeechParamType.SpeakerCommunityBoxerReadyToFight:
                                {
                                    // With no community or no ready boxer an empty string is
                                    // inserted.
                                    Character boxer = speaker.Community != null ? speaker.Community.GetFirstBoxerReadyToFight() : null;
                                    _stringBuilder.Insert(pos, boxer != null ? boxer.GetDisplayNameString() : "");
                                    break;
                                }

                            case SpeechParamType.WineAdjUpper:
                                {
                                    // The first character is upper-cased and the rest copied, so a
                                    // word returned as "sultry" is inserted as "Sultry".
                                    string adjective = MathUtil.RandomTranslatedString("WINE_ADJ", 35);
                                    System.Text.StringBuilder capitalisedAdjective = new System.Text.StringBuilder(20);
                                    capitalisedAdjective.Append(char.ToUpper(adjective[0]));
                                    for (int j = 1; j < adjective.Length; j++)
                                    {
                                        capitalisedAdjective.Append(adjective[j]);
                                    }

                                    _stringBuilder.Insert(pos, capitalisedAdjective.ToString());
                                    break;
                                }

                            case SpeechParamType.WineAdjLower:
                                {
                                    // The adjective is inserted first and the article second at
                                    // the same position, which puts the article in front: a
                                    // returned "enticing" becomes the SPEECH_An translation, a
                                    // space, then "enticing". Only a lower-case vowel as first
                                    // character selects SPEECH_An.
                                    string adjective = MathUtil.RandomTranslatedString("WINE_ADJ", 35);

                                    _stringBuilder.Insert(pos, adjective);

                                    _stringBuilder.Insert(pos, GameImpl.Translate((
                                            adjective[0] == 'a' ||
                                            adjective[0] == 'e' ||
                                            adjective[0] == 'i' ||
                                            adjective[0] == 'o' ||
                                            adjective[0] == 'u' ?
                                            "SPEECH_An" : "SPEECH_A"
                                            )) + " ");
                                }
                                break;

                            case SpeechParamType.WineNoun:
                                _stringBuilder.Insert(pos, MathUtil.RandomTranslatedString("WINE_NOUN", 20));
                                break;

                            case SpeechParamType.WineWith:
                                _stringBuilder.Insert(pos, MathUtil.RandomTranslatedString("WINE_WITH", 10));
                                break;

                            case SpeechParamType.WineDescPl:
                                _stringBuilder.Insert(pos, MathUtil.RandomTranslatedString("WINE_DESC_PL", 5));
                                break;

                            case SpeechParamType.WineDescSing:
                                _stringBuilder.Insert(pos, MathUtil.RandomTranslatedString("WINE_DESC_SG", 5));
                                break;


                            case SpeechParamType.MemoryActorName:
                                // Every memory case first checks that param indexes an existing
                                // memory of the speaker; otherwise the placeholder is left empty.
                                if (param < speaker.Memories.Count)
                                {
                                    _stringBuilder.Insert(pos, GameImpl.Translate(speaker.Memories[param].Actor.FirstNameHash));
                                }
                                break;

                            case SpeechParamType.MemoryObjectFirstName:
                                if (param < speaker.Memories.Count)
                                {
                                    // A remembered character becomes its first name, or SPEECH_Me
                                    // when it is the speaker itself; any other object falls back
                                    // to its display name. The later memory cases insert nothing
                                    // for non-character objects.
                                    Character recipient = speaker.Memories[param].Object as Character;
                                    if (recipient != null)
                                    {
                                        _stringBuilder.Insert(pos, GameImpl.Translate(recipient == speaker ? SPEECH_Me : recipient.FirstNameHash));
                                    }
                                    else
                                    {
                                        _stringBuilder.Insert(pos, speaker.Memories[param].Object.GetDisplayNameString());
                                    }
                                }
                                break;

                            case SpeechParamType.MemoryObjectSurname:
                                if (param < speaker.Memories.Count)
                                {
                                    Character recipient = speaker.Memories[param].Object as Character;
                                    if (recipient != null)
                                    {
                                        _stringBuilder.Insert(pos, GameImpl.Translate(
                                            recipient == speaker ? SPEECH_Me : recipient.SurnameHash));
                                    }
                                }
                                break;

                            case SpeechParamType.MemoryObjectHimOrHerself:
                                if (param < speaker.Memories.Count)
                                {
                                    Character recipient = speaker.Memories[param].Object as Character;
                                    if (recipient != null)
                                    {
                                        _stringBuilder.Insert(pos, GameImpl.Translate(
                                            recipient.Appearance.Gender == GenderType.Male ? SPEECH_Himself : SPEECH_Herself));
                                    }
                                }
                                break;

                            case SpeechParamType.MemoryObjectHimOrHer:
                                if (param < speaker.Memories.Count)
                                {
                                    Character recipient = speaker.Memories[param].Object as Character;
                                    if (recipient != null)
                                    {
                                        _stringBuilder.Insert(pos, GameImpl.Translate(recipient.Appearance.Gender == GenderType.Male ? SPEECH_Him : SPEECH_Her));
                                    }
                                }
                                break;

                            case SpeechParamType.MemoryObjectHisOrHer:
                                if (param < speaker.Memories.Count)
                                {
                                    Character recipient = speaker.Memories[param].Object as Character;
                                    if (recipient != null)
                                    {
                                        _stringBuilder.Insert(pos, GameImpl.Translate(recipient.Appearance.Gender == GenderType.Male ? SPEECH_His : SPEECH_Her));
                                    }
                                }
                                break;

                            case SpeechParamType.MemoryObjectHeSheI:
                                if (param < speaker.Memories.Count)
                                {
                                    Character recipient = speaker.Memories[param].Object as Character;
                                    if (recipient != null)
                                    {
                                        // The speaker referring to itself gets SPEECH_I; otherwise
                                        // the pronoun follows the remembered character's gender.
                                        _stringBuilder.Insert(pos, GameImpl.Translate(recipient == speaker ? SPEECH_I :
                                            (recipient.Appearance.Gender == GenderType.Male ? SPEECH_He : SPEECH_She)));
                                    }
                                }
                                break;

                            case SpeechParamType.MemoryObjectFirstNamePossessive:
                                if (param < speaker.Memories.Count)
                                {
                                    Character recipient = speaker.Memories[param].Object as Character;
                                    if (recipient != null)
                                    {
                                        if (recipient == speaker)
                                        {
                                            _stringBuilder.Insert(pos, GameImpl.Translate(SPEECH_My));
                                        }
                                        else
                                        {
                                            // Both strings go in at pos with the name inserted
                                            // last, so the text reads the first name followed by
                                            // the possessive translation.
                                            _stringBuilder.Insert(pos, GameImpl.Translate(SPEECH_Possessive));
                                            _stringBuilder.Insert(pos, GameImpl.Translate(recipient.FirstNameHash));
                                        }
                                    }
                                }
                                break;

                            case SpeechParamType.MemoryObjectFirstNameActive:
                                if (param < speaker.Memories.Count)
                                {
                                    Character recipient = speaker.Memories[param].Object as Character;
                                    if (recipient != null)
                                    {
                                        // Self-reference uses SPEECH_I in place of a name here,
                                        // unlike MemoryObjectFirstName which uses SPEECH_Me.
                                        _stringBuilder.Insert(pos, GameImpl.Translate(recipient == speaker ? SPEECH_I : recipient.FirstNameHash));
                                    }
                                }
                                break;

                            case SpeechParamType.MemoryObjectPartner:
                                if (param < speaker.Memories.Count)
                                {
                                    Character recipient = speaker.Memories[param].Object as Character;
                                    if (recipient != null)
                                    {
                                        _stringBuilder.Insert(pos, GameImpl.Translate(
                                            recipient.Appearance.Gender == GenderType.Male ?
                                                SPEECH_Guy : SPEECH_Girl));
                                    }
                                }
                                break;

                            case SpeechParamType.MemoryObjectSibling:
                                if (param < speaker.Memories.Count)
                                {
                                    Character recipient = speaker.Memories[param].Object as Character;
                                    if (recipient != null)
                                    {
                                        _stringBuilder.Insert(pos, GameImpl.Translate(
                                            recipient.Appearance.Gender == GenderType.Male ?
                                                SPEECH_Bro : SPEECH_Sis));
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            // Emoticon pass: each position holding '8', ':', '{' or '}' is compared with every
            // entry of SpeechEmoticon.Emoticons in order and the first match wins. The last
            // character is never tested as a start, since every entry is at least two characters
            // long.
            for (int j = 0; j < _stringBuilder.Length - 1; j++)
            {
                char c = _stringBuilder[j];
                if (c != '8' && c != ':' && c != '{' && c != '}')
                {
                    continue;
                }

                for (int k = 0; k < SpeechEmoticon.Emoticons.Length; k++)
                {
                    string emoticon = SpeechEmoticon.Emoticons[k];
                    if (IsSubStringEqual(ref _stringBuilder, j, emoticon))
                    {
                        if (emoticons != null)
                        {
                            // The index k is cast to Mood, so the Emoticons order is what decides
                            // the mood. j is the position in the text with all earlier emoticons
                            // already removed.
                            emoticons.Add(SpeechEmoticon.Create((Mood)k, j));
                        }

                        // One following space is dropped as well, so "Hi :) there" becomes "Hi
                        // there" with the emoticon recorded at 3.
                        _stringBuilder.Remove(j, emoticon.Length);
                        if (j < _stringBuilder.Length && _stringBuilder[j] == ' ')
                        {
                            _stringBuilder.Remove(j, 1);
                        }

                        // Stepping back one lets the loop re-test whatever slid into position j,
                        // so adjacent emoticons such as ":):(" are both found.
                        j--;
                        break;
                    }
                }
            }

            speechText = _stringBuilder.ToString();
        }

        /// <summary>
        /// Reports whether other appears in stringBuilder starting at pos; false when fewer than
        /// other.Length characters remain, e.g. pos 4 in a 5-character text can never match ":^)".
        /// </summary>
        static bool IsSubStringEqual(ref System.Text.StringBuilder stringBuilder, int pos, string other)
        {
            int otherLength = other.Length;
            if (stringBuilder.Length - pos >= otherLength)
            {
                for (int i = 0; i < otherLength; i++)
                {
                    if (stringBuilder[i + pos] != other[i])
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The character whose speech is built and drawn; Type is fixed by whichever constructor
        /// was used.
        /// </summary>
        public Character Speaker { get; private set; }
        public EType Type { get; private set; }

        /// <summary>
        /// Static and shared by every bubble; LoadContent sets them and each Draw overwrites the
        /// effect's matrices for the bubble it draws.
        /// </summary>
        static Texture2D Speech;
        static BasicEffect BasicEffect;

        /// <summary>
        /// Anchor for World bubbles only; the other types place themselves from viewports or the
        /// controlled character.
        /// </summary>
        public Vector3 WorldPos;
        /// <summary>
        /// Update fades the bubble in only while the frame number it receives equals this, so the
        /// owner has to set it on each frame the bubble should stay visible.
        /// </summary>
        public int LastFrame;
        /// <summary>
        /// Update waits until session time passes this before fading in, and Draw measures the text
        /// reveal from it.
        /// </summary>
        public TimeSpan SpeechStartTime;

        /// <summary>
        /// Text size measured by SetSpeaking or UpdateSpeeches; Draw derives the box's half extents
        /// from it.
        /// </summary>
        Vector2 _size;

        /// <summary>
        /// Fade factor from 0 to 1, used by Draw as the bubble's scale; 0 means IsFinished.
        /// </summary>
        public float _transition = 0.0f;

        public string Text { get { return _text; } }

        /// <summary>
        /// Wrap width for text: 600 with large fonts unless this is a Cursor bubble, otherwise
        /// MaxHeight's 400, both scaled by OldCoordinateConverter, e.g. 900 for a large-font World
        /// bubble at a converter of 1.5.
        /// </summary>
        float MaxWidth
        {
            get
            {
                return
                    (GameImpl.Instance.LargeFonts && Type != EType.Cursor ? 600.0f : MaxHeight) *
                    GameImpl.Instance.OldCoordinateConverter;
            }
        }

        public Speech Speaking { get { return _speaking; } }
        Speech _speaking = null;
        /// <summary>
        /// Parallel lists with one entry per choice of a Cursor bubble: the Speech, its built text,
        /// its measured height and whether it is enabled. Only the one-argument constructor creates
        /// them, so UpdateSpeeches and the Cursor part of Draw depend on that constructor.
        /// </summary>
        List<Speech> _speeches;
        string _text = null;
        /// <summary>
        /// Text of the line being replied to, drawn in gray above the choices.
        /// </summary>
        string _lastSpeechToReplyToText = null;
        List<string> _texts;
        List<float> _textHeights;
        List<bool> _speechEnabled;

        /// <summary>
        /// Sets the single line a World or Pip bubble shows. Text and size are replaced only when
        /// speech or startTime differ or forceUpdate is set, so repeating the same call each frame
        /// skips re-measuring.
        /// </summary>
        public void SetSpeaking(Speech speech, TimeSpan startTime, string speechText, bool forceUpdate)
        {
            if (_speaking != speech || SpeechStartTime != startTime || forceUpdate)
            {
                _speaking = speech;
                _text = speechText;

                SpeechStartTime = startTime;

                _size = GameStringUtil.MeasureString(GameImpl.Instance.Miramonte, _text, MaxWidth);
            }
        }

        /// <summary>
        /// Rebuilds a Cursor bubble's choices and its measured size. The line being replied to, if
        /// any, is measured first, matching Draw placing it at the top; selected indexes speeches,
        /// and an index out of range leaves nothing selected.
        /// </summary>
        public void UpdateSpeeches(List<SpeechWithCachedPriority> speeches, int selected, string lastSpeechToReplyToText, Character replyToCharacter)
        {
            _speaking = null;
            _text = null;

            _size = new Vector2(0, 0);

            _lastSpeechToReplyToText = lastSpeechToReplyToText;

            if (_lastSpeechToReplyToText != null)
            {
                Vector2 lastSpeechToReplyToSize = GameStringUtil.MeasureString(GameImpl.Instance.Miramonte, _lastSpeechToReplyToText, MaxWidth);

                _size.X = Math.Max(_size.X, lastSpeechToReplyToSize.X);
                _size.Y += lastSpeechToReplyToSize.Y;
            }

            int i = 0;
            for (; i < speeches.Count; i++)
            {
                Speech speech = speeches[i].Speech;

                // The parallel lists grow to cover index i, keeping earlier entries so unchanged
                // slots can reuse their text.
                if (i >= _speeches.Count) _speeches.Add(null);
                if (i >= _texts.Count) _texts.Add(null);
                if (i >= _textHeights.Count) _textHeights.Add(0.0f);
                if (i >= _speechEnabled.Count) _speechEnabled.Add(false);

                // Text is rebuilt only when the Speech object in this slot changes; no emoticon
                // list is collected and param 0 is used.
                if (_speeches[i] != speech)
                {
                    string text;
                    BuildSpeechText(speech, Speaker, replyToCharacter, out text, null, 0);

                    _speeches[i] = speech;
                    _texts[i] = text;
                }

                // Width becomes the widest entry and height the sum of all entries.
                Vector2 speechSize = GameStringUtil.MeasureString(GameImpl.Instance.Miramonte, _texts[i], MaxWidth);
                _size.X = Math.Max(_size.X, speechSize.X);
                _size.Y += speechSize.Y;

                _textHeights[i] = speechSize.Y;
                _speechEnabled[i] = speeches[i].Enabled;

                if (selected == i)
                {
                    _speaking = speech;
                    _text = _texts[i];
                }
            }

            // Entries past the new count are dropped so every list ends with speeches.Count items.
            if (i <= _speeches.Count) _speeches.RemoveRange(i, _speeches.Count - i);
            if (i <= _texts.Count) _texts.RemoveRange(i, _texts.Count - i);
            if (i <= _textHeights.Count) _textHeights.RemoveRange(i, _textHeights.Count - i);
            if (i <= _speechEnabled.Count) _speechEnabled.RemoveRange(i, _speechEnabled.Count - i);

            // Height is capped at MaxHeight scaled by OldCoordinateConverter; Draw scrolls the
            // choices when their total is taller.
            _size.Y = Math.Min(_size.Y, MaxHeight * GameImpl.Instance.OldCoordinateConverter);
        }

        /// <summary>
        /// Cursor bubble; the only constructor that creates the choice lists.
        /// </summary>
        public SpeechBubble(Character speaker)
        {
            Speaker = speaker;
            Type = EType.Cursor;

            _speeches = new List<Speech>();
            _texts = new List<string>();
            _textHeights = new List<float>();
            _speechEnabled = new List<bool>();
        }

        /// <summary>
        /// World bubble, or Pip when pip is true; the choice lists stay null.
        /// </summary>
        public SpeechBubble(Character speaker, bool pip)
        {
            Speaker = speaker;
            Type = pip ? EType.Pip : EType.World;
        }

        /// <summary>
        /// True when fully faded out, which includes a new bubble before Update has faded it in.
        /// </summary>
        public bool IsFinished()
        {
            return _transition == 0.0f;
        }

        /// <summary>
        /// Moves _transition toward 1 while frame matches LastFrame and the start time has passed,
        /// and toward 0 otherwise, by FrameTime times 3 per call, clamped to 0..1; with a FrameTime
        /// of 0.02 a full fade takes about 17 calls.
        /// </summary>
        public void Update(int frame)
        {
            _transition = MathHelper.Clamp(_transition + (frame == LastFrame && SpeechStartTime < Session.Instance.Time ? 1.0f : -1.0f) * GameImpl.FrameTime * 3.0f, 0.0f, 1.0f);
        }

        public void Draw(GraphicsDevice graphicsDevice, Camera camera)
        {
            Session session = Session.Instance;
            SpriteBatch spriteBatch = GameImpl.Instance.SpriteBatch;
            SpriteFont font = GameImpl.Instance.Miramonte;

            // One border tile is 16 old screen units converted to the current scale; half a tile
            // is the smallest half-width and half-height the box can have.
            int tileDimensions = GameImpl.Instance.ConvertOldScreenInt(16);

            int halfWidth = Math.Max(tileDimensions / 2, (int)(_size.X * 0.5f));
            int halfHeight = Math.Max(tileDimensions / 2, (int)(_size.Y * 0.5f));

            switch (Type)
            {
                case EType.Pip:
                    {
                        // Screen-space projection with y pointing down plus a half-pixel shift;
                        // the Cursor branch sets up the same pair.
                        Matrix projection = Matrix.CreateOrthographicOffCenter(0, graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height, 0.0f, 0.0f, 1.0f);
                        Matrix halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);

                        Viewport pipViewport = Session.PipViewport;
                        // pipCentreX holds the vertical centre of the Pip viewport and is used as
                        // the Y anchor.
                        float pipCentreX = pipViewport.Y + pipViewport.Height * 0.5f;
                        // The bubble is shifted left by its half-width plus two tiles so its right
                        // side, where the tail is, sits at the origin; scaling by _transition then
                        // grows it from that point, and the last translation puts it 32 converted
                        // units right of the Pip viewport's left edge.
                        BasicEffect.World = Matrix.CreateTranslation(-(halfWidth + tileDimensions * 2), 0.0f, 0.0f) * Matrix.CreateScale(_transition) * Matrix.CreateTranslation(Session.PipViewport.X + 32.0f * GameImpl.Instance.OldCoordinateConverter, pipCentreX, 0.0f);
                        BasicEffect.View = Matrix.Identity;
                        BasicEffect.Projection = halfPixelOffset * projection;
                    }
                    break;

                case EType.Cursor:
                    {
                        Input input = Input.Instance;

                        Matrix projection = Matrix.CreateOrthographicOffCenter(0, graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height, 0.0f, 0.0f, 1.0f);
                        Matrix halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);

                        // The controlled character's eye position is projected to clip space,
                        // divided by W, then mapped from -1..1 to main viewport pixels with y
                        // flipped; clip (0,0) lands at the viewport centre.
                        Vector4 framePos = Vector4.Transform(new Vector4(session.ControlledCharacter.EyePosition, 1.0f), session.GameCamera.Camera.ViewProj);
                        framePos /= framePos.W;
                        Vector2 framePosScreen = new Vector2((framePos.X + 1.0f) * 0.5f * Session.MainViewport.Width, (1.0f - framePos.Y) * 0.5f * Session.MainViewport.Height);

                        // Same left shift and scale as Pip, anchored 32 pixels left of the
                        // projected eyes.
                        BasicEffect.World = Matrix.CreateTranslation(-(halfWidth + tileDimensions * 2), 0.0f, 0.0f) * Matrix.CreateScale(_transition) * Matrix.CreateTranslation(framePosScreen.X - 32.0f, framePosScreen.Y, 0.0f);
                        BasicEffect.View = Matrix.Identity;
                        BasicEffect.Projection = halfPixelOffset * projection;
                    }
                    break;

                case EType.World:
                    {
                        // World units per bubble pixel: 0.0075 with large fonts, 0.01 otherwise.
                        float pixel = GameImpl.Instance.LargeFonts ? 0.0075f : 0.01f;

                        // Shifted up by half its height plus two tiles so the downward tail ends
                        // near the origin, then scaled and placed at WorldPos with -camera.Forward
                        // and -camera.Up, which turns it to face the camera and maps sprite y,
                        // growing downward, to world down.
                        BasicEffect.World = Matrix.CreateTranslation(0, -(halfHeight + tileDimensions * 2), 0) * Matrix.CreateScale(_transition * pixel) * Matrix.CreateWorld(WorldPos, -camera.Forward, -camera.Up);
                        BasicEffect.View = camera.View;
                        BasicEffect.Projection = camera.Proj;
                    }
                    break;
            }

            BasicEffect.TextureEnabled = true;
            BasicEffect.VertexColorEnabled = true;

            // Passing BasicEffect makes SpriteBatch use the matrices set above instead of its own
            // screen projection.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullCounterClockwise, BasicEffect);

            // Nine-slice box: four corners at tile size, the edges stretched along one axis and
            // the centre stretched over the text area from -half to +half in both directions.
            spriteBatch.Draw(Speech, new Rectangle(-halfWidth - tileDimensions, -halfHeight - tileDimensions, tileDimensions, tileDimensions), new Rectangle(0, 0, 16, 16), Color.White);
            spriteBatch.Draw(Speech, new Rectangle(-halfWidth - tileDimensions, halfHeight, tileDimensions, tileDimensions), new Rectangle(0, 32, 16, 16), Color.White);
            spriteBatch.Draw(Speech, new Rectangle(halfWidth, -halfHeight - tileDimensions, tileDimensions, tileDimensions), new Rectangle(48, 0, 16, 16), Color.White);
            spriteBatch.Draw(Speech, new Rectangle(halfWidth, halfHeight, tileDimensions, tileDimensions), new Rectangle(48, 32, 16, 16), Color.White);
            spriteBatch.Draw(Speech, new Rectangle(-halfWidth - tileDimensions, -halfHeight, tileDimensions, halfHeight * 2), new Rectangle(0, 16, 16, 16), Color.White);
            spriteBatch.Draw(Speech, new Rectangle(halfWidth, -halfHeight, tileDimensions, halfHeight * 2), new Rectangle(48, 16, 16, 16), Color.White);
            spriteBatch.Draw(Speech, new Rectangle(-halfWidth, -halfHeight - tileDimensions, halfWidth * 2, tileDimensions), new Rectangle(16, 0, 32, 16), Color.White);
            spriteBatch.Draw(Speech, new Rectangle(-halfWidth, halfHeight, halfWidth * 2, tileDimensions), new Rectangle(32, 32, 16, 16), Color.White);
            spriteBatch.Draw(Speech, new Rectangle(-halfWidth, -halfHeight, halfWidth * 2, halfHeight * 2), new Rectangle(16, 16, 32, 16), Color.White);

            switch (Type)
            {
                case EType.Pip:
                case EType.Cursor:
                    // Pip and Cursor tails are rotated a quarter turn at the right edge, pointing
                    // toward the anchor; the World tail hangs below the box centre.
                    spriteBatch.Draw(Speech, new Rectangle(halfWidth, 0, tileDimensions, tileDimensions * 2), new Rectangle(16, 32, 16, 32), Color.White, -MathHelper.PiOver2, new Vector2(tileDimensions / 2, 0), SpriteEffects.None, 0.0f);
                    break;

                case EType.World:
                    spriteBatch.Draw(Speech, new Rectangle(-tileDimensions / 2, halfHeight, tileDimensions, tileDimensions * 2), new Rectangle(16, 32, 16, 32), Color.White);
                    break;
            }

            // Offsetting text by half of _size centres it in the box.
            const float size = 0.5f;

            float y = 0.0f;
            if (Type == EType.Cursor)
            {
                if (_lastSpeechToReplyToText != null)
                {
                    // y becomes the height of the gray reply text so the choices start below it.
                    y = GameStringUtil.DrawString(spriteBatch, font, _lastSpeechToReplyToText, MaxWidth, -_size * size, Color.Gray, GameStringUtil.Justify.Left, 1.0f).Y;
                }

                if (_speeches.Count > 1)
                {
                    // Up and down prompts show only when the selection is not already the first or
                    // last choice.
                    bool showUp = _speeches[0] != _speaking;
                    bool showDown = _speeches[_speeches.Count - 1] != _speaking;

                    Hud.DrawDPadUpDownPrompt(spriteBatch, new Point((int)((-halfWidth - tileDimensions) / GameImpl.Instance.OldCoordinateConverter) - 42, -32), showUp, showDown);
                }
            }
            else
            {
                // Reveal fraction: time since SpeechStartTime divided by the lips move time for
                // the text, clamped to 0..1; 1 s into a 2 s line shows half. While paused the
                // whole text shows.
                float fraction = MathHelper.Clamp((float)((Session.Instance.Time - SpeechStartTime).TotalSeconds / StoryManager.GetSpeechLipsMoveTime(_text)), 0.0f, 1.0f);
                if (session.PlaySpeed == PlaySpeed.Paused)
                {
                    fraction = 1.0f;
                }

                GameStringUtil.DrawString(spriteBatch, font, _text, MaxWidth, -_size * size, Color.Black, GameStringUtil.Justify.Left, fraction);
            }

            spriteBatch.End();

            if (Type == EType.Cursor)
            {
                // The option area's corners go through the effect's matrices to clip space, then
                // to pixels of the current scissor rectangle, so only the choices below the reply
                // text are drawn.
                Matrix viewProj = BasicEffect.World * BasicEffect.View * BasicEffect.Projection;

                Vector2 topLeft = Vector2.Transform(new Vector2(-halfWidth, -halfHeight + y), viewProj);
                Vector2 bottomRight = Vector2.Transform(new Vector2(halfWidth, halfHeight), viewProj);

                Rectangle oldScissorRect = graphicsDevice.ScissorRectangle;
                topLeft.X = (topLeft.X * 0.5f + 0.5f) * oldScissorRect.Width;
                topLeft.Y = (-topLeft.Y * 0.5f + 0.5f) * oldScissorRect.Height;
                bottomRight.X = (bottomRight.X * 0.5f + 0.5f) * oldScissorRect.Width;
                bottomRight.Y = (-bottomRight.Y * 0.5f + 0.5f) * oldScissorRect.Height;

                // One pixel of margin on each side, clamped to the old scissor size.
                topLeft.X = MathHelper.Clamp(topLeft.X - 1.0f, 0.0f, oldScissorRect.Width);
                topLeft.Y = MathHelper.Clamp(topLeft.Y - 1.0f, 0.0f, oldScissorRect.Height);
                bottomRight.X = MathHelper.Clamp(bottomRight.X + 1.0f, 0.0f, oldScissorRect.Width);
                bottomRight.Y = MathHelper.Clamp(bottomRight.Y + 1.0f, 0.0f, oldScissorRect.Height);

                Rectangle newScissorRect = new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)(bottomRight.X - topLeft.X), (int)(bottomRight.Y - topLeft.Y));
                graphicsDevice.ScissorRectangle = newScissorRect;

                // This batch uses the scissor-enabled rasterizer state so the list is clipped to
                // the rectangle set above.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearWrap, DepthStencilState.None, Widget.ScissorEnabled, BasicEffect);

                // Scrolling: selectedHeight is the height above the selected choice plus half its
                // own. Once that passes half the visible height the list shifts up by the excess,
                // never more than allHeight minus the visible height. E.g. visible 100 and five
                // choices of 40: choice 3 gives 140 and a shift of 90; choice 4 gives 180, shift
                // capped at 100.
                float totalHeight = _size.Y - y;
                float selectedHeight = 0.0f;
                int i = 0;
                for (; i < _textHeights.Count && _speeches[i] != _speaking; i++)
                {
                    selectedHeight += _textHeights[i];
                }
                if (i < _textHeights.Count)
                {
                    selectedHeight += _textHeights[i] * 0.5f;
                }

                float allHeight = 0.0f;
                for (int j = 0; j < _textHeights.Count; j++)
                {
                    allHeight += _textHeights[j];
                }

                float fY = y;
                if (selectedHeight > totalHeight * 0.5f)
                {
                    fY -= Math.Min(selectedHeight - totalHeight * 0.5f, allHeight - totalHeight);
                }
                for (int j = 0; j < _texts.Count; j++)
                {
                    Color colour;
                    // The selected choice is red and the others black; disabled ones use the
                    // darker or grayer variant.
                    if (_speeches[j] == _speaking)
                    {
                        colour = _speechEnabled[j] ? Color.Red : Color.DarkRed;
                    }
                    else
                    {
                        colour = _speechEnabled[j] ? Color.Black : Color.DarkGray;
                    }

                    fY += GameStringUtil.DrawString(spriteBatch, font, _texts[j], MaxWidth, -_size * size + new Vector2(0, fY), colour, GameStringUtil.Justify.Left, 1.0f).Y;
                }

                spriteBatch.End();

                // Restoring the scissor rectangle keeps this clipping from affecting later
                // drawing.
                graphicsDevice.ScissorRectangle = oldScissorRect;
            }
        }
    }
}
