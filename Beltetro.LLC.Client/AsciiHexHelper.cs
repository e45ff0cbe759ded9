using System;
using System.Collections.Generic;
using System.Text;

namespace Beltetro.LLC.Client
{
    /// <summary>
    /// Helper methods to convert data to / from a sting hex format.
    /// </summary>
    public static class AsciiHexHelper
    {
        /// <summary>
        /// Converts an ASCII string into an Ascii Hex string.
        /// </summary>
        public static string StringToAsciiHex(string sourceString)
        {
            if (sourceString.Length == 0) { return ""; }

            string asHex = "";
            foreach (char c in sourceString)
            {
                // Each character becomes uppercase hex padded to two digits, e.g. "Az" gives
                // "417A"; a character above 0xFF gives more than two digits.
                asHex += String.Format("{0:X2}", (int)c);
            }
            return asHex;
        }

        /// <summary>
        /// Converts a string from Ascii Hex to ASCII.
        /// </summary>
        public static string AsciiHexToString(string hexString)
        {
            if (hexString.Length == 0) { return ""; }
            // Each character takes exactly one two-digit pair, so an odd length cannot be split
            // into whole characters.
            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException("The length of an ASCII hex string should be even");
            }

            List<string> strList = SplitToLength(hexString, 2);
            string str = "";
            foreach (string hex in strList)
            {
                // A pair that is not hex, such as "4G", makes int.Parse throw FormatException.
                char chr = (char)int.Parse(hex, System.Globalization.NumberStyles.AllowHexSpecifier);
                str += chr;
            }
            return str;
        }

        /// <summary>
        /// Splits a large string into a list of shorter strings - each of a specified length.
        /// </summary>
        public static List<string> SplitToLength(string source, int segmentLength)
        {
            List<string> list = new List<string>();
            for (int start = 0; start < source.Length; start += segmentLength)
            {
                // The last segment is shorter when the length is not a multiple, e.g. "ABCDE" in
                // 2s gives "AB", "CD", "E". segmentLength must be above zero or start never
                // advances.
                string s = source.Substring(start, start + segmentLength < source.Length ? segmentLength : source.Length - start);
                list.Add(s);
            }
            return list;
        }

    }

}
