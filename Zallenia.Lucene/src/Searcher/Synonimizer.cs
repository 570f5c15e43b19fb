namespace Zallenia.Lucene.Searcher
{
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    public class Synonimizer
    {
        private string language;

        private Dictionary<string[], string> table = new Dictionary<string[], string>();

        private Synonimizer(string language)
        {
            this.language = language;
        }

        /// <summary>
        /// Each CSV line whose first column is a synonym and whose further columns are words
        /// becomes one row. For example, `bold, heavy, "strong"` maps ["heavy", "strong"] to
        /// "bold"; lines with fewer than two non-empty fields are skipped.
        /// </summary>
        public static Synonimizer Load(StreamReader csvFile, string language)
        {
            var result = new Synonimizer(language);

            while (!csvFile.EndOfStream)
            {
                var line = csvFile.ReadLine();
                var splited = line.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (splited.Length >= 2)
                {
                    var syn = splited[0].Trim();
                    var words = new string[splited.Length-1];
                    for (int i=1; i<splited.Length; i++)
                    {
                        // Words lose surrounding spaces and double quotes; the synonym in column
                        // one loses only whitespace.
                        words[i-1] = splited[i].Trim(new char[] { ' ', '"', '"' });
                    }
                    // Arrays compare by reference as keys, so every line is a new key and repeated
                    // lines never collide.
                    result.table.Add(words, syn);
                }
            }

            return result;
        }

        /// <summary>
        /// Count is read once, so only the entries a token had at the start are looked up; synonyms
        /// appended by Extend are not themselves expanded.
        /// </summary>
        public void ExtendQuery(Query query)
        {
            foreach (var tocken in query)
            {
                var count = tocken.Count;
                for (int i = 0; i < count; i++)
                {     
                    var synonimes = FindSynonyms(tocken[i]);
                    foreach (var synonym in synonimes) tocken.Extend( synonym);
                }
            }
        }

        /// <summary>
        /// Yields a row's synonym whenever the word's normal form equals that of any word in the
        /// row. Words under three characters yield nothing, and a synonym equal to the word itself
        /// is skipped. One row can yield its synonym more than once.
        /// </summary>
        public IEnumerable<string> FindSynonyms(string word)
        {
            if (word.Length >= 3)
            {
                for (int i = 0; i < table.Count; i++)
                {
                    for (int j = 0; j < table.Keys.ElementAt(i).Length; j++)
                    {
                        var dictWord = table.Keys.ElementAt(i)[j];
                        var wordNormal = Zallenia.Morphology.Lemmatizer.GetInstance(language).GetNormalForm(word);
                        var dictWordNormal = Zallenia.Morphology.Lemmatizer.GetInstance(language).GetNormalForm(dictWord);

                        if (wordNormal == dictWordNormal)
                        {
                            // Pairs the i-th key with the i-th value, which Dictionary enumerates
                            // in the same order.
                            var synonym = table.Values.ElementAt(i);
                            if (synonym != word) yield return synonym;
                        }
                    }
                }
            }
        }
    }
}
