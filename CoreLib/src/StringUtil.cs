/*
 * Provides StringBuilder helpers that compare text and append text or numbers one character at a
 * time, without building intermediate strings. It also provides reflection helpers that list an
 * enum's member names or their Jenkins one-at-a-time hashes. The numeric appenders fix the
 * position where the number starts and insert each digit there, lowest digit first, so each new
 * digit pushes the earlier ones right. Digits, the decimal point and the thousands comma all come
 * from the _digits table by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CoreLib
{
    public static class StringUtil
    {
        /// <summary>
        /// Checks the first rhs.Length characters of stringBuilder against rhs. stringBuilder must
        /// have at least that many characters, or its indexer throws.
        /// </summary>
        public static bool AreContentsIdentical(this StringBuilder stringBuilder, string rhs)
        {
            for (int i = 0; i < rhs.Length; ++i)
            {
                if (stringBuilder[i] != rhs[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static bool AreContentsIdentical(this StringBuilder stringBuilder, StringBuilder rhs)
        {
            for (int i = 0; i < rhs.Length; ++i)
            {
                if (stringBuilder[i] != rhs[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static StringBuilder AppendWithoutGarbage(this StringBuilder stringBuilder, StringBuilder rhs)
        {
            for (int i = 0; i < rhs.Length; ++i)
            {
                stringBuilder.Append(rhs[i]);
            }
            return stringBuilder;
        }

        /// <summary>
        /// Each character passes through the one static _charBuffer. It is inserted at pos + i, so
        /// rhs keeps its order.
        /// </summary>
        public static StringBuilder InsertWithoutGarbage(this StringBuilder stringBuilder, int pos, StringBuilder rhs)
        {
            for (int i = 0; i < rhs.Length; ++i)
            {
                _charBuffer[0] = rhs[i];
                stringBuilder.Insert(pos + i, _charBuffer);
            }
            return stringBuilder;
        }

        /// <summary>
        /// Example: 12345 inserts 5, 4 and 3 at pos, giving "345". At place 3 a comma goes in
        /// first, then 2 and 1 follow, giving "12,345". The do-while makes zero write a single "0".
        /// </summary>
        public static StringBuilder AppendWithoutGarbage(this StringBuilder stringBuilder, uint number)
        {
            var pos = stringBuilder.Length;
            var place = 0;
            do
            {
                if (place > 0 && place % 3 == 0)
                {
                    stringBuilder.Insert(pos, _digits, 20, 1); // Comma	
                }
                stringBuilder.Insert(pos, _digits, (int)(number % 10) + 9, 1);
                number /= 10;
                ++place;
            } while (number != 0);
            return stringBuilder;
        }

        public static StringBuilder AppendWithoutGarbage(this StringBuilder stringBuilder, int number)
        {
            // For int.MinValue, -number stays negative. The remainders are then -1 to -9, and
            // remainder + 9 lands in the mirrored '9' to '1' part of _digits, so the digits still
            // come out right.
            if (number < 0)
            {
                number = -number;
                stringBuilder.Append('-');
            }

            var pos = stringBuilder.Length;
            var place = 0;
            do
            {
                if (place > 0 && place % 3 == 0)
                {
                    stringBuilder.Insert(pos, _digits, 20, 1); // Comma	
                }
                stringBuilder.Insert(pos, _digits, number % 10 + 9, 1);
                number /= 10;
                ++place;
            } while (number != 0);
            return stringBuilder;
        }

        /// <summary>
        /// Scales by 10 dps times, then adds 0.5 in the direction of the sign, so the truncating
        /// cast rounds half away from zero (-1.25 with dps 1 gives -13). Example with dps 2:
        /// 3.14159 gives 314 and "3.14"; 2.5 gives 250 and "2.5"; 3.0 gives 300 and "3".
        /// </summary>
        public static StringBuilder AppendWithoutGarbage(this StringBuilder stringBuilder, float originalNumber, int dps)
        {
            float number = originalNumber;
            for (int i = 0; i < dps; ++i)
            {
                number *= 10;
            }
            number += 0.5f * Math.Sign(number);

            int num = (int)number;
            if (num < 0)
            {
                num = -num;
                stringBuilder.Append('-');
            }

            // A scaled value below 10^dps has no integer digit of its own, so "0" is written
            // before pos. Example: 0.05 with dps 2 becomes 5 and is written as "0" followed by
            // ".05".
            if (dps > 0 && num < Math.Pow(10, dps))
            {
                stringBuilder.Append('0');
            }

            var pos = stringBuilder.Length;
            var place = 0;
            bool trailing = true;
            do
            {
                if (place > dps && (place - dps) % 3 == 0)
                {
                    stringBuilder.Insert(pos, _digits, 20, 1); // Comma	
                }
                // trailing stays true while the low fractional digits are zero, and those digits
                // are skipped. The first nonzero digit, or the first integer digit, turns it off
                // for good.
                if (trailing)
                {
                    if (place >= dps || num % 10 != 0)
                    {
                        trailing = false;
                    }
                }
                if (!trailing)
                {
                    stringBuilder.Insert(pos, _digits, num % 10 + 9, 1);
                }
                num /= 10;
                ++place;

                // The point goes in once dps fractional places are done, and only if some
                // fractional digit was written.
                if (place == dps && !trailing) 
                {
                    stringBuilder.Insert(pos, _digits, 19, 1);
                }
            } while (num != 0 || place < dps);
            return stringBuilder;
        }

        public static StringBuilder AppendWithoutGarbage(this StringBuilder stringBuilder, double originalNumber, int dps)
        {
            double number = originalNumber;
            for (int i = 0; i < dps; ++i)
            {
                number *= 10;
            }
            number += 0.5 * Math.Sign(number);

            // This overload follows the same steps as the float one, but with a long accumulator.
            long num = (long)number;
            if (num < 0)
            {
                num = -num;
                stringBuilder.Append('-');
            }

            if(dps > 0 && num < Math.Pow(10, dps))
            {
                stringBuilder.Append('0');
            }

            var pos = stringBuilder.Length;
            var place = 0;
            bool trailing = true;
            do
            {
                if (place > dps && (place - dps) % 3 == 0)
                {
                    stringBuilder.Insert(pos, _digits, 20, 1); // Comma	
                }
                if (trailing)
                {
                    if (place >= dps || num % 10 != 0)
                    {
                        trailing = false;
                    }
                }
                if (!trailing)
                {
                    stringBuilder.Insert(pos, _digits, (int)(num % 10) + 9, 1);
                }
                num /= 10;
                ++place;

                if (place == dps && !trailing)
                {
                    stringBuilder.Insert(pos, _digits, 19, 1);
                }
            } while (num != 0 || place < dps);
            return stringBuilder;
        }

        /// <summary>
        /// Digits '0' to '9' sit at indices 9 to 18, the point at 19 and the comma at 20. Indices 0
        /// to 8 hold '9' down to '1' for negative remainders.
        /// </summary>
        private static readonly
            char[] _digits = new char[] { '9', '8', '7', '6', '5', '4', '3', '2', '1', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.', ',' };
        private static char[] _charBuffer = new char[1];

        /// <summary>
        /// An enum's public static fields are its members. Each value is read through GetValue, and
        /// ToString gives the member name.
        /// </summary>
        public static string[] GetEnumNames<T>()
        {
            IEnumerable<T> list = typeof(T).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .Select(x => (T)x.GetValue(null));

            var l = list.ToList();

            var namelist = new List<string>();
            foreach(var item in l)
            {
                namelist.Add(item.ToString());
            }

            return namelist.ToArray();
        }

        public static List<int> GetEnumNameHashes<T>()
        {
            IEnumerable<T> list = typeof(T).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .Select(x => (T)x.GetValue(null));

            var l = list.ToList();

            var namelist = new List<int>();
            foreach (var item in l)
            {
                namelist.Add(JenkinsHash(item.ToString()));
            }

            return namelist;
        }

        /// <summary>
        /// Jenkins one-at-a-time hash over the string's UTF-16 chars. Because j is a signed Int32,
        /// &gt;&gt; is an arithmetic shift that copies the sign bit, and the additions wrap on
        /// overflow in the default unchecked context.
        /// </summary>
        public static int JenkinsHash(String key)
        {
            Int32 j, i;
            Int32 len = key.Length;
            j = i = 0;
            for (; i < len; ++i)
            {
                j += key[i];
                j += j << 10;
                j ^= j >> 6;
            }
            j += j << 3;
            j ^= j >> 11;
            j += j << 15;
            return j;
        }
    }
}
