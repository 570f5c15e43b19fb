using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Snowball;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Util;

namespace Zallenia.Morphology.Lucene
{
    /// <summary>
    /// Words, lower-cased, each reduced to its normal form as the Lemmatizer does; used both to
    /// index and to parse queries.
    /// </summary>
    public sealed class MorphoAnalyzer : Analyzer
    {
        private readonly LuceneVersion version;
        private readonly string language;

        public MorphoAnalyzer(LuceneVersion version, string language)
        {
            this.version = version;
            this.language = language;
        }

        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            var source = new StandardTokenizer(version, reader);
            TokenStream result = new LowerCaseFilter(version, source);
            result = new SnowballFilter(result, language);
            return new TokenStreamComponents(source, result);
        }
    }
}
