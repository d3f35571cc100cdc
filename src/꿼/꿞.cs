using System;
using System.Collections.Generic;
using System.Globalization;

namespace 꿼
{
    /// <summary>
    /// Turns stored PlayerPrefs text into values and back, in the invariant culture. Empty or
    /// unparseable text gives the fallback. A list is one text with "|" between its items, a
    /// character that no skin or colour name holds.
    /// </summary>
    public static class 꿞
    {
        private const char separator = '|';

        public static int 꿼(string text, int fallback)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        public static float 꿼(string text, float fallback)
        {
            float value;
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        public static string 꿼(string text, string fallback)
        {
            return string.IsNullOrEmpty(text) ? fallback : text;
        }

        public static string 꿼(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string 꿼(float value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static string 꿼(string value)
        {
            return value ?? "";
        }

        public static string 꿼(List<string> list)
        {
            return string.Join(separator.ToString(), list);
        }

        public static List<string> 꿲(string text)
        {
            return new List<string>((text ?? "").Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
