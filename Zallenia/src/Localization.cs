/*
 * Looks up the balloon's button words, "do" and "show", in a fixed table keyed by the add-in's
 * language prefix, shared through one static instance.
 */
using System.Collections.Generic;

namespace Zallenia
{
    /// <summary>
    /// The balloon's own words in the add-in's language.
    /// </summary>
    public class Localization
    {
        private static readonly Localization instance = new Localization();

        private readonly Dictionary<string, Dictionary<string, string>> strings = new Dictionary<string, Dictionary<string, string>>
        {
            { "ru-RU", new Dictionary<string, string> { { "do", "выполнить" }, { "show", "показать" } } },
            { "en-US", new Dictionary<string, string> { { "do", "do" }, { "show", "show" } } }
        };

        public static Localization GetInstance()
        {
            return instance;
        }

        public string GetString(string key)
        {
            // Both lookups index directly, so the prefix must be one of the table's two and the
            // key one of its words; anything else throws KeyNotFoundException.
            return strings[Globals.ThisAddIn.LanguagePrefix][key];
        }
    }
}
