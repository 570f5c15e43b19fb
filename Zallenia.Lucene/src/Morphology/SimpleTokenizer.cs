using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zallenia.Morphology
{
    /// <summary>
    /// Splits text into words: runs of letters and digits.
    /// </summary>
    public static class SimpleTokenizer
    {
        private static readonly Regex word = new Regex(@"[\p{L}\p{Nd}]+", RegexOptions.Compiled);

        public static IEnumerable<string> DivideToWords(string text)
        {
            return word.Matches(text ?? string.Empty).Cast<Match>().Select(match => match.Value).ToList();
        }

        /// <summary>
        /// The first count words of the text joined by spaces, e.g. ("Make your text bold", 3)
        /// gives "Make your text".
        /// </summary>
        public static string SliceWords(string text, int count)
        {
            return String.Join(" ", DivideToWords(text).Take(count));
        }
    }
}
