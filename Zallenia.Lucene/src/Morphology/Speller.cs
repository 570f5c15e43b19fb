using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WeCantSpell.Hunspell;

namespace Zallenia.Morphology
{
    /// <summary>
    /// Spelling suggestions from the Hunspell dictionary of the language ("Russian" is ru_RU,
    /// "English" en_US); one instance per language.
    /// </summary>
    public class Speller
    {
        /// <summary>
        /// Where the {ru_RU|en_US}.dic and .aff files are: the HUNSPELL_DICTIONARIES environment
        /// variable, or Debian's folder.
        /// </summary>
        public static string DictionaryFolder = Environment.GetEnvironmentVariable("HUNSPELL_DICTIONARIES") ?? "/usr/share/hunspell";

        private static readonly Dictionary<string, string> dictionaries = new Dictionary<string, string>
        {
            { "Russian", "ru_RU" },
            { "English", "en_US" }
        };
        private static readonly Dictionary<string, Speller> instances = new Dictionary<string, Speller>();

        private readonly WordList wordList;

        private Speller(string language)
        {
            wordList = WordList.CreateFromFiles(Path.Combine(DictionaryFolder, dictionaries[language] + ".dic"));
        }

        public static Speller GetInstance(string language)
        {
            lock (instances)
            {
                Speller instance;
                if (!instances.TryGetValue(language, out instance))
                    instances[language] = instance = new Speller(language);
                return instance;
            }
        }

        /// <summary>
        /// Corrections of a misspelt word; none for a word the dictionary knows.
        /// </summary>
        public IEnumerable<string> SuggestForWord(string word)
        {
            lock (wordList)
            {
                if (wordList.Check(word))
                    return Enumerable.Empty<string>();
                return wordList.Suggest(word).ToList();
            }
        }
    }
}
