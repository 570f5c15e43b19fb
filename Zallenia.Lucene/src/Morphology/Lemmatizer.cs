using System.Collections.Generic;
using Lucene.Net.Tartarus.Snowball;

namespace Zallenia.Morphology
{
    /// <summary>
    /// Reduces a word to its normal form with the Snowball stemmer of the language ("Russian",
    /// "English"); one instance per language.
    /// </summary>
    public class Lemmatizer
    {
        private static readonly Dictionary<string, Lemmatizer> instances = new Dictionary<string, Lemmatizer>();

        private readonly SnowballProgram stemmer;

        private Lemmatizer(string language)
        {
            var type = typeof(SnowballProgram).Assembly.GetType("Lucene.Net.Tartarus.Snowball.Ext." + language + "Stemmer", true);
            stemmer = (SnowballProgram)System.Activator.CreateInstance(type);
        }

        public static Lemmatizer GetInstance(string language)
        {
            lock (instances)
            {
                Lemmatizer instance;
                if (!instances.TryGetValue(language, out instance))
                    instances[language] = instance = new Lemmatizer(language);
                return instance;
            }
        }

        /// <summary>
        /// The lower-cased stem, e.g. "Tables" and "table" both give "tabl".
        /// </summary>
        public string GetNormalForm(string word)
        {
            lock (stemmer)
            {
                stemmer.SetCurrent(word.ToLowerInvariant());
                stemmer.Stem();
                return stemmer.Current;
            }
        }
    }
}
