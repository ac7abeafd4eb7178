/*
 * Lays out, measures and draws word-wrapped text for a SpriteFont, where bracketed tokens in the
 * text are replaced by input-binding icons with their key names or, when the game language is
 * Hungarian, by the article A or Az chosen from the following word. GetLineEnd cuts the text into
 * lines one piece at a time, measuring each piece with MeasureWord and recording each recognised
 * token as an InsertInText with its x offset and width on the line. MeasureString adds those line
 * results into a bounding size, while DrawString draws each line's plain runs between the recorded
 * inserts and lets each insert draw itself and advance the pen. Static StringBuilders and the
 * shared insert list are reused by every call, so one measure or draw call must finish before the
 * next begins. DrawInputFunction and GetInputFunctionSize walk the same cases so that drawn widths
 * agree with the widths used for layout.
 */
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Linq;
using System.Text;

namespace ZombieApocalypse
{
    public static class GameStringUtil
    {
        /// <summary>
        /// Scratch buffer for the piece being measured in GetLineEnd and for each plain run drawn
        /// in DrawString; it is cleared at the start of each use, so its content only means
        /// something within one call.
        /// </summary>
        static StringBuilder _tmp = new StringBuilder();
        /// <summary>
        /// Inserts found on the line most recently produced by GetLineEnd; DrawString reads them
        /// right after that call, so they describe only the current line.
        /// </summary>
        static List<InsertInText> _insertsInText = new List<InsertInText>();

        /// <summary>
        /// One recognised bracket token on a line: what to draw in its place, where it starts in
        /// the source text, how many source chars it covers, and the x offset and width reserved
        /// for it.
        /// </summary>
        struct InsertInText
        {
            public enum Type
            {
                /// <summary>
                /// Invalid is the default value of a new InsertInText and marks a piece that is not
                /// a recognised token, so GetLineEnd does not record it.
                /// </summary>
                Invalid,
                Button,
                Hungarian_A,
                Hungarian_Az,
                Hungarian_a,
                Hungarian_az
            };
            public Type _type;
            public InputFunction InputFunction;
            /// <summary>
            /// Set when a Hungarian token ends in -t, so the key name is followed by the accusative
            /// suffix.
            /// </summary>
            public bool HungarianAccusative;

            /// <summary>
            /// Index in the source text of the token's opening bracket.
            /// </summary>
            public int CharIndex;
            /// <summary>
            /// Source chars covered up to and including the closing bracket; chars after it in the
            /// same piece are drawn as plain text.
            /// </summary>
            public int CharCount;

            /// <summary>
            /// X distance from the line's aligned start, taken from the line width measured before
            /// this token.
            /// </summary>
            public float Offset;
            public float Width;

            /// <summary>
            /// Draws the token at x + Offset, then moves the caller's pen to the token's right edge
            /// and its source cursor past the token, so DrawString resumes the plain run right
            /// after the closing bracket. An Invalid type draws nothing but still advances both.
            /// </summary>
            public void Draw(SpriteBatch spriteBatch, SpriteFont font, float x, float y, float scale, Color color, ref float offset, ref int cursor)
            {
                Vector2 pos = new Vector2(x + Offset, y);
                switch ( _type )
                {
                    case Type.Button:
                        GameStringUtil.DrawInputFunction(spriteBatch, font, scale, InputFunction, pos, color, HungarianAccusative);
                        break;
                    case Type.Hungarian_A:
                        GameStringUtil.DrawStringSimple(spriteBatch, font, Hungarian_A, pos, color, scale);
                        break;
                    case Type.Hungarian_Az:
                        GameStringUtil.DrawStringSimple(spriteBatch, font, Hungarian_Az, pos, color, scale);
                        break;
                    case Type.Hungarian_a:
                        GameStringUtil.DrawStringSimple(spriteBatch, font, Hungarian_a, pos, color, scale);
                        break;
                    case Type.Hungarian_az:
                        GameStringUtil.DrawStringSimple(spriteBatch, font, Hungarian_az, pos, color, scale);
                        break;
                }
                offset = Offset + Width;
                cursor = cursor + CharCount;
            }
        };

        /// <summary>
        /// Token texts matched between the brackets in Hungarian; the (z) form is replaced by the
        /// article chosen from the following word.
        /// </summary>
        private static string HungarianArticleUpperCase = "A(z)";
        private static string HungarianArticleLowerCase = "a(z)";

        private static string Hungarian_A = "A";
        private static string Hungarian_Az = "Az";
        private static string Hungarian_a = "a";
        private static string Hungarian_az = "az";

        /// <summary>
        /// Accusative suffixes: "t" after a name ending in a vowel, "-t" otherwise; e.g. a name
        /// ending in "E" gets "t", one ending in "Q" gets "-t".
        /// </summary>
        private static string Hungarian_t = "t";
        private static string Hungarian_hyphen_t = "-t";

        /// <summary>
        /// Lower and upper case vowels, including Hungarian accented ones, used both for choosing A
        /// or Az and for choosing the suffix.
        /// </summary>
        private static string Vowels = "aeiouáéíóöőúüűAEIOUÁÉÍÓÖŐÚÜŰ";

        /// <summary>
        /// Scratch buffer for the token read ahead of the cursor when choosing an article; kept
        /// apart from _tmp, which holds the piece currently being measured at that moment.
        /// </summary>
        static StringBuilder _tmp2 = new StringBuilder(50);

        /// <summary>
        /// Compares str with the StringBuilder range [sb_start, sb_end) without creating a string;
        /// e.g. "Fire" against "[Fire]" with start 1 and end 5 matches.
        /// </summary>
        private static bool IsEqual(string str, StringBuilder sb, int sb_start, int sb_end)
        {
            // Unequal lengths fail early, which also keeps the loop inside the compared range.
            if (str.Length != (sb_end - sb_start))
                return false;

            for (int i = 0; i < str.Length; ++i)
            {
                if (str[i] != sb[i + sb_start])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Base icon edge in pixels before scaling, larger when the game uses large fonts.
        /// </summary>
        private static float ButtonIconSize
        {
            get
            {
                return GameImpl.Instance.LargeFonts ? 34 : 26;
            }
        }
        /// <summary>
        /// Both branches divide by 0.5, so the icon edge is twice ButtonIconSize times scale; e.g.
        /// 26 at scale 0.5 gives 26 * 0.5 / 0.5 = 26.
        /// </summary>
        private static float GetButtonIconSize(SpriteFont font, float scale)
        {
            float iconSize = ButtonIconSize * scale;
            iconSize /= font == GameImpl.Instance.MiramonteOutlinedDouble ? 0.5f : 0.5f;
            return iconSize;
        }
        /// <summary>
        /// Returns the first character of what DrawInputFunction shows first for an input function,
        /// so DoesNextWordStartWithAVowel can pick A or Az before a button token. Compound
        /// functions recurse into their first drawn part; on a pad, Equip and Speech begin with the
        /// translated D-pad label when it is not empty.
        /// </summary>
        private static char GetFirstCharOfInputFunction(InputFunction inputFunction)
        {
            switch (inputFunction)
            {
                case InputFunction.Equip:
                    if (!Input.Instance.IsMappedToMouseWheel(InputFunction.Equip))
                    {
                        if (Input.Instance.IsUsingPad)
                        {
                            string tmp = GameImpl.Translate(Input.BTN_DPad);
                            if (tmp.Length > 0)
                                return tmp[0];
                        }

                        return GetFirstCharOfInputFunction(InputFunction.EquipPrevious);
                    }
                    break;

                case InputFunction.Control:
                    if (!Input.Instance.IsMappedToMouseWheel(InputFunction.Control))
                        return GetFirstCharOfInputFunction(InputFunction.ControlPrevious);
                    break;

                case InputFunction.ControlFollowers:
                    if (!Input.Instance.IsMappedToMouseWheel(InputFunction.ControlFollowers))
                        return GetFirstCharOfInputFunction(InputFunction.ControlFollowersPrevious);
                    break;

                case InputFunction.Speech:
                    if (!Input.Instance.IsMappedToMouseWheel(InputFunction.Speech))
                    {
                        if (Input.Instance.IsUsingPad)
                        {
                            string tmp = GameImpl.Translate(Input.BTN_DPad);
                            if (tmp.Length > 0)
                                return tmp[0];
                        }
                        return GetFirstCharOfInputFunction(InputFunction.SpeechPrevious);
                    }
                    break;

                // For Move without a pad the left binding stands for the whole group.
                case InputFunction.Move:
                    if (!Input.Instance.IsUsingPad)
                        return GetFirstCharOfInputFunction(InputFunction.MoveLeft);
                    break;

                case InputFunction.RotateCamera:
                    if (!Input.Instance.IsUsingPad && !Input.Instance.IsMappedToMouseMovement(InputFunction.RotateCamera))
                        return GetFirstCharOfInputFunction(InputFunction.RotateCameraLeft);
                    break;

                case InputFunction.Target:
                    if (!Input.Instance.IsUsingPad && !Input.Instance.IsMappedToMouseMovement(InputFunction.Target))
                        return GetFirstCharOfInputFunction(InputFunction.TargetLeft);
                    break;
            }

            // Plain functions use the first char of their input name; a null name gives '\0',
            // which is not a vowel, so A is chosen.
            string buttonName = Input.Instance.GetInputName(inputFunction, false);
            if (buttonName != null)
                return buttonName[0];
            return '\0';
        }
        /// <summary>
        /// Returns the size an input function takes when drawn, used as the width of a button token
        /// in line layout. The cases must follow the same branches as DrawInputFunction, because
        /// DrawString places the text after a token at Offset + Width taken from here. Height stays
        /// the icon size on every path, including compound functions.
        /// </summary>
        private static Vector2 GetInputFunctionSize(SpriteFont font, float scale, InputFunction inputFunction, bool hungarianAccusative)
        {
            float iconSize = GetButtonIconSize(font, scale);
            float widthIconSize = 0;
            float heightIconSize = iconSize;

            switch (inputFunction)
            {
                // Compound bindings add up their parts and the translated separator texts instead
                // of using one icon.
                case InputFunction.Equip:
                    if (!Input.Instance.IsMappedToMouseWheel(InputFunction.Equip))
                    {
                        if (Input.Instance.IsUsingPad)
                            widthIconSize += font.MeasureString(GameImpl.Translate(Input.BTN_DPad)).X * scale;
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.EquipPrevious, hungarianAccusative).X;
                        widthIconSize += font.MeasureString(GameImpl.Translate(Input.BTN_or)).X * scale;
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.EquipNext, hungarianAccusative).X;
                        return new Vector2(widthIconSize, heightIconSize);
                    }
                    break;

                case InputFunction.Control:
                    if (!Input.Instance.IsMappedToMouseWheel(InputFunction.Control))
                    {
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.ControlPrevious, hungarianAccusative).X;
                        widthIconSize += font.MeasureString(GameImpl.Translate(Input.BTN_or)).X * scale;
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.ControlNext, hungarianAccusative).X;
                        return new Vector2(widthIconSize, heightIconSize);
                    }
                    break;

                case InputFunction.ControlFollowers:
                    if (!Input.Instance.IsMappedToMouseWheel(InputFunction.ControlFollowers))
                    {
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.ControlFollowersPrevious, hungarianAccusative).X;
                        widthIconSize += font.MeasureString(GameImpl.Translate(Input.BTN_or)).X * scale;
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.ControlFollowersNext, hungarianAccusative).X;
                        return new Vector2(widthIconSize, heightIconSize);
                    }
                    break;

                case InputFunction.Speech:
                    if (!Input.Instance.IsMappedToMouseWheel(InputFunction.Speech))
                    {
                        if (Input.Instance.IsUsingPad)
                            widthIconSize += font.MeasureString(GameImpl.Translate(Input.BTN_DPad)).X * scale;
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.SpeechPrevious, hungarianAccusative).X;
                        widthIconSize += font.MeasureString(GameImpl.Translate(Input.BTN_or)).X * scale;
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.SpeechNext, hungarianAccusative).X;
                        return new Vector2(widthIconSize, heightIconSize);
                    }
                    break;

                // Move and Target without a pad add four single bindings with no separator text
                // between them.
                case InputFunction.Move:
                    if (!Input.Instance.IsUsingPad)
                    {
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.MoveLeft, hungarianAccusative).X;
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.MoveRight, hungarianAccusative).X;
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.MoveForward, hungarianAccusative).X;
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.MoveBackward, hungarianAccusative).X;
                        return new Vector2(widthIconSize, heightIconSize);
                    }
                    break;

                case InputFunction.RotateCamera:
                    if (!Input.Instance.IsUsingPad && !Input.Instance.IsMappedToMouseMovement(InputFunction.RotateCamera))
                    {
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.RotateCameraLeft, hungarianAccusative).X;
                        widthIconSize += font.MeasureString(GameImpl.Translate(Input.BTN_or)).X * scale;
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.RotateCameraRight, hungarianAccusative).X;
                        return new Vector2(widthIconSize, heightIconSize);
                    }
                    break;

                case InputFunction.Target:
                    if (!Input.Instance.IsUsingPad && !Input.Instance.IsMappedToMouseMovement(InputFunction.Target))
                    {
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.TargetLeft, hungarianAccusative).X;
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.TargetRight, hungarianAccusative).X;
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.TargetHead, hungarianAccusative).X;
                        widthIconSize += GetInputFunctionSize(font, scale, InputFunction.TargetLegs, hungarianAccusative).X;
                        return new Vector2(widthIconSize, heightIconSize);
                    }
                    break;
            }

            // A single binding is one icon followed by its input name and, for the accusative, a
            // suffix; e.g. icon 26 plus a name measuring 18 plus "-t" measuring 10 gives width 54.
            widthIconSize = iconSize;

            string str = Input.Instance.GetInputName(inputFunction, false);
            if (str != null && str.Length>0)
            {
                widthIconSize += font.MeasureString(str).X * scale;
                if (hungarianAccusative)
                {
                    if (Vowels.Contains(str[str.Length - 1]))
                        widthIconSize += font.MeasureString(Hungarian_t).X * scale;
                    else
                        widthIconSize += font.MeasureString(Hungarian_hyphen_t).X * scale;
                }
            }
            return new Vector2(widthIconSize, heightIconSize);
        }
        /// <summary>
        /// Reads the char at cursor from whichever source is non-null; past the end it returns
        /// '\0', which callers treat as end of text.
        /// </summary>
        private static char GetChar(string strText, StringBuilder sbText, int cursor)
        {
            if (strText != null && cursor < strText.Length)
                return strText[cursor];
            if (sbText != null && cursor < sbText.Length)
                return sbText[cursor];
            return '\0';
        }
        /// <summary>
        /// Decides whether the word after cursor starts with a vowel, skipping spaces first. A
        /// leading bracket token is read up to the next whitespace and parsed: a button answers by
        /// the first char it will show, an article token answers true because each article form
        /// begins with A or a. Any other char, or end of text, answers false.
        /// </summary>
        private static bool DoesNextWordStartWithAVowel(string strText, StringBuilder sbText, int cursor)
        {
            var ch = GetChar(strText, sbText, cursor);
            while (ch == ' ')
            {
                ++cursor;
                ch = GetChar(strText, sbText, cursor);
            }
            if(ch!=0)
            {
                if (Vowels.Contains(ch))
                {
                    return true;
                }
                else if (ch == '[')
                {
                    // Collects the whole token, including any chars after its closing bracket, up
                    // to the next whitespace or end of text.
                    _tmp2.Length = 0;
                    while (true)
                    {
                        ch = GetChar(strText, sbText, cursor);
                        if (ch == '\0' || ch == ' ' || ch == '\n' || ch == '\r' || ch == '\t')
                            break;
                        _tmp2.Append(ch);
                        ++cursor;
                    }
                    // A fresh insert, so the look-ahead does not disturb the one the caller is
                    // filling.
                    var insertInText = new InsertInText();
                    // Only the type is used here; the index fields set on this temporary insert
                    // are discarded.
                    ParseInsertedText(_tmp2, strText, sbText, cursor, ref insertInText);
                    switch (insertInText._type)
                    {
                        case InsertInText.Type.Button:
                            {
                                // A button token after an article takes Az when the first char it
                                // will show is a vowel.
                                char c = GetFirstCharOfInputFunction(insertInText.InputFunction);
                                return Vowels.Contains(c);
                            }
                        case InsertInText.Type.Hungarian_A:
                        case InsertInText.Type.Hungarian_Az:
                        case InsertInText.Type.Hungarian_a:
                        case InsertInText.Type.Hungarian_az:
                            {
                                return true;
                            }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Recognises a bracket token held in tmp, whose first char is the opening bracket, and
        /// fills insertInText; cursor is the source index just past the piece. Returns false for
        /// unrecognised tokens, leaving the type Invalid so the piece is drawn as plain text.
        /// </summary>
        private static bool ParseInsertedText(StringBuilder tmp, string strText, StringBuilder sbText, int cursor, ref InsertInText insertInText)
        {
            int end = tmp.Length - 1;
            // Walks back from the last char to the closing bracket; e.g. for "[Fire]," end stops
            // at index 5.
            for (; tmp[end] != ']' && end > 0; --end) ;
            // Because the piece was appended one char per source char, cursor minus the piece
            // length is the source index of the opening bracket; e.g. cursor 12 with a 7-char
            // piece gives 5.
            insertInText.CharIndex = cursor - tmp.Length;
            // Counts through the closing bracket, so for "[Fire]," CharCount is 6 and the comma
            // stays plain text.
            insertInText.CharCount = end + 1;

            // A Hungarian token such as "[Fire-t]" drops the -t from the name comparison and asks
            // for the accusative suffix instead.
            if (GameImpl.Instance.Language == Language.Hungarian && end >= 2 && tmp[end - 2] == '-' && tmp[end - 1] == 't')
            {
                end -= 2;
                insertInText.HungarianAccusative = true;
            }

            // Input functions
            for (int i = 1; i < Input.InputFunctionNames.Length; ++i)
            {
                // Names are tried from index 1 and map to enum value i - 1, so the name at index 1
                // corresponds to InputFunction value 0.
                if (IsEqual(Input.InputFunctionNames[i], tmp, 1, end))
                {
                    // This is a control button
                    insertInText._type = InsertInText.Type.Button;
                    insertInText.InputFunction = (InputFunction)(i - 1);
                    return true;
                }
            }

            // Hungarian Article
            if (GameImpl.Instance.Language == Language.Hungarian)
            {
                // Article tokens are compared over everything between the first and last char, so
                // "[A(z)]" matches only when the closing bracket is the last char of the piece.
                if (IsEqual(HungarianArticleUpperCase, tmp, 1, tmp.Length - 1))
                {
                    // Search for an 'A' or Az'
                    if (DoesNextWordStartWithAVowel(strText, sbText, cursor))
                        insertInText._type = InsertInText.Type.Hungarian_Az;
                    else
                        insertInText._type = InsertInText.Type.Hungarian_A;
                    return true;
                }
                else if (IsEqual(HungarianArticleLowerCase, tmp, 1, tmp.Length - 1))
                {
                    // Search for an 'A' or Az'
                    if (DoesNextWordStartWithAVowel(strText, sbText, cursor))
                        insertInText._type = InsertInText.Type.Hungarian_az;
                    else
                        insertInText._type = InsertInText.Type.Hungarian_a;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the size of one piece: a recognised token is measured as what replaces it,
        /// anything else as its own text at the given scale; tokens also fill insertInText for
        /// GetLineEnd.
        /// </summary>
        private static Vector2 MeasureWord(SpriteFont font, StringBuilder tmp, string strText, StringBuilder sbText, int cursor, float scale, ref InsertInText insertInText)
        {
            // Is this insert some kind of special element eg. control button icon
            if (tmp.Length >= 2 && tmp[0] == '[')
            {
                if (ParseInsertedText(tmp, strText, sbText, cursor, ref insertInText))
                {
                    switch (insertInText._type)
                    {
                        case InsertInText.Type.Button:
                            return GetInputFunctionSize(font, scale, insertInText.InputFunction, insertInText.HungarianAccusative);
                        case InsertInText.Type.Hungarian_A:
                            return font.MeasureString(Hungarian_A) * scale;
                        case InsertInText.Type.Hungarian_Az:
                            return font.MeasureString(Hungarian_Az) * scale;
                        case InsertInText.Type.Hungarian_a:
                            return font.MeasureString(Hungarian_a) * scale;
                        case InsertInText.Type.Hungarian_az:
                            return font.MeasureString(Hungarian_az) * scale;
                    }
                }
            }
            // Unrecognised tokens fall through here and are measured as literal text, brackets
            // included.
            return font.MeasureString( tmp) * scale;
        }
        /// <summary>
        /// Clamps each char code into 32..1299, so tabs, newlines and other control chars become
        /// spaces and codes above 1299 become char 1299 before reaching the font.
        /// </summary>
        private static char StripUnhandledChars(char c)
        {
            return (char)Math.Min(Math.Max((ushort)c, (ushort)32), (ushort)1299);
        }
        /// <summary>
        /// Finds where the line beginning at start ends for the given width and returns the index
        /// the next line should start at. The text is cut into pieces: each run of non-separator
        /// chars, and each separator char on its own. A piece that would overflow maxWidth ends the
        /// line before it unless the line has no word yet, so a single over-wide piece still gets a
        /// line. Width, height and word count accumulate into the ref arguments, and recognised
        /// tokens are listed in insertsInText with offsets from the line start.
        /// </summary>
        private static int GetLineEnd(SpriteFont font, string text, float maxWidth, float scale, ref int start, ref float line_width, ref float line_height, ref int words_in_line, List<InsertInText> insertsInText)
        {
            // Clearing the insert list here means it holds only the current line's tokens.
            _tmp.Length = 0;
            insertsInText.Clear();

            // word_start is where the piece being gathered begins, and where the next line starts
            // if that piece overflows.
            int word_start = start;
            bool word_has_insert = false;
            int cursor = start;

            while (true)
            {
                // Reading past the end yields '\0', which counts as a separator and is also the
                // end signal below.
                var ch = (cursor < text.Length) ? text[cursor] : '\0';
                // A slash also separates, so text like "and/or" can wrap after the slash.
                bool is_separator = ch == '\0' || ch == ' ' || ch == '\n' || ch == '\r' || ch == '\t' || ch == '/';
                // word_has_insert holds whether the previous char was a separator, so the
                // separator appended on the last pass is measured as its own piece before the next
                // word starts; e.g. "ab cd" is measured as "ab", " " and "cd".
                if (is_separator || word_has_insert)
                {
                    InsertInText insertInText = new InsertInText();
                    // Passing the string and a null StringBuilder lets an article token look ahead
                    // in this same text.
                    var measure = MeasureWord(font, _tmp, text, null, cursor, scale, ref insertInText);
                    _tmp.Length = 0;
                    if (line_width + measure.X > maxWidth && words_in_line > 0)
                    {
                        // The overflowing piece's width is not added; it begins the next line
                        // instead.
                        return word_start;
                    }

                    if (insertInText._type != InsertInText.Type.Invalid)
                    {
                        // Offset is the line width before this piece, which is where its token
                        // will be drawn relative to the line start.
                        insertInText.Offset = line_width;
                        insertInText.Width = measure.X;
                        insertsInText.Add(insertInText);
                    }

                    // A separator piece met while no word has been counted is left out of the
                    // width, and start moves past it so DrawString does not draw it.
                    if (words_in_line > 0 || !word_has_insert)
                    {
                        line_width += measure.X;
                        line_height = Math.Max(line_height, measure.Y); // line height
                    }
                    else
                    {
                        start = cursor;
                    }

                    // word_start now points at the separator that ended the piece; for a newline
                    // the return skips one past it, and at end of text it equals text.Length.
                    word_start = cursor;

                    // Pieces measured because a separator was reached raise the word count; pieces
                    // that are themselves separators do not.
                    if (!word_has_insert)
                        ++words_in_line;

                    // Bail when we hit a terminator
                    if (ch == '\0')
                        return word_start;
                    else if (ch == '\n')
                        return word_start + 1;
                }

                word_has_insert = is_separator;

                // The char is clamped as it is appended, keeping one char per source char so piece
                // lengths still map back to source indices.
                _tmp.Append(StripUnhandledChars(ch));
                ++cursor;
            }
        }
        /// <summary>
        /// Same line breaking as the string overload, reading from a StringBuilder and passing it
        /// as the look-ahead source for article tokens.
        /// </summary>
        private static int GetLineEnd(SpriteFont font, StringBuilder text, float maxWidth, float scale, ref int start, ref float line_width, ref float line_height, ref int words_in_line, List<InsertInText> insertsInText)
        {
            _tmp.Length = 0;
            insertsInText.Clear();

            int word_start = start;
            bool word_has_insert = false;
            int cursor = start;

            while (true)
            {
                var ch = (cursor < text.Length) ? text[cursor] : '\0';
                bool is_separator = ch == '\0' || ch == ' ' || ch == '\n' || ch == '\r' || ch == '\t' || ch == '/';
                if (is_separator || word_has_insert)
                {
                    InsertInText insertInText = new InsertInText();
                    var measure = MeasureWord(font, _tmp, null, text, cursor, scale, ref insertInText);
                    _tmp.Length = 0;
                    if (line_width + measure.X > maxWidth && words_in_line > 0)
                    {
                        return word_start;
                    }

                    if (insertInText._type != InsertInText.Type.Invalid)
                    {
                        insertInText.Offset = line_width;
                        insertInText.Width = measure.X;
                        insertsInText.Add(insertInText);
                    }

                    if (words_in_line > 0 || !word_has_insert)
                    {
                        line_width += measure.X;
                        line_height = Math.Max(line_height, measure.Y); // line height
                    }
                    else
                    {
                        start = cursor;
                    }

                    word_start = cursor;

                    if (!word_has_insert)
                        ++words_in_line;

                    // Bail when we hit a terminator
                    if (ch == '\0')
                        return word_start;
                    else if (ch == '\n')
                        return word_start + 1;
                }

                word_has_insert = is_separator;

                _tmp.Append(StripUnhandledChars(ch));
                ++cursor;
            }
        }
        /// <summary>
        /// Uses the default scale of the font passed: the outlined double font has its own default,
        /// any other font uses the Miramonte default.
        /// </summary>
        public static Vector2 MeasureString(this SpriteFont font, string text, float maxWidth)
        {
            return font.MeasureString(text, maxWidth, font == GameImpl.Instance.MiramonteOutlinedDouble ? GameImpl.MiramonteOutlinedDoubleDefaultScale : GameImpl.MiramonteDefaultScale);
        }

        public static Vector2 MeasureString(this SpriteFont font, string text, float maxWidth, float scale)
        {
            Vector2 bounds = Vector2.Zero;

            float line_width = 0;
            float line_height = 0;
            int words_in_line = 0;

            int start = 0;

            while (true)
            {
                var result = GetLineEnd(font, text, maxWidth, scale, ref start, ref line_width, ref line_height, ref words_in_line, _insertsInText);
                bounds.X = Math.Max(bounds.X, line_width);
                bounds.Y += line_height;
                line_width = 0;
                line_height = 0;
                words_in_line = 0;

                // All done
                if (result >= text.Length)
                    return bounds;
                start = result;
            }
        }

        /// <summary>
        /// StringBuilder counterpart of the default-scale overload.
        /// </summary>
        public static Vector2 MeasureString(this SpriteFont font, StringBuilder text, float maxWidth)
        {
            return font.MeasureString(text, maxWidth, font == GameImpl.Instance.MiramonteOutlinedDouble ? GameImpl.MiramonteOutlinedDoubleDefaultScale : GameImpl.MiramonteDefaultScale);
        }

        /// <summary>
        /// StringBuilder counterpart of the scaled measure, with the same loop and end test.
        /// </summary>
        public static Vector2 MeasureString(this SpriteFont font, StringBuilder text, float maxWidth, float scale)
        {
            Vector2 bounds = Vector2.Zero;

            float line_width = 0;
            float line_height = 0;
            int words_in_line = 0;

            int start = 0;

            while (true)
            {
                var result = GetLineEnd(font, text, maxWidth, scale, ref start, ref line_width, ref line_height, ref words_in_line, _insertsInText);
                bounds.X = Math.Max(bounds.X, line_width);
                bounds.Y += line_height;
                line_width = 0;
                line_height = 0;
                words_in_line = 0;

                // All done
                if (result >= text.Length)
                    return bounds;
                start = result;
            }
        }

        /// <summary>
        /// Draws one input icon in a square of the given size, truncated to whole pixels, telling
        /// the icon drawer whether the outlined double font is in use.
        /// </summary>
        public static void DrawButtonIcon(SpriteBatch spriteBatch, SpriteFont font, InputFunction inputFunction, float x, float y, Color color, float size)
        {
            WidgetButtonIcon.DrawIcon(inputFunction, spriteBatch, new Rectangle((int)x, (int)y, (int)size, (int)size), color, font == GameImpl.Instance.MiramonteOutlinedDouble);
        }
        /// <summary>
        /// Draws text without wrapping and returns its scaled size so callers can advance the pen
        /// by its X.
        /// </summary>
        public static Vector2 DrawStringSimple(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 pos, Color color, float scale)
        {
            spriteBatch.DrawString(font, text, pos, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            return font.MeasureString(text) * scale;
        }
        /// <summary>
        /// Draws the icon and labels for an input function at pos and returns the width used, the
        /// final pen X minus the start. Compound functions recurse into their parts with translated
        /// separator text between them; the branches must match GetInputFunctionSize, or text
        /// following the token will overlap it or leave a gap.
        /// </summary>
        public static float DrawInputFunction(SpriteBatch spriteBatch, SpriteFont font, float scale, InputFunction inputFunction, Vector2 pos, Color color, bool hungarianAccusative)
        {
            Vector2 startPos = pos;

            float iconSize = GetButtonIconSize(font, scale);

            switch (inputFunction)
            {
                case InputFunction.Equip:
                    if (!Input.Instance.IsMappedToMouseWheel(InputFunction.Equip))
                    {
                        if (Input.Instance.IsUsingPad)
                            pos.X += DrawStringSimple(spriteBatch, font, GameImpl.Translate(Input.BTN_DPad), pos, color, scale).X;
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.EquipPrevious, pos, color, hungarianAccusative);
                        pos.X += DrawStringSimple(spriteBatch, font, GameImpl.Translate(Input.BTN_or), pos, color, scale).X;
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.EquipNext, pos, color, hungarianAccusative);
                        return pos.X - startPos.X;
                    }
                    break;

                case InputFunction.Control:
                    if (!Input.Instance.IsMappedToMouseWheel(InputFunction.Control))
                    {
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.ControlPrevious, pos, color, hungarianAccusative);
                        pos.X += DrawStringSimple(spriteBatch, font, GameImpl.Translate(Input.BTN_or), pos, color, scale).X;
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.ControlNext, pos, color, hungarianAccusative);
                        return pos.X - startPos.X;
                    }
                    break;

                case InputFunction.ControlFollowers:
                    if (!Input.Instance.IsMappedToMouseWheel(InputFunction.ControlFollowers))
                    {
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.ControlFollowersPrevious, pos, color, hungarianAccusative);
                        pos.X += DrawStringSimple(spriteBatch, font, GameImpl.Translate(Input.BTN_or), pos, color, scale).X;
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.ControlFollowersNext, pos, color, hungarianAccusative);
                        return pos.X - startPos.X;
                    }
                    break;

                case InputFunction.Speech:
                    if (!Input.Instance.IsMappedToMouseWheel(InputFunction.Speech))
                    {
                        if (Input.Instance.IsUsingPad)
                            pos.X += DrawStringSimple(spriteBatch, font, GameImpl.Translate(Input.BTN_DPad), pos, color, scale).X;
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.SpeechPrevious, pos, color, hungarianAccusative);
                        pos.X += DrawStringSimple(spriteBatch, font, GameImpl.Translate(Input.BTN_or), pos, color, scale).X;
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.SpeechNext, pos, color, hungarianAccusative);
                        return pos.X - startPos.X;
                    }
                    break;

                case InputFunction.Move:
                    if (!Input.Instance.IsUsingPad)
                    {
                        // Without a pad, Move is drawn as forward, left, backward, right; the
                        // summed width equals the one from GetInputFunctionSize, which adds the
                        // same four parts in another order.
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.MoveForward, pos, color, hungarianAccusative);
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.MoveLeft, pos, color, hungarianAccusative);
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.MoveBackward, pos, color, hungarianAccusative);
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.MoveRight, pos, color, hungarianAccusative);
                        return pos.X - startPos.X;
                    }
                    break;

                case InputFunction.RotateCamera:
                    if (!Input.Instance.IsUsingPad && !Input.Instance.IsMappedToMouseMovement(InputFunction.RotateCamera))
                    {
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.RotateCameraLeft, pos, color, hungarianAccusative);
                        pos.X += DrawStringSimple(spriteBatch, font, GameImpl.Translate(Input.BTN_or), pos, color, scale).X;
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.RotateCameraRight, pos, color, hungarianAccusative);
                        return pos.X - startPos.X;
                    }
                    break;

                case InputFunction.Target:
                    if (!Input.Instance.IsUsingPad && !Input.Instance.IsMappedToMouseMovement(InputFunction.Target))
                    {
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.TargetLeft, pos, color, hungarianAccusative);
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.TargetRight, pos, color, hungarianAccusative);
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.TargetHead, pos, color, hungarianAccusative);
                        pos.X += DrawInputFunction(spriteBatch, font, scale, InputFunction.TargetLegs, pos, color, hungarianAccusative);
                        return pos.X - startPos.X;
                    }
                    break;
            }

            // A single binding: icon first, then the pen moves by the icon size before the name is
            // drawn.
            DrawButtonIcon(spriteBatch, font, inputFunction, pos.X, pos.Y, color, iconSize);

            pos.X += iconSize;

            string buttonName = Input.Instance.GetInputName(inputFunction, false);
            if (buttonName != null && buttonName.Length>0)
            {
                pos.X += DrawStringSimple(spriteBatch, font, buttonName, pos, color, scale).X;
                if (hungarianAccusative)
                {
                    // The accusative suffix follows the name: "t" after a final vowel, "-t" after
                    // anything else.
                    if (Vowels.Contains(buttonName[buttonName.Length - 1]))
                        pos.X += DrawStringSimple(spriteBatch, font, Hungarian_t, pos, color, scale).X;
                    else
                        pos.X += DrawStringSimple(spriteBatch, font, Hungarian_hyphen_t, pos, color, scale).X;
                }
            }
            return pos.X - startPos.X;
        }
        /// <summary>
        /// Horizontal alignment of each wrapped line relative to position.X.
        /// </summary>
        public enum Justify
        {
            Left, Centre, Right
        }
        /// <summary>
        /// Draws wrapped text at the font's default scale; transition is the fraction of the text
        /// length used to cap how far drawing goes, 1 drawing it all.
        /// </summary>
        public static Vector2 DrawString(this SpriteBatch spriteBatch, SpriteFont font, string text, float maxWidth, Vector2 position, Color color, Justify justify, float transition = 1f)
        {
            return spriteBatch.DrawString(font, text, maxWidth, position, color, justify, transition, font == GameImpl.Instance.MiramonteOutlinedDouble ? GameImpl.MiramonteOutlinedDoubleDefaultScale : GameImpl.MiramonteDefaultScale);
        }

        /// <summary>
        /// No line limit: int.MaxValue lines.
        /// </summary>
        public static Vector2 DrawString(this SpriteBatch spriteBatch, SpriteFont font, string text, float maxWidth, Vector2 position, Color color, Justify justify, float transition, float scale)
        {
            return spriteBatch.DrawString(font, text, maxWidth, position, color, justify, transition, scale, int.MaxValue);
        }

        /// <summary>
        /// Draws up to maxLines wrapped lines and returns the bounds of the lines drawn. Each line
        /// is laid out by GetLineEnd, shifted for justify, then drawn as alternating plain runs and
        /// inserts using the offsets GetLineEnd recorded in _insertsInText.
        /// </summary>
        public static Vector2 DrawString(this SpriteBatch spriteBatch, SpriteFont font, string text, float maxWidth, Vector2 position, Color color, Justify justify, float transition, float scale, int maxLines)
        {
            Vector2 bounds = Vector2.Zero;
            int line_count = 0;

            float line_width = 0;
            float line_height = 0;
            int words_in_line = 0;

            // e.g. transition 0.5 on 40 chars gives 20; on each line the run after the last insert
            // stops at that index, while runs before an insert and the inserts themselves are
            // drawn in full.
            int transitionEnd = (int)(transition * text.Length);
            int start = 0;

            while (true)
            {
                // start is passed by ref because GetLineEnd can move it past a leading separator,
                // and drawing below begins from that moved start.
                var end = GetLineEnd(font, text, maxWidth, scale, ref start, ref line_width, ref line_height, ref words_in_line, _insertsInText);
                float alignment = 0.0f;
                // Centre and Right shift by the measured line width; e.g. position.X 400 with a
                // 120-wide line starts at 340 centred or 280 right aligned.
                switch (justify)
                {
                    case Justify.Left:
                        alignment = position.X;
                        break;
                    case Justify.Centre:
                        alignment = position.X - line_width * 0.5f;
                        break;
                    case Justify.Right:
                        alignment = position.X - line_width;
                        break;
                }
                // Each line is drawn below the summed heights of the lines above it.
                float yy = position.Y + bounds.Y;

                int tmp_cursor = start;
                float xx_offset = 0;
                // The loop runs Count + 1 times so the run after the last insert is drawn too.
                for( int i=0; i<=_insertsInText.Count; ++i)
                {
                    // A run ends at the next insert's opening bracket, or at the line end capped
                    // by transitionEnd.
                    int tmp_end = (i < _insertsInText.Count) ? _insertsInText[i].CharIndex : Math.Min(end, transitionEnd);
                    _tmp.Length = 0;
                    // Chars are clamped as in layout, so a newline at the end of the line is drawn
                    // as a space.
                    for (int j = tmp_cursor; j < tmp_end; ++j)
                        _tmp.Append(StripUnhandledChars(text[j]));
                    // Plain runs start at the pen offset left by the previous insert, or at 0 at
                    // the line start.
                    if (_tmp.Length > 0)
                        spriteBatch.DrawString(font, _tmp, new Vector2(alignment + xx_offset, position.Y + bounds.Y), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                    tmp_cursor = tmp_end;
                    // The insert draws itself and moves xx_offset to its right edge and tmp_cursor
                    // past its closing bracket.
                    if (i < _insertsInText.Count)
                        _insertsInText[i].Draw(spriteBatch, font, alignment, yy, scale, color, ref xx_offset, ref tmp_cursor);
                }
                
                // Bounds accumulate as in MeasureString, so with no line limit both return the
                // same size for the same text, width and scale.
                bounds.X = Math.Max(bounds.X, line_width);
                bounds.Y += line_height;
                line_width = 0;
                line_height = 0;
                words_in_line = 0;
                ++line_count;
                // maxLines is checked before the end test, so lines beyond the limit are neither
                // drawn nor added to the bounds.
                if (line_count >= maxLines)
                    return bounds;

                // All done
                if (end >= text.Length)
                    return bounds;
                start = end;
            }
        }
        /// <summary>
        /// StringBuilder version at the default scale; it has no line limit.
        /// </summary>
        public static Vector2 DrawString(this SpriteBatch spriteBatch, SpriteFont font, StringBuilder text, float maxWidth, Vector2 position, Color color, Justify justify, float transition = 1f)
        {
            return spriteBatch.DrawString(font, text, maxWidth, position, color, justify, transition, font == GameImpl.Instance.MiramonteOutlinedDouble ? GameImpl.MiramonteOutlinedDoubleDefaultScale : GameImpl.MiramonteDefaultScale);
        }

        /// <summary>
        /// Same drawing loop as the string overload, reading chars from the StringBuilder, without
        /// a maxLines limit.
        /// </summary>
        public static Vector2 DrawString(this SpriteBatch spriteBatch, SpriteFont font, StringBuilder text, float maxWidth, Vector2 position, Color color, Justify justify, float transition, float scale)
        {
            Vector2 bounds = Vector2.Zero;

            float line_width = 0;
            float line_height = 0;
            int words_in_line = 0;

            int transitionEnd = (int)(transition * text.Length);
            int start = 0;

            while (true)
            {
                var end = GetLineEnd(font, text, maxWidth, scale, ref start, ref line_width, ref line_height, ref words_in_line, _insertsInText);
                float alignment = 0.0f;
                switch (justify)
                {
                    case Justify.Left:
                        alignment = position.X;
                        break;
                    case Justify.Centre:
                        alignment = position.X - line_width * 0.5f;
                        break;
                    case Justify.Right:
                        alignment = position.X - line_width;
                        break;
                }
                float yy = position.Y + bounds.Y;

                int tmp_cursor = start;
                float xx_offset = 0;
                for (int i = 0; i <= _insertsInText.Count; ++i)
                {
                    int tmp_end = (i < _insertsInText.Count) ? _insertsInText[i].CharIndex : Math.Min(end, transitionEnd);
                    _tmp.Length = 0;
                    for (int j = tmp_cursor; j < tmp_end; ++j)
                        _tmp.Append(StripUnhandledChars(text[j]));
                    if (_tmp.Length > 0)
                        spriteBatch.DrawString(font, _tmp, new Vector2(alignment + xx_offset, yy), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                    tmp_cursor = tmp_end;
                    if (i < _insertsInText.Count)
                        _insertsInText[i].Draw(spriteBatch, font, alignment, yy, scale, color, ref xx_offset, ref tmp_cursor);
                }

                bounds.X = Math.Max(bounds.X, line_width);
                bounds.Y += line_height;
                line_width = 0;
                line_height = 0;
                words_in_line = 0;

                // All done
                if (end >= text.Length)
                    return bounds;
                start = end;
            }
        }


        /// <summary>
        /// Draws a single unwrapped line, squeezing it horizontally only when it is wider than
        /// maxWidth; e.g. scaled width 200 with maxWidth 150 draws at 0.75 of scale on X and full
        /// scale on Y.
        /// </summary>
        public static void DrawStringSquishable(this SpriteBatch spriteBatch, SpriteFont font, string text, float maxWidth, Vector2 position, Color color, float scale)
        {
            float text_width = font.MeasureString(text).X * scale;
            // An empty text measures 0 wide, so for a positive maxWidth the ratio is infinite and
            // Math.Min keeps the factor at 1.
            spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, new Vector2(Math.Min(1, (maxWidth / text_width)), 1) * scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// StringBuilder counterpart with the same squeeze rule.
        /// </summary>
        public static void DrawStringSquishable(this SpriteBatch spriteBatch, SpriteFont font, StringBuilder text, float maxWidth, Vector2 position, Color color, float scale)
        {
            float text_width = font.MeasureString(text).X * scale;
            spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, new Vector2(Math.Min(1, (maxWidth / text_width)), 1) * scale, SpriteEffects.None, 0f);
        }

    }
}
