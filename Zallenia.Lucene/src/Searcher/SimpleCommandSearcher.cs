/*
 * Keeps an in-memory Lucene index of commands, searched by caption and description through a
 * morphology analyzer for one language. Commands are added first, then Commit is called once: it
 * merges the index into one segment, commits, disposes the writer and opens the searcher. Search
 * only works after Commit, since it locks on the searcher, which is null until then. Each hit is
 * mapped back to a command id with its score.
 */
namespace Zallenia.Lucene.Searcher
{
    using System;
    using System.Collections.Generic;
    using global::Lucene.Net.Analysis;
    using global::Lucene.Net.Documents;
    using global::Lucene.Net.Index;
    using global::Lucene.Net.QueryParsers.Classic;
    using global::Lucene.Net.Search;
    using global::Lucene.Net.Store;
    using Zallenia.Morphology.Lucene;

    class SimpleCommandSearcher
    {
        private readonly IndexWriter _indexWriter;

        private readonly Directory _directory;

        private readonly Analyzer _analyzer;

        private IndexSearcher _searcher;

        private readonly QueryParser _queryParser;

        public SimpleCommandSearcher(string language)
        {
            _directory = new RAMDirectory();
            // The same analyzer serves indexing and query parsing, so query words are reduced the
            // same way as indexed text.
            _analyzer = new MorphoAnalyzer(global::Lucene.Net.Util.LuceneVersion.LUCENE_48, language);
            _indexWriter = new IndexWriter(_directory, new IndexWriterConfig(global::Lucene.Net.Util.LuceneVersion.LUCENE_48, _analyzer));
            var fields = new[] { CommandDocument.Fields.Description, CommandDocument.Fields.Caption };
            // Query terms without a field prefix are matched against both the description and
            // caption fields.
            _queryParser = new MultiFieldQueryParser(global::Lucene.Net.Util.LuceneVersion.LUCENE_48, fields, _analyzer);
        }

        /// <summary>
        /// Unlike AddAll, this adds a command even when both its description and caption are empty.
        /// </summary>
        public void Add(CommandBase item)
        {
            _indexWriter.AddDocument(CommandDocument.Create(item));
        }

        public void AddAll(IEnumerable<CommandBase> items)
        {
            foreach (var item in items)
            {
                // Commands with nothing to match on are skipped; one text field is enough.
                if (!string.IsNullOrEmpty(item.Description) || !string.IsNullOrEmpty(item.Caption))
                    _indexWriter.AddDocument(CommandDocument.Create(item));
            }
        }

        /// <summary>
        /// Ends the writing phase: the writer is disposed, so this is called once, after all adds.
        /// </summary>
        public void Commit()
        {
            _indexWriter.ForceMerge(1);
            _indexWriter.Commit();
            _indexWriter.Dispose();
            _searcher = new IndexSearcher(DirectoryReader.Open(_directory));
        }

        public List<SearchResult> Search(Query query)
        {
            var result = new List<SearchResult>();
            
            // Calls to Search run one at a time on the shared searcher and parser.
            lock(_searcher)
            {
                // The project's query is compiled to query-parser text first, so its output has to
                // be in classic query syntax.
                global::Lucene.Net.Search.Query q = _queryParser.Parse(query.Compile());
                // Keeps at most the 15 best-scoring hits.
                var collector = TopScoreDocCollector.Create(15, true);
                _searcher.Search(q, collector);
                ScoreDoc[] hits = collector.GetTopDocs().ScoreDocs;

                foreach (var scoreDoc in hits)
                {
                    Document doc = _searcher.Doc(scoreDoc.Doc);
                    result.Add(new SearchResult()
                        {
                            Id = Convert.ToInt32(
                               doc.Get(CommandDocument.Fields.Id)), Confidence = scoreDoc.Score
                        });
                }
            }

            return result;
        }

        internal static class CommandDocument
        {
            public static Document Create(CommandBase command)
            {
                var doc = new Document();
                // Stored but not indexed, so the id can be read from a hit but never matched by a
                // query.
                doc.Add(new StoredField(Fields.Id, command.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                // A null caption or description is indexed as an empty string.
                doc.Add(new TextField(Fields.Caption, command.Caption ?? string.Empty,
                                  Field.Store.YES));
                doc.Add(new TextField(Fields.Description, command.Description ?? string.Empty,
                                  Field.Store.YES));
                return doc;
            }

            public static class Fields
            {
                public const string Id = "Zallenia.Word.Lucene.SimpleCommandSearcher.CommandDocument.Id";
                public const string Caption = "Zallenia.Word.Lucene.SimpleCommandSearcher.CommandDocument.Caption";
                public const string Description = "Zallenia.Word.Lucene.SimpleCommandSearcher.CommandDocument.Description";
            }
        }
    }
}
