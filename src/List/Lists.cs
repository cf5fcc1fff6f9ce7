/*
 * Static helpers exposed as Dynamo nodes for strings, numbers and lists: case changes, parsing,
 * hex encoding, character tests and extracting digit runs from text. Number.PRECISION is the
 * shared tolerance that the geometry code also uses for equality and distance tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Runtime;
using System.Globalization;
using System.Text.RegularExpressions;
using Dynamo.Graph.Nodes;

namespace List
{
    public static class String
    {
        private static readonly Regex oneOrMoreWhitespaces = new Regex(@"\s+");

        //Splits a string into at most (total number of whitespaces + 1) strings, breaking it on whitespace 
        public static string[] SplitOnWhitespace(string input)
        {
            // Trimming first stops leading or trailing whitespace from producing empty entries; "
            // a  b " gives ["a", "b"], while empty input gives a single empty string.
            return oneOrMoreWhitespaces.Split(input.Trim());
        }

        [MultiReturn(new[] { "Title", "Lower", "Upper" })]
        public static System.Collections.IDictionary ChangeCase(string str)
        {
            // All three cases follow the current culture's rules; ToTitleCase leaves fully
            // uppercase words unchanged, so "ABC def" becomes "ABC Def".
            TextInfo textInfo = CultureInfo.CurrentCulture.TextInfo;
            return new Dictionary<string, object>
            {
                { "Title" , textInfo.ToTitleCase(str) },
                { "Lower" , textInfo.ToLower(str) },
                { "Upper" , textInfo.ToUpper(str) }
            };
        }
        public static string ToTitle(string str)
        {
            TextInfo textInfo = CultureInfo.CurrentCulture.TextInfo;
            return textInfo.ToTitleCase(str.ToString());
        }

        public static string ToUpper(Object str)
        {
            // Null input returns a fixed marker string instead of throwing; other objects are
            // converted from their ToString text.
            string NullStr = "NULL";
            if (str == null)
            {
                return NullStr;
            }

            TextInfo textInfo = CultureInfo.CurrentCulture.TextInfo;
            return textInfo.ToUpper(str.ToString());
        }

        public static string ToLower(Object str)
        {
            string NullStr = "null";
            if (str == null)
            {
                return NullStr;
            }

            TextInfo textInfo = CultureInfo.CurrentCulture.TextInfo;
            return textInfo.ToLower(str.ToString());
        }





        /// <summary>
        /// Tries int first with current-culture rules, then double with invariant culture and
        /// NumberStyles.Number, which allows a dot decimal and thousands separators but no
        /// exponent: "42" gives int 42, "1,234.5" gives 1234.5, and "1e3" throws ArgumentException.
        /// </summary>
        public static Object ToNumber(string str)
        {
            int i;

            if (int.TryParse(str, out i))
                return i;

            double d;
            if (double.TryParse(str, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                return d;

            else
                throw new ArgumentException(nameof(str));
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits with the separator between them, not after;
        /// {0x0A, 0xFF} with "-" gives "0A-FF", and an empty array gives an empty string.
        /// </summary>
        public static string ConvertHexToString(Byte[] Bytes, string Separator)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder(1000);

            for (int i = Bytes.GetLowerBound(0); i <= Bytes.GetUpperBound(0); i++)
            {
                if (i != Bytes.GetLowerBound(0))
                    hex.Append(Separator);

                hex.Append(Bytes[i].ToString("X2"));
            }

            return hex.ToString();
        }

        /// <summary>
        /// Reads two characters per byte, high digit first; "0aFF" gives {10, 255}. Odd lengths
        /// throw before any work is done.
        /// </summary>
        public static byte[] ConvertStringToHex(string HexString)
        {
            if (HexString.Length % 2 == 1)
                throw new Exception("The binary key cannot have an odd number of digits");

            byte[] bytes = new byte[HexString.Length >> 1];

            for (int i = 0; i < HexString.Length >> 1; i++)
            {
                bytes[i] = (byte)((GetHexVal(HexString[i << 1]) << 4) + (GetHexVal(HexString[(i << 1) + 1])));
            }

            return bytes;
        }

        public static int GetHexVal(char hex)
        {
            int val = (int)hex;
            // Maps by ASCII code: below 58 are digits (subtract 48), below 97 uppercase letters
            // (subtract 55), the rest lowercase (subtract 87); 'B' (66) and 'b' (98) both give 11.
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }

        public static bool IsNumber(this string strings)
        {
            int n;
            // True only for text int.TryParse accepts, so "3.5" or values beyond the int range
            // give false.
            return int.TryParse(strings, out n);
        }

        public static bool IsAlphabetic(string objects)
        {

            // Only ASCII letters match, and the * lets an empty string return true.
            Regex r = new Regex(@"^[a-zA-Z]*$");
            return r.IsMatch(objects);
        }

        public static bool IsPunctuation(string c)
        {

            // Empty text returns false; otherwise every character must be Unicode punctuation.
            return c.Length > 0 && c.All(char.IsPunctuation);
        }

        public static bool IsAlphanumeric(Object c)
        {

            // Tests the object's ToString text; empty text passes, as in IsAlphabetic.
            Regex r = new Regex(@"^[a-zA-Z0-9]*$");
            return r.IsMatch(c.ToString());
        }

        public static bool ContainsNumber(string str)
        {
            return str.Any(c => char.IsDigit(c));
        }

        [NodeName("NumberInString")]
        [NodeCategory("Query")]
        public static IEnumerable<string> NumberInString(string str)
        {

            List<double> numbers = new List<double>();
            string digits = string.Empty;
            //For all the numbers in a string, push the numbers not the words to a list and convert to double and return.

            for (int i = 0; i < str.Length; ++i)
            {
                // Non-digits become spaces, so a decimal point separates numbers: "a12.5b7" yields
                // "12", "5" and "7".
                digits += Char.IsDigit(str[i]) ? str[i] : ' ';
            }
            foreach (string run in digits.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int integer;
                // Runs too long for int fall back to double parsing, so "99999999999" still comes
                // out whole.
                if (int.TryParse(run, out integer))
                {
                    numbers.Add(integer);
                }
                else
                {
                    double number;
                    if (double.TryParse(run, out number))
                    {
                        numbers.Add(number);
                    }
                }
            }

            return numbers.Select(x => x.ToString(CultureInfo.InvariantCulture));

        }

        [NodeName("NumberInString")]
        public static IEnumerable<string> NumberInStrings(string str)
        {

            List<double> numbers = new List<double>();

            int pos = -1;
            //Invalid position
            for (int i = 0; i < str.Length; i++)
            {
                if (pos < 0 && char.IsDigit(str[i])) //The first digit has been encountered
                {
                    pos = i;
                }
                else if (pos >= 0 && !char.IsDigit(str[i])) //Any subsequent digit and numbers
                {
                    // A digit run ends at the first non-digit and is parsed with the current
                    // culture; the check after the loop catches a run reaching the end, so
                    // "x10y20" gives "10" and "20".
                    numbers.Add(double.Parse(str.Substring(pos, i - pos)));
                    pos = -1;
                }
            }

            if (pos >= 0)
                numbers.Add(double.Parse(str.Substring(pos, str.Length - pos)));


            return numbers.Select(x => x.ToString(CultureInfo.InvariantCulture));



        }
        public static string Normalize(string str)
        {
            // Uses the default Unicode normalization form, form C.
            return str.Normalize();
        }
        public static string RemoveInvalidChars(string str)
        {
            // Splitting on every invalid file-name character and rejoining removes them; "a/b"
            // becomes "ab".
            return string.Concat(str.Split(System.IO.Path.GetInvalidFileNameChars()));
        }
    }


    public static class Number
    {

        [IsVisibleInDynamoLibrary(false)]
        public const double PRECISION = 0.00001;
        /// <summary>
        /// Throws on an empty list because the first item seeds the scan; Math.Max propagates NaN,
        /// so any NaN item makes the result NaN.
        /// </summary>
        public static double MaxValue(List<double> listNumber)
        {

            double max = listNumber[0];
            for (int i = 1; i < listNumber.Count; i++)
            {
                max = Math.Max(max, listNumber[i]);
            }
            return max;

        }

        public static double MinValue(List<double> listNumber)
        {

            double min = listNumber[0];
            for (int i = 1; i < listNumber.Count; i++)
            {
                min = Math.Min(min, listNumber[i]);
            }
            return min;

        }


        [IsVisibleInDynamoLibrary(true)]
        public static bool IsEqual(double d1, double d2)
        {
            var diff = Math.Abs(d1 - d2);
            // Strict comparison: a difference of 0.00001 or more counts as unequal.
            return diff < PRECISION;
        }
    }


    public static class List
    {
        public static object RemoveNulls(List<object> obj)
        {
            // Null input returns an empty list instead of throwing; otherwise a new list is built
            // and the input is left unchanged.
            if (obj == null)
            {
                List<string> NoNull = new List<string>();
                return NoNull;
            }
            return obj.Where(x => x != null).ToList();

        }



    }



}
