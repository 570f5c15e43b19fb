/*
 * Holds a set of Office commands in two dictionaries keyed by Id. The full index has every item,
 * and a narrower index has only the indexable Command objects, which drive enumeration, Count,
 * search indexing and application binding. Instances come from a live scan (Extract), an XML file
 * (Load) or a prepared dictionary (FromIndex). After construction, BindApp attaches the Office
 * application, BindTabs links ribbon commands to their tabs, and ProcessSearchIndexation builds
 * the searcher that Search queries. Save writes the full index back as a single CommandGroup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Office.Core;
using Zallenia.CrossProduct;
using Zallenia.Lucene.Controls;
using Zallenia.Lucene.Searcher;
using Zallenia.OfficeRibbon;
 
namespace Zallenia.Lucene
{
    public class CommandData : IEnumerable<Command>
    {
        /// <summary>
        /// Holds every item by Id; Search resolves its hits here and Save writes from here.
        /// </summary>
        private readonly IDictionary<int, CommandBase> _fullIndex = new Dictionary<int, CommandBase>();
        /// <summary>
        /// Holds only Command objects that are not NonIndexableCommand, as filtered by
        /// CreateCommandIndex.
        /// </summary>
        private readonly IDictionary<int, Command> _commandIndex = new Dictionary<int, Command>();
        private SimpleCommandSearcher _searcher;
        private string _language;

        private OfficeApplication _application;

        public int Count
        {
            get { return _commandIndex.Count; }
        }

        public string Language
        {
            get { return _language; }
        }
        
        /// <summary>
        /// Static, so one subscriber receives progress from every Extract call.
        /// </summary>
        public static event EventHandler<ScannerProgressEventArgs> ExtractionProgress;

        /// <summary>
        /// Throws ArgumentNullException for a null dictionary; the command index is derived from
        /// that dictionary rather than passed in.
        /// </summary>
        private CommandData(IDictionary<int, CommandBase> fullIndex, string language)
        {
            if (fullIndex == null)
                throw new ArgumentNullException();

            _fullIndex = fullIndex;
            _commandIndex = CreateCommandIndex(_fullIndex);
            _language = language;
        }

        /// <summary>
        /// Adds each command to both indexes, replacing any entry with the same Id. The searcher is
        /// not updated, so the new commands become searchable only after ProcessSearchIndexation
        /// runs again.
        /// </summary>
        public void AppendIndexableCommands(IEnumerable<Command> commands)
        {
            foreach (var command in commands)
            {
                _fullIndex[command.Id] = command;
                _commandIndex[command.Id] = command;
            }
        }

        /// <summary>
        /// Builds a new searcher for the current language from the command index and commits it,
        /// replacing any earlier searcher.
        /// </summary>
        public void  ProcessSearchIndexation()
        {
            _searcher = new SimpleCommandSearcher(_language);
            _searcher.AddAll(_commandIndex.Values);
            _searcher.Commit();
        }

        private static IDictionary<int, Command> CreateCommandIndex(IDictionary<int, CommandBase> fullIndex)
        {
            var index = new Dictionary<int, Command>();

            foreach (var command in fullIndex.Values)
                if (command is Command && !(command is NonIndexableCommand))
                    index[command.Id] = (Command)command;

            return index;
        }

        public static CommandData FromIndex(IDictionary<int, CommandBase> fullIndex, string language)
        {
            return new CommandData(fullIndex, language);
        }

        /// <summary>
        /// The handler checks ExtractionProgress at each report, so a subscriber added during a
        /// scan still receives the later reports.
        /// </summary>
        public static CommandData Extract(OfficeApplication application, string language)
        {
            var extractor = new CommandDataExtractor(application);
            extractor.GetScanner().ProgressReport += (sender, e) =>
                {
                    if (ExtractionProgress != null)
                        ExtractionProgress(sender, e);
                };
            return new CommandData(extractor.Extract(), language);
        }

        /// <summary>
        /// Only commands in the command index get the application; NonIndexableCommand entries keep
        /// a null Application.
        /// </summary>
        public void BindApp(OfficeApplication application)
        {
            _application = application;
            foreach(var cmd in _commandIndex.Values)
                cmd.Application = _application;
        }

        /// <summary>
        /// Sets ParentTab on each RibbonCommand by case-insensitive name matching against the live
        /// ribbon. Returns false when the ribbon has no tabs or when any step throws; in the second
        /// case some commands may already be bound while others have just been cleared.
        /// </summary>
        public bool BindTabs()
        {
            try
            {
                var ribbon = new Ribbon();
                var allTabs = ribbon.GetTabs().ToList();
                if (allTabs.Count == 0) return false;

                var allSubtabs = new Dictionary<RibbonTab, List<RibbonTab>>();

                foreach (var command in _commandIndex.Values)
                    if (command is RibbonCommand)
                    {
                        var ribCommand = command as RibbonCommand;
                        ribCommand.ParentTab = null;
                        // Without a tab set name, the command's tab is looked up directly among
                        // the top-level tabs, and FirstOrDefault leaves ParentTab null when no
                        // name matches.
                        if (ribCommand.ParentTabSetName == null)
                        {
                            if (ribCommand.ParentTabName != null)
                                ribCommand.ParentTab = allTabs.FirstOrDefault(tab => tab.Name.ToLower() == ribCommand.ParentTabName.ToLower());
                            continue;
                        }

                        // Tabs are scanned from last to first. The subtabs of each visited tab are
                        // fetched once and cached in allSubtabs, so later commands reuse them.
                        // Within the tab whose name equals ParentTabSetName, the first subtab
                        // named ParentTabName is taken and the scan ends.
                        for (var i = allTabs.Count - 1; i >= 0; i--)
                        {
                            if (!allSubtabs.ContainsKey(allTabs[i]))
                                allSubtabs.Add(allTabs[i], ribbon.GetSubTabsForTab(allTabs[i]).ToList());
                            if (allTabs[i].Name.ToLower() == ribCommand.ParentTabSetName.ToLower())
                                foreach (var tabs in allSubtabs[allTabs[i]])
                                    if (tabs.Name.ToLower() == ribCommand.ParentTabName.ToLower())
                                    {
                                        ribCommand.ParentTab = tabs;
                                        break;
                                    }
                            if (ribCommand.ParentTab != null) break;
                        }

                    }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Reads one CommandGroup root from XML; only its direct Command items enter the index, as
        /// chosen by CreateFullIndex.
        /// </summary>
        public static CommandData Load(TextReader reader, string language)
        {
            var xmlSerializer = new XmlSerializer(typeof(CommandGroup));
            var root = (CommandGroup)xmlSerializer.Deserialize(reader);
            var index = CreateFullIndex(root);

            return new CommandData(index, language);
        }

        private static IDictionary<int, CommandBase> CreateFullIndex(CommandGroup root)
        {
            var index = new Dictionary<int, CommandBase>();

            // Nested CommandGroup items, and any commands inside them, are not added. When an Id
            // repeats, the last item wins.
            foreach (var c in root.Items)
            {
                if (c is Command)
                    index[c.Id] = c;
            }

            // ParentCommand is the first command whose ControlName equals ParentControlName; with
            // no match, FirstOrDefault yields a default pair whose Value is null.
            foreach (var c in index)
            {
                var command = (Command) c.Value;
                if (command.ParentControlName != null)
                    command.ParentCommand = (Command) index.FirstOrDefault(i => ((Command) i.Value).ControlName == command.ParentControlName).Value;
            }
            return index;
        }

        /// <summary>
        /// Every full-index item is added through AddItem, which also overwrites its Parent and
        /// sets its ParentControlId to the new root's ControlId, InvalidId.
        /// </summary>
        public void Save(TextWriter writer)
        {
            var root = new CommandGroup();

            foreach (var item in _fullIndex.Values)
                root.AddItem(item);

            var xmlSerializer = new XmlSerializer(typeof(CommandGroup));
            xmlSerializer.Serialize(writer, root);
        }

        /// <summary>
        /// Maps each searcher hit back to its item by Id and keeps only hits that are Command
        /// objects, setting result.Command on each. Any exception ends the loop and returns the
        /// hits gathered so far, possibly none. Examples are a missing Id, or a call made before
        /// ProcessSearchIndexation has created the searcher.
        /// </summary>
        public List<SearchResult> Search(Query query)
        {
            var searchResults = new List<SearchResult>();
            
            try
            {
                var rawResult = _searcher.Search(query);
                foreach (var result in rawResult)
                {
                    var resultCommand = _fullIndex[result.Id];
                    if (resultCommand is Command)
                    {
                        result.Command = resultCommand;

                        searchResults.Add(result);
                    }
                }
            }
            catch (Exception)
            {
            }

            return searchResults;
        }

        /// <summary>
        /// Returns the Ids of the full index, including non-indexable items.
        /// </summary>
        public ICollection<int> IDs
        {
            get { return _fullIndex.Keys; }
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public CommandBase this[int id]
        {
            get { return _fullIndex.ContainsKey(id) ? _fullIndex[id] : null; }
        }

        /// <summary>
        /// Enumerates only the indexable commands.
        /// </summary>
        public IEnumerator<Command> GetEnumerator()
        {
            return _commandIndex.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Orders floats from largest to smallest: Compare(2, 1) returns -(1) = -1, so 2 sorts
        /// first. The single instance is created lazily on first access.
        /// </summary>
        private class DescendingComparer : Comparer<Single>
        {
            private static readonly Lazy<DescendingComparer> Lazy = new Lazy<DescendingComparer>(() => new DescendingComparer());

            public static DescendingComparer Instance
            {
                get { return Lazy.Value; }
            }

            private DescendingComparer()
            {
            }

            public override int Compare(float x, float y)
            {
                return -(x).CompareTo(y);
            }
        }
    }
}
